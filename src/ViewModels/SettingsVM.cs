/*
 * Holds the recording settings for the CSV export and runs two dispatcher timers from them: a
 * record timer that writes one row per tick, and an optional backup timer that flushes the export
 * while it runs. The interval value, time unit, report path and file name are copied into
 * GlobalVars whenever they change, so other code reads the current settings from there. The
 * start/stop command works out both timer intervals from the current values, then starts or stops
 * the export and the timers. Each tick works out its own interval again, so edits made during a
 * recording take effect from the following tick.
 */
#region
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using elvoTor.Constants;
using static elvoTor.Events.Events;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Commands;
using Prism.Mvvm;

#endregion

namespace elvoTor.ViewModels
{
  #region Class SettingsVM
  /// <summary>
  /// ViewModel for handling the settings. Called from UserControl GBRecordDataView.
  /// </summary>
  class SettingsVM : BindableBase
  {
    #region Member for settings
    /// <summary>
    /// Created in the constructor and used by the start/stop command and both tick handlers; Init
    /// and Start are called on it before any timer starts.
    /// </summary>
    private CsvExport myCsvExport;
    // Option
    private int _TxbBackupTimeValue = 1;
    /// <summary>
    /// The defaults give a 5 minute record interval and a 1 hour backup interval. These
    /// initialisers bypass the setters, so InitEnvironment copies them into GlobalVars.
    /// </summary>
    private int _TxbTimeValue = 5;
    private string _TimeUnit = _minutes;
    private string _TimeUnitBackup = _hours;
    // Index values for the comboboxes
    private int _CmbTimeUnitSelectedIndex = 1;
    /// <summary>
    /// Index 1 matches the initial units, Minutes for recording and Hours for backup, as mapped by
    /// the two index setters below.
    /// </summary>
    private int _CmbBackupTimeUnitSelectedIndex = 1;
    // File name output
    const string _fileName = "elvoTor";
    // Strings to compare
    const string _minutes = "Minutes";
    /// <summary>
    /// Unit strings are compared case-insensitively. Any unit other than Minutes counts as seconds
    /// for recording and as hours for backup.
    /// </summary>
    const string _hours = "Hours";
    const string _seconds = "Seconds";
    // DispatcherTimer for recording and backup
    DispatcherTimer dispatcherTimerRecord;
    DispatcherTimer dispatcherTimerRecordBackup;
    private string _TxbReportPath;
    private string _TxbReportFileName;
    /// <summary>
    /// Read only when recording starts, so changing it during a recording neither starts nor stops
    /// the backup timer.
    /// </summary>
    private bool _ChBBackupEnable; 
    #endregion

    #region Commands
    /// <summary>
    /// TimeChangeClick expects plus, minus, backupplus or backupminus; SetPathClick ignores its
    /// parameter; BtnStartRecordClick needs a boxed bool.
    /// </summary>
    public DelegateCommand<string> TimeChangeClick { get; private set; }
    public DelegateCommand<string> SetPathClick { get; private set; }
    public DelegateCommand<object> BtnStartRecordClick { get; private set; }
    #endregion

    #region Properties
    public int TxbBackupTimeValue
    {
      get { return _TxbBackupTimeValue; }
      set
      {
        // Clamps to 1..59, so 0 becomes 1 and 75 becomes 59. The same limit applies whether the
        // backup unit is minutes or hours.
        if (value >= 1)
        {
          if (value > 59)
          {
            SetProperty(ref _TxbBackupTimeValue, 59);
          }
          else
          {
            SetProperty(ref _TxbBackupTimeValue, value);
          }
        }
        else
          SetProperty(ref _TxbBackupTimeValue, 1);
      }
    }

    public int TxbTimeValue
    {
      get { return _TxbTimeValue; }
      set
      {
        if (value >= 1)
        {
          if (value > 59)
          {
            SetProperty(ref _TxbTimeValue, 59);
          }
          else
          {
            SetProperty(ref _TxbTimeValue, value);
          }
        }
        else
          SetProperty(ref _TxbTimeValue, 1);
        // The clamped value is copied, not the raw input: 75 is stored here as 59.
        GlobalVars.TimeValue = _TxbTimeValue;
      }
    }

