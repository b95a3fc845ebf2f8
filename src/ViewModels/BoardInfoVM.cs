#region Using directives
using System;
using System.Data;
using System.Reflection;
using elvoTor.Constants;
using elvoTor.Models;
using Prism.Mvvm;
#endregion

namespace elvoTor.ViewModels
{
  #region Class BoardInfoVM
  /// <summary>
  /// ViewModel for the board information, read once from the BIOS API and the network adapters
  /// </summary>
  internal class BoardInfoVM : BindableBase
  {
    #region Member
    BoardInfoModel myBoardInfo;
    private DataTable _DtBoardInfo;
    private string _BoardImage;
    #endregion

    #region Properties
    /// <summary>
    /// DtBoardInfo: One row with the board and power controller information
    /// </summary>
    public DataTable DtBoardInfo
    {
      get { return _DtBoardInfo; }
      set { SetProperty(ref _DtBoardInfo, value); }
    }

    /// <summary>
    /// BoardImage: Path of the board image file
    /// </summary>
    public string BoardImage
    {
      get { return _BoardImage; }
      set { SetProperty(ref _BoardImage, value); }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Class constructor
    /// </summary>
    public BoardInfoVM()
    {
      myBoardInfo = new BoardInfoModel();
      try
      {
        myBoardInfo.Read();
      }
      catch (Exception ex)
      {
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
      DtBoardInfo = myBoardInfo.DtBoardInfo;
      BoardImage = myBoardInfo.BoardImage;
      // CsvExport writes the "BoardInfo" table at the head of each recording.
      GlobalVars.DsDataForRecord.Tables.Add(DtBoardInfo);
    }
    #endregion
  }
  #endregion
} // namespace elvoTor.ViewModels
