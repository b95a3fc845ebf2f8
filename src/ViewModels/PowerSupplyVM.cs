#region Using directives
using System;
using System.Data;
using System.Reflection;
using elvoTor.Constants;
using elvoTor.Models;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Threading;
#endregion

namespace elvoTor.ViewModels
{
  #region Class PowerSupplyVM
  /// <summary>
  /// ViewModel for controlling the IOT power supply parameters
  /// </summary>
  public class PowerSupplyVM : BindableBase
  {
    #region Member
    PowerSupplyModel myModel;
    DispatcherTimer dispatcherTimerMonitoring;

    private DataTable _DtPowerSupply;
    private string _TbType;
    private string _TbSerial;
    private string _TbFirmware;
    private string _TbMinutesCounter;
    private string _TbDate;
    private string _TbBootloader;
    private string _TbBootCounter;
    private string _TbMinTemp;
    private string _TbMaxTemp;
    private bool _IsSwitchMonitoringChecked;
    private string _PowerSupplyImage;
    #endregion

    #region Properties
    /// <summary>
    /// DtPowerSupply: Data for the progress bars and their row name
    /// </summary>
    public DataTable DtPowerSupply
    {
      get { return _DtPowerSupply; }
      set { SetProperty(ref _DtPowerSupply, value); }
    }

    /// <summary>
    /// IsSwitchMonitoringChecked: Periodically read back values 
    /// </summary>
    public bool IsSwitchMonitoringChecked
    {
      get { return _IsSwitchMonitoringChecked; }
      set { SetProperty(ref _IsSwitchMonitoringChecked, value); }
    }

    /// <summary>
    ///  TbType: String with type ps3.0, ps4.0, ps5.0 or "Not found"
    /// </summary>
    public string TbType
    {
      get { return _TbType; }
      set { SetProperty(ref _TbType, value); }
    }

    /// <summary>
    /// TbSerial: Serial number of the power supply
    /// </summary>
    public string TbSerial
    {
      get { return _TbSerial; }
      set { SetProperty(ref _TbSerial, value); }
    }

    /// <summary>
    /// TbFirmware: Version of the installed firmware
    /// </summary>
    public string TbFirmware
    {
      get { return _TbFirmware; }
      set { SetProperty(ref _TbFirmware, value); }
    }

    /// <summary>
    /// TbMinutesCounter: Device counter in minutes
    /// </summary>
    public string TbMinutesCounter
    {
      get { return _TbMinutesCounter; }
      set { SetProperty(ref _TbMinutesCounter, value); }
    }

    /// <summary>
    /// TbDate: Programming date format dd.MM.yyyy
    /// </summary>
    public string TbDate
    {
      get { return _TbDate; }
      set { SetProperty(ref _TbDate, value); }
    }

    /// <summary>
    /// TbBootloader: Version of the installed bootloader
    /// </summary>
    public string TbBootloader
    {
      get { return _TbBootloader; }
      set { SetProperty(ref _TbBootloader, value); }
    }

    /// <summary>
    /// TbBootCounter: Bootloader use counter
    /// </summary>
    public string TbBootCounter
    {
      get { return _TbBootCounter; }
      set { SetProperty(ref _TbBootCounter, value); }
    }

    /// <summary>
    /// TbMinTemp: Minimum temperature of the ADC board
    /// </summary>
    public string TbMinTemp
    {
      get { return _TbMinTemp; }
      set { SetProperty(ref _TbMinTemp, value); }
    }

    /// <summary>
    /// TbMaxTemp: Maxmimum temperature of the ADC board
    /// </summary>
    public string TbMaxTemp
    {
      get { return _TbMaxTemp; }
      set { SetProperty(ref _TbMaxTemp, value); }
    }

    /// <summary>
    /// PowerSupplyImage: IOT power supply image as JPG file
    /// </summary>
    public string PowerSupplyImage
    {
      get { return _PowerSupplyImage; }
      set { SetProperty(ref _PowerSupplyImage, value); }
    } 

    #endregion

    #region Commands
    /// <summary>
    /// Handling switching monitoring of the IOT power supply on or off
    /// </summary>
    public DelegateCommand<object> Monitoring { get; private set; }
    #endregion

    #region Constructors
    private void InitCommands()
    {
      Monitoring = new DelegateCommand<object>(this.OnMonitoring); 
    }

    /// <summary>
    /// Class constructor
    /// </summary>
    public PowerSupplyVM()
    {
      try
      {
        myModel = new PowerSupplyModel();
        // Commands exist only if the model was created. If the model constructor throws,
        // Monitoring stays null.
        InitCommands();

        // Periodic measurement and monitoring onboard adc power board
        dispatcherTimerMonitoring = new DispatcherTimer();
        dispatcherTimerMonitoring.Tick += new EventHandler(dispatcherTimerMonitoring_Tick);
        // The timer is only configured here. The Monitoring command starts and stops it, reading
        // every 700 ms while on.
        dispatcherTimerMonitoring.Interval = new TimeSpan(0, 0, 0, 0, 700);

      }
      catch (Exception ex)
      {
        dispatcherTimerMonitoring?.Stop();
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
    } 
    #endregion

    #region Methods
    /// <summary>
    /// DispatcherTimer ticks on the UI thread, so a slow Read blocks the window for that time.
    /// </summary>
    private void dispatcherTimerMonitoring_Tick(object sender, EventArgs e)
    {
      try
      {
        // Each tick leaves the read to the model and shows the model's table.
        myModel.Read();
        DtPowerSupply = myModel.MyDataTable;
      }
      catch (Exception ex)
      {
        // Stops after the first failure so the error is logged once. The switch is not reset, so
        // monitoring resumes only after switching off and on again.
        dispatcherTimerMonitoring.Stop();
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
    }

    /// <summary>
    /// Handling of turning monitoring of the IOT power supply on or off
    /// </summary>
    private void OnMonitoring(object CommandParam)
    {
      try
      {
        // The timer is null when the constructor failed before creating it, and the checks then
        // leave the command without effect. A null or non-bool parameter throws on the cast and is
        // logged below.
        if ((bool)CommandParam && (null != dispatcherTimerMonitoring))
        {
          dispatcherTimerMonitoring.Start();
        }
        else if (!(bool)CommandParam && (null != dispatcherTimerMonitoring))
        {
          dispatcherTimerMonitoring.Stop();
        }
      }
      catch (Exception err)
      {
        // Errors are logged and swallowed; the timer keeps its previous state.
        MethodBase mBase = err.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + err.ToString());
      }
    } 
    #endregion

  }
  #endregion
} // namespace elvoTor.ViewModels