    /// <summary>
    /// TimeUnit: Minutes or seconds
    /// </summary>
    public string TimeUnit
    {
      get { return _TimeUnit; }
      set
      {
        _TimeUnit = value;
        // Besides the field, the unit is copied to GlobalVars.TimeUnit for code that reads the
        // shared settings.
        GlobalVars.TimeUnit = value;
      }
    }

    public string TimeUnitBackup
    {
      get { return _TimeUnitBackup; }
      set
      {
        // Read only when intervals are worked out, at start and on each backup tick.
        _TimeUnitBackup = value;
      }
    }

    public string TxbReportPath
    {
      get { return _TxbReportPath; }
      set
      {
        SetProperty(ref _TxbReportPath, value);
        // Copied to GlobalVars.RecordPath, as the file name below is copied to
        // GlobalVars.RecordFileName.
        GlobalVars.RecordPath = value;
      }
    }
    
    public string TxbReportFileName
    {
      get { return _TxbReportFileName; }
      set
      {
        SetProperty(ref _TxbReportFileName, value);
        GlobalVars.RecordFileName = value; 
      }
    }

    public int CmbTimeUnitSelectedIndex
    {
      get { return _CmbTimeUnitSelectedIndex; }
      set
      {
        SetProperty(ref _CmbTimeUnitSelectedIndex, value);
        // Index 0 selects Seconds and index 1 Minutes. Any other index keeps the previous unit,
        // while the index itself is still stored.
        if (value == 0) // seconds
          TimeUnit = _seconds;
        else if (value == 1)
          TimeUnit = _minutes; // minutes
      }
    }

    public int CmbBackupTimeUnitSelectedIndex
    {
      get { return _CmbBackupTimeUnitSelectedIndex; }
      set
      {
        SetProperty(ref _CmbBackupTimeUnitSelectedIndex, value);
        // The backup interval is applied at once from the current backup value, so 3 gives 3
        // minutes at index 0 and 3 hours at index 1. This needs the backup timer, which the
        // constructor creates.
        if (value == 0) // minutes
        {
          TimeUnitBackup = _minutes;
          dispatcherTimerRecordBackup.Interval = new TimeSpan(0, 0, _TxbBackupTimeValue, 0, 0);
        }
        else if (value == 1)
        {
          TimeUnitBackup = _hours; // hours
          dispatcherTimerRecordBackup.Interval = new TimeSpan(0, _TxbBackupTimeValue, 0, 0, 0);
        }
      }
    }

    public bool ChBBackupEnable
    {
      get { return _ChBBackupEnable; }
      set { SetProperty(ref _ChBBackupEnable, value); }
    } 
    #endregion

    #region Constructors
    private void InitCommands()
    {
      TimeChangeClick = new DelegateCommand<string>(this.OnTimeChangeClick);
      SetPathClick = new DelegateCommand<string>(this.OnSetPathClick);
      BtnStartRecordClick = new DelegateCommand<object>(this.OnBtnStartRecordClick);
    }

    /// <summary>
    /// To start and stop the backup of the recording data
    /// </summary>
    private void OnBtnStartRecordClick(object commandParameter)
    {
      // TimeSpan arguments are days, hours, minutes, seconds and milliseconds. With value 5,
      // Minutes gives 5 minutes, and Seconds or any other unit gives 5 seconds.
      if (string.Compare(_TimeUnit, _minutes, true) == 0)
        dispatcherTimerRecord.Interval = new TimeSpan(0, 0, TxbTimeValue, 0, 0);
      else
        dispatcherTimerRecord.Interval = new TimeSpan(0, 0, 0, TxbTimeValue, 0);

      if (string.Compare(_TimeUnitBackup, _minutes, true) == 0)
        dispatcherTimerRecordBackup.Interval = new TimeSpan(0, 0, _TxbBackupTimeValue, 0, 0);
      else
        dispatcherTimerRecordBackup.Interval = new TimeSpan(0, _TxbBackupTimeValue, 0, 0, 0);

      // The parameter must be a boxed bool: true starts recording and false stops it.
      if ((bool)commandParameter)
      {
        // Start
        myCsvExport.Init();
        // The export is set up before any timer starts, so no tick can reach it earlier.
        myCsvExport.Start();
        dispatcherTimerRecord.Start();
        if (_ChBBackupEnable)
          dispatcherTimerRecordBackup.Start();
      }
      else
      {
        // Stop
        dispatcherTimerRecord.Stop();
        // Both timers stop before the export does, so no tick calls RecordOneRow or FlushOnTime
        // after the export has stopped. Stopping a backup timer that never started does nothing.
        dispatcherTimerRecordBackup.Stop();
        myCsvExport.Stop();
      }
    }

