#region Using directives
using elvoTor.Constants;
using static elvoTor.Events.Events;
using elvoTor.Models;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Data;
using System.Reflection;
using System.Windows.Threading;
#endregion

namespace elvoTor.ViewModels
{
  #region Class HardwareMonitorVM
  /// <summary>
  /// This class is a ViewModel for handling the hardware sensors with the class GBHardwareSensorsView
  /// </summary>
  internal class HardwareMonitorVM : BindableBase
  {
    #region Member
    HardwareMonitorModel myHardware;
    private string _serial;
    private bool isSliderChecked = false;
    private DataTable dtHWSensors;

    // The timer is neccessary to read the values periodically
    DispatcherTimer dispatcherTimerHardware;
    #endregion

    #region Properties
    /// <summary>
    /// Serial: Processor serial number
    /// </summary>
    public string Serial
    {
      get { return _serial; }
      set { SetProperty(ref _serial, value); }
    }

    /// <summary>
    /// IsSliderChecked: Switch on or off the monitoring
    /// </summary>
    public bool IsSliderChecked
    {
      get
      {
        return isSliderChecked;
      }
      set { SetProperty(ref isSliderChecked, value); }
    }
    /// <summary>
    /// DtHWSensors: Data for the progress bars and their row name
    /// </summary>
    public DataTable DtHWSensors
    {
      get { return dtHWSensors; }
      set { SetProperty(ref dtHWSensors, value); }
    }
    #endregion

    #region Commands
    /// <summary>
    /// Handling switching on and off of monitoring
    /// </summary>
    public DelegateCommand<object> MonitoringOnOff { get; private set; }
    #endregion

    #region Constructors
    /// <summary>
    /// Class constructor
    /// </summary>
    public HardwareMonitorVM()
    {
      myHardware = new HardwareMonitorModel();
      DtHWSensors = myHardware.DtHWSensors;
      // The model's table joins the shared record DataSet once, here. A DataTable can belong to
      // only one DataSet, so adding it again throws.
      GlobalVars.DsDataForRecord.Tables.Add(DtHWSensors);

      dispatcherTimerHardware = new DispatcherTimer();
      dispatcherTimerHardware.Tick += new EventHandler(dispatcherTimerHardware_Tick);
      // Sensors are read every 500 ms once the switch starts the timer.
      dispatcherTimerHardware.Interval = new TimeSpan(0, 0, 0, 0, 500);

      InitCommands();
      InitEvents();
    }

    /// <summary>
    /// Interval for hardware monitoring
    /// </summary>
    private void dispatcherTimerHardware_Tick(object sender, EventArgs e)
    {
      try
      {
        myHardware.ReadAllValues();
      }
      catch (Exception ex)
      {
        // The timer stops on the first failure so one fault is logged once instead of every 500
        // ms. The switch stays on, and only switching off and on again restarts it.
        dispatcherTimerHardware.Stop();
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Initialize the command handler functions
    /// </summary>
    private void InitCommands()
    {
      MonitoringOnOff = new DelegateCommand<object>(this.OnMonitoringOnOff);
    }

    /// <summary>
    /// Handling of turning monitoring on or off
    /// </summary>
    private void OnMonitoringOnOff(object comandParameter)
    {
      if ((bool)comandParameter) // Switch on
      {
        if (myHardware.SensorsSupported)
        {
          GlobalVars.EventAggregator.GetEvent<Events.Events.CsvExportEvents.HardwareSensorsMonitoringOnOff>().Publish(new Events.EventMessage<bool>(true));

          // Rows are created only on the first switch-on. Later switch-ons reuse them, so the
          // table never gets a second set.
          if (myHardware.DtHWSensors.Rows.Count == 0)
          {
            myHardware.CreateRows(myHardware.SensorCount);
          }

          // Called on every switch-on, before the first read.
          myHardware.ResetCPUThrottling();
          dispatcherTimerHardware.Start();
        }
        else
        { // If sensors are not supported, switch the button back off
          // No monitoring event is published in this case.
          IsSliderChecked = false;
        }
      }

      else // if IsSliderChecked = false, switch off monitoring
      {
        // The off event is published even if the timer never started.
        GlobalVars.EventAggregator.GetEvent<Events.Events.CsvExportEvents.HardwareSensorsMonitoringOnOff>().Publish(new Events.EventMessage<bool>(false));
        dispatcherTimerHardware.Stop();
      }
    }

    /// <summary>
    /// Initialize the events
    /// </summary>
    private void InitEvents()
    {

    }
    #endregion
  }
  #endregion
} // namespace elvoTor.ViewModels
