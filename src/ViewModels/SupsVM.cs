/*
 * Shows the values of a SUPS board read through SupsModel. One full read during construction fills
 * every property. After that, a 300 ms dispatcher timer, once switched on by the command,
 * refreshes only the four capacitor bar values. Properties are copied from the model after each
 * read, so the view sees what the model held at that moment. Failures in construction, in the
 * switch and in a tick are logged with the failing method's name, and a failing tick also stops
 * the timer.
 */
#region Using directives
using System;
using System.Reflection;
using System.Windows;
using elvoTor.Constants;
using elvoTor.Models;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Threading;
#endregion

namespace elvoTor.ViewModels
{
  #region Class SupsVM
  /// <summary>
  /// ViewModel for controlling the UserControl GBSupsView, which contain the SUPS values
  /// </summary>
  internal class SupsVM : BindableBase
  {
    #region Member
    /// <summary>
    /// Created in the constructor. Read is called once from ReadAndSetValues, and ReadDynamicValues
    /// is called on every tick.
    /// </summary>
    SupsModel mySupsModel;
    /// <summary>
    /// Upper bound for the four capacitor bars. It is set once from the model and not refreshed by
    /// the tick.
    /// </summary>
    private double _PbCapacitorMaxValue;
    /// <summary>
    /// These four capacitor values are the only properties the tick updates.
    /// </summary>
    private double _PbCapacitor1Value;
    private double _PbCapacitor2Value;
    private double _PbCapacitor3Value;
    private double _PbCapacitor4Value;
    private string _Serial;
    private string _Date;
    private string _HWRevision;
    private string _ActiveCounter;
    private string _MinTemp;
    private string _MaxTemp;
    private string _Temperature;
    private string _CapacitorManufacturer;
    private string _NominalVoltage;
    private string _NominalCapacity;
    /// <summary>
    /// Set to false in the constructor after the read and not changed again in this class.
    /// </summary>
    private bool _EnableTwoCapacity;
    /// <summary>
    /// This starting value stays on display if the constructor's read fails before the model value
    /// is copied over it.
    /// </summary>
    private double _CircularProgressLifeTimeValue = 74;
    private bool _IsSliderChecked;
    #endregion

    #region Properties
    public double PbCapacitorMaxValue
    {
      get { return _PbCapacitorMaxValue; }
      set { SetProperty(ref _PbCapacitorMaxValue, value); }
    }

    public double PbCapacitor1Value
    {
      get { return _PbCapacitor1Value; }
      set { SetProperty(ref _PbCapacitor1Value, value); }
    }

    public double PbCapacitor2Value
    {
      get { return _PbCapacitor2Value; }
      set { SetProperty(ref _PbCapacitor2Value, value); }
    }

    public double PbCapacitor3Value
    {
      get { return _PbCapacitor3Value; }
      set { SetProperty(ref _PbCapacitor3Value, value); }
    }

    public double PbCapacitor4Value
    {
      get { return _PbCapacitor4Value; }
      set { SetProperty(ref _PbCapacitor4Value, value); }
    }

    public string Serial
    {
      get { return _Serial; }
      set { SetProperty(ref _Serial, value); }
    }

    public string Date
    {
      get { return _Date; }
      set { SetProperty(ref _Date, value); }
    }

    public string HWRevision
    {
      get { return _HWRevision; }
      set { SetProperty(ref _HWRevision, value); }
    }

    public string ActiveCounter
    {
      get { return _ActiveCounter; }
      set { SetProperty(ref _ActiveCounter, value); }
    }

    public string MinTemp
    {
      get { return _MinTemp; }
      set { SetProperty(ref _MinTemp, value); }
    }

    public string MaxTemp
    {
      get { return _MaxTemp; }
      set { SetProperty(ref _MaxTemp, value); }
    }

    public string Temperature
    {
      get { return _Temperature; }
      set { SetProperty(ref _Temperature, value); }
    }

    public string CapacitorManufacturer
    {
      get { return _CapacitorManufacturer; }
      set { SetProperty(ref _CapacitorManufacturer, value); }
    }

    public string NominalVoltage
    {
      get { return _NominalVoltage; }
      set { SetProperty(ref _NominalVoltage, value); }
    }

    public string NominalCapacity
    {
      get { return _NominalCapacity; }
      set { SetProperty(ref _NominalCapacity, value); }
    }

    public bool EnableTwoCapacity
    {
      get { return _EnableTwoCapacity; }
      set { SetProperty(ref _EnableTwoCapacity, value); }
    }

    /// <summary>
    /// Lifetime in percent 
    /// </summary>
    public double CircularProgressLifeTimeValue
    {
      get { return _CircularProgressLifeTimeValue; }
      set { SetProperty(ref _CircularProgressLifeTimeValue, value); }
    }

    public bool IsSliderChecked
    {
      get { return _IsSliderChecked; }
      set { SetProperty(ref _IsSliderChecked, value); }
    }