    private void OnTimeChangeClick(string commandParameter)
    {
      // The changes go through the clamping setters, so plus at 59 stays 59 and minus at 1 stays
      // 1. Unknown parameters are ignored.
      if (string.Compare(commandParameter, "plus", true) == 0)
      {
        TxbTimeValue++;
      }
      else if (string.Compare(commandParameter, "minus", true) == 0)
      {
        TxbTimeValue--;
      }
      else if (string.Compare(commandParameter, "backupplus", true) == 0)
      {
        TxbBackupTimeValue++;
      }
      else if (string.Compare(commandParameter, "backupminus", true) == 0)
      {
        TxbBackupTimeValue--;
      }
    }

    private void OnSetPathClick(string obj)
    {
      // Prompt cascade folder dialog
      CommonOpenFileDialog dialog = new CommonOpenFileDialog();
      dialog.IsFolderPicker = true;
      dialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      // Only an OK result changes the path; cancelling keeps the previous one. The new path
      // reaches GlobalVars.RecordPath through the setter.
      if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
      {
        TxbReportPath = dialog.FileName;
      }
    } 
    #endregion

    #region Methods
    private void InitEnvironment()
    {
      // The field defaults bypass the setters, so they are pushed to GlobalVars here. The file
      // name goes through its setter to GlobalVars.RecordFileName.
      GlobalVars.TimeValue = TxbTimeValue;
      GlobalVars.TimeUnit = TimeUnit;
      TxbReportFileName = _fileName;
    } 
    #endregion

    #region Constructors
    public SettingsVM()
    {
      // Commands and GlobalVars defaults come first. Both timers are created last and stay stopped
      // until the start command runs.
      InitCommands();
      InitEnvironment();
      myCsvExport = new CsvExport();
      TxbReportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

      dispatcherTimerRecord = new DispatcherTimer();
      dispatcherTimerRecord.Tick += new EventHandler(dispatcherTimerRecord_Tick);
      dispatcherTimerRecord.Interval = new TimeSpan(0, 0, TxbTimeValue, 0, 0);

      dispatcherTimerRecordBackup = new DispatcherTimer();
      dispatcherTimerRecordBackup.Tick += new EventHandler(dispatcherTimerRecordBackUp_Tick);
      // OnBtnStartRecordClick replaces this interval before the backup timer can start.
      dispatcherTimerRecordBackup.Interval = new TimeSpan(0, 0, TxbTimeValue, 0, 0);
    }
    #endregion


    /// <summary>
    /// Backup event
    /// </summary>
    private void dispatcherTimerRecordBackUp_Tick(object sender, EventArgs e)
    {
      try
      {
        // Reapplies the backup interval on every tick, so a changed value or unit takes effect
        // from the next period.
        if (string.Compare(_TimeUnitBackup, _minutes, true) == 0)
          dispatcherTimerRecordBackup.Interval = new TimeSpan(0, 0, _TxbBackupTimeValue, 0, 0);
        else
          dispatcherTimerRecordBackup.Interval = new TimeSpan(0, _TxbBackupTimeValue, 0, 0, 0);

        // Flushes only while the export reports that it is running.
        if (myCsvExport.running)
          myCsvExport.FlushOnTime();
      }
      catch (Exception ex)
      {
        // Errors are logged and the backup timer keeps running; the record timer, by contrast,
        // stops on error.
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
    }

    /// <summary>
    /// The timer for recording data
    /// </summary>
    private void dispatcherTimerRecord_Tick(object sender, EventArgs e)
    {
      try
      {
        // Set the record interval for each tick, in case that the record interval was changed
        if (string.Compare(_TimeUnit, _minutes, true) == 0)
          dispatcherTimerRecord.Interval = new TimeSpan(0, 0, TxbTimeValue, 0, 0);
        else
          dispatcherTimerRecord.Interval = new TimeSpan(0, 0, 0, TxbTimeValue, 0);
        myCsvExport.RecordOneRow();
      }
      catch (Exception ex)
      {
        // A failed row stops the record ticks, but the export itself stays started until the stop
        // command.
        dispatcherTimerRecord.Stop();
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
    }
  }
  #endregion
} // namespace elvoTor.ViewModels
