#region Using directives
using System.Collections.Generic;
using elvoTor.Constants;
using Prism.Commands;
using Prism.Mvvm; 
#endregion

namespace elvoTor.ViewModels
{
  #region Class LogWindowVM
  /// <summary>
  /// View model for instance LogWindow, which opens with the Menu item File->Log
  /// </summary>
  internal class LogWindowVM : BindableBase
  {
    #region Member
    private List<string> logList;
    #endregion

    #region Properties
    /// <summary>
    /// LogList - Pointing to a logfile list
    /// </summary>
    public List<string> LogList
    {
      get { return logList; }
      set { SetProperty(ref logList, value); }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Class constructor
    /// </summary>
    public LogWindowVM()
    {
      // LogList shares the same list object as GlobalVars.Log. List<T> raises no change
      // notifications, so the window shows the entries present when it binds.
      LogList = GlobalVars.Log;
    }
    #endregion
  }
  #endregion
} // namespace elvoTor.ViewModels
