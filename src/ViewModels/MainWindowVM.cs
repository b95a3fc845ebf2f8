using System;
using System.Reflection;
using static elvoTor.Events.Events;
using Prism.Commands;
using Prism.Mvvm;
using elvoTor.Views;

namespace elvoTor.ViewModels
{
  #region Class MainWindowVM
  /// <summary>
  /// ViewModel for the MainWindow
  /// </summary>
  public class MainWindowVM : BindableBase
  {
    #region Member
    LogWindow winLog;

    private string _programTitle;
    #endregion

    #region Properties
    /// <summary>
    /// ProgramTitle: String in the title bar with version informations
    /// </summary>
    public string ProgramTitle
    {
      get { return _programTitle; }
      set { SetProperty(ref _programTitle, value); }
    }
    #endregion

    #region Commands
    /// <summary>
    /// Show the LogWindow
    /// </summary>
    public DelegateCommand<object> ShowLogWindow { get; private set; }

    #endregion

    #region Constructors
    /// <summary>
    /// Class constructor
    /// </summary>
    public MainWindowVM()
    {
      try
      {
        Version Version = Assembly.GetExecutingAssembly().GetName().Version;
        ProgramTitle = string.Format("elvoTor - Version {0}.{1}.{2}", Version.Major, Version.Minor, Version.Build);
        // The logger must be set before the first Log call below.
        Logger.SetLogger(new FileLoggerAndList());
        Logger.Log(LogTyp.Info, "***************Program started ");
      }
      catch (Exception err)
      {
        // A message box is used because a failure here may mean the logger is not available.
        System.Windows.MessageBox.Show(err.Message + Environment.NewLine + Environment.NewLine + err.ToString());
      }
      // This is outside the try so the log window command exists even if the title or logger setup
      // failed.
      InitCommands();
    }

    /// <summary>
    /// Handling command list
    /// </summary>
    private void InitCommands()
    {
      ShowLogWindow = new DelegateCommand<object>(this.OnShowLogWindow);
    }

    /// <summary>
    /// Handle the click event in the menu File->Log to show the LogWindow
    /// </summary>
    private void OnShowLogWindow(object obj)
    {
      // Each click opens a new window; winLog refers only to the latest one.
      winLog = new LogWindow();
      winLog.Show();
      winLog.Closed += WinLog_Closed;
    }

    /// <summary>
    /// Handle the closed event of the LogWindow
    /// </summary>
    private void WinLog_Closed(object sender, EventArgs e)
    {
      ((LogWindow)sender).Close();
    } 
    #endregion
  }
  #endregion
}