    #endregion

    #region Commands
    /// <summary>
    /// Bound to the on/off switch; the parameter must be a boxed bool.
    /// </summary>
    public DelegateCommand<object> ProgressBarMonitoring { get; private set; }
    #endregion

    #region Constructors
    
    /// <summary>
    /// Null if the constructor failed before creating it; OnMonitoring checks for that.
    /// </summary>
    private DispatcherTimer dispatcherTimerSupsMonitoring;

    private void InitCommands()
    {
      ProgressBarMonitoring = new DelegateCommand<object>(this.OnMonitoring);
    }

    /// <summary>
    /// Handling of turning monitoring on or off
    /// </summary>
    private void OnMonitoring(object CommandParam)
    {
      try
      {
        // If the timer is missing, both branches are skipped and the switch has no effect. A null
        // or non-bool parameter throws in the cast, and the error is only logged.
        if ((bool)CommandParam && (null != dispatcherTimerSupsMonitoring))
        {
          // Starting again after a tick failure resumes the 300 ms reads.
          dispatcherTimerSupsMonitoring.Start();
        }
        else if (!(bool)CommandParam && (null != dispatcherTimerSupsMonitoring))
        {
          dispatcherTimerSupsMonitoring.Stop();
        }
      }
      catch (Exception err)
      {
        MethodBase mBase = err.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + err.ToString());
      }
    }

    public SupsVM()
    {
      try
      {
        mySupsModel = new SupsModel();
        InitCommands();
        // The one-time read runs before the timer is created. If the model throws, the timer is
        // skipped as well, and monitoring cannot be switched on.
        ReadAndSetValues();
        EnableTwoCapacity = false; // Very Thing (One capacity) device

        // Periodic measurement and monitoring onboard sups power board
        dispatcherTimerSupsMonitoring = new DispatcherTimer();
        dispatcherTimerSupsMonitoring.Tick += new EventHandler(dispatcherTimerSupsMonitoring_Tick);
        // Created stopped; ticks begin only once OnMonitoring receives true.
        dispatcherTimerSupsMonitoring.Interval = new TimeSpan(0, 0, 0, 0, 300);
      }
      catch (Exception ex)
      {
        // Construction errors are only logged. The instance still exists, with whatever properties
        // were set before the failure.
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
    }
    #endregion

    /// <summary>
    /// Read the static values of the SUPS and set all member variables 
    /// </summary>
    private void ReadAndSetValues()
    {
      // Each property is set through SetProperty, so the view is notified only for values that
      // changed.
      mySupsModel.Read();
      PbCapacitorMaxValue = mySupsModel.PbCapacitorMaxValue;
      PbCapacitor1Value = mySupsModel.PbCapacitor1Value;
      PbCapacitor2Value = mySupsModel.PbCapacitor2Value;
      PbCapacitor3Value = mySupsModel.PbCapacitor3Value;
      PbCapacitor4Value = mySupsModel.PbCapacitor4Value;
      Serial = mySupsModel.Serial;
      Date = mySupsModel.Date;
      HWRevision = mySupsModel.HWRevision;
      ActiveCounter = mySupsModel.ActiveCounter;
      MinTemp = mySupsModel.MinTemp;
      MaxTemp = mySupsModel.MaxTemp;
      Temperature = mySupsModel.Temperature;
      CapacitorManufacturer = mySupsModel.CapacitorManufacturer;
      NominalVoltage = mySupsModel.NominalVoltage;
      NominalCapacity = mySupsModel.NominalCapacity;
      CircularProgressLifeTimeValue = mySupsModel.CircularProgressLifeTimeValue;
    }
    
    /// <summary>
    /// Repeated reading of the dynamic ADC values 
    /// </summary>
    private void dispatcherTimerSupsMonitoring_Tick(object sender, EventArgs e)
    {
      try
      {
        // Only the four capacitor values are copied back. The maximum, the temperatures and the
        // other strings stay as they were read during construction.
        mySupsModel.ReadDynamicValues();
        PbCapacitor1Value = mySupsModel.PbCapacitor1Value;
        PbCapacitor2Value = mySupsModel.PbCapacitor2Value;
        PbCapacitor3Value = mySupsModel.PbCapacitor3Value;
        PbCapacitor4Value = mySupsModel.PbCapacitor4Value;
      }
      catch (Exception ex)
      {
        // Stopping the timer keeps a failing read from repeating every 300 ms; switching
        // monitoring on again restarts it.
        dispatcherTimerSupsMonitoring.Stop();
        MethodBase mBase = ex.TargetSite;
        string methodname = (mBase == null) ? null : mBase.Name;
        Logger.Log(LogTyp.Error, "Exception in " + methodname + "() " + ex.ToString());
      }
    }
  }
  #endregion
} // namespace elvoTor.ViewModels
