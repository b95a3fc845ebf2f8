#region Using directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;
using elvoTor.Constants;
using static elvoTor.Events.Events;
using elvoTor.Models;
using Prism.Commands;
using Prism.Mvvm;
#endregion

namespace elvoTor.ViewModels
{
  #region Class TemperatureSensorsVM
  /// <summary>
  /// ViewModel for controlling the UserControl GBTemperatureSensorsView, which contain the three CircularProgressBar of the temperatur sensors ST-TAC1900-0001.
  /// </summary>
  internal class TemperatureSensorsVM : BindableBase
  {
    #region Member
    private TemperatureSensorsModel myTemperatureSensorsModel;
    private DataTable _DtTemperatureSensors;
    private string _TxbSerial;
    private string _TxbFirmware;
    private bool isSliderChecked = false;
    private List<string> _Ports;
    private int _PortSelectedIndex = 0;
    #endregion

    #region Properties
    /// <summary>
    /// DtTemperatureSensors: Data for the progress bars and their row name
    /// </summary>
    public DataTable DtTemperatureSensors
    {
      get { return _DtTemperatureSensors; }
      set { SetProperty(ref _DtTemperatureSensors, value); }
    }

    /// <summary>
    /// TxbSerial: Serial number of the sensor board 
    /// </summary>
    public string TxbSerial
    {
      get { return _TxbSerial; }
      set { SetProperty(ref _TxbSerial, value); }
    }

    /// <summary>
    /// TxbFirmware: Firmware verson of the sensor board 
    /// </summary>
    public string TxbFirmware
    {
      get { return _TxbFirmware; }
      set { SetProperty(ref _TxbFirmware, value); }
    }

    /// <summary>
    ///  IsSliderChecked: Switch monitoring on or off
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
    /// Ports: List of available virtual ports
    /// </summary>
    public List<string> Ports
    {
      get { return _Ports; }
      set { SetProperty(ref _Ports, value); }
    }

    /// <summary>
    /// ImageCA1900_0060: Path of the board image file
    /// </summary>
    public string ImageCA1900_0060
    {
      get { return _ImageCA1900_0060; }
      set { SetProperty(ref _ImageCA1900_0060, value); }
    }
    /// <summary>
    /// A siteoforigin pack URI loads the image from the folder the application runs from, not from
    /// an embedded resource, so the JPG has to be deployed beside the executable.
    /// </summary>
    private string _ImageCA1900_0060 = GlobalVars.BoardImagesResourcesFullPath + GlobalVars.CA1900_0060_Stick;

    /// <summary>
    /// PortSelectedIndex: Index of the selected port
    /// </summary>
    public int PortSelectedIndex
    {
      get { return _PortSelectedIndex; }
      set
      {
        // A ComboBox reports -1 when nothing is selected, for example after its item list is
        // replaced. Clamping to 0 keeps Ports[PortSelectedIndex] from indexing with -1.
        if (value < 0)
        {
          value = 0;
        }
       SetProperty(ref _PortSelectedIndex, value); 
      }
    }
    #endregion

    #region Commands
    /// <summary>
    /// Handles the switching on and off of the temperature sensors monitoring
    /// </summary>
    public DelegateCommand<object> MonitoringOnOff { get; private set; }

    /// <summary>
    /// Handles the detection of the available virtual comports
    /// </summary>
    public DelegateCommand<object> ScanPorts { get; private set; }
    #endregion

    #region Constructors
    /// <summary>
    /// Class constructor
    /// </summary>
    public TemperatureSensorsVM()
    {
      myTemperatureSensorsModel = new TemperatureSensorsModel();
      Ports = myTemperatureSensorsModel.Ports;
      
      InitCommands();
      InitEvents();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Initialize the command handler functions
    /// </summary>
    private void InitCommands()
    {
      MonitoringOnOff = new DelegateCommand<object>(this.OnMonitoringOnOff);
      ScanPorts = new DelegateCommand<object>(this.OnScanPorts);
    }

    /// <summary>
    /// Scan and update available virtual com ports
    /// </summary>
    /// <param name="obj"></param>
    private void OnScanPorts(object obj)
    {
      Ports = myTemperatureSensorsModel.Ports;
      // Resets to the first entry because the old index may lie past the end of the new list.
      PortSelectedIndex = 0;
    }

    /// <summary>
    /// Handling the switching of the monitoring the temperature sensors on or off
    /// </summary>
    private void OnMonitoringOnOff(object commandParameter)
    {
      // The parameter must be a boxed bool; null or any other type throws here.
      if ((bool)commandParameter) // Switch on
      {
        // A "Not found" entry blocks switching on. The slider is put back off and no monitoring
        // event is published.
        if (Ports.Contains("Not found"))
        {
          IsSliderChecked = false; // Switch off
          return;
        }
        // The event goes out before Connect, so subscribers already see monitoring on even if
        // Connect then throws.
        GlobalVars.EventAggregator.GetEvent<Events.Events.CsvExportEvents.TemperatureSensorsMonitoringOnOff>().Publish(new Events.EventMessage<bool>(true));
        myTemperatureSensorsModel.Connect(Ports[PortSelectedIndex], true);
        // Table, serial and firmware are copied only after Connect, so they reflect the connected
        // board.
        DtTemperatureSensors = myTemperatureSensorsModel.DtTemperatureSensors;
        TxbSerial = myTemperatureSensorsModel.Serial;
        TxbFirmware = myTemperatureSensorsModel.Firmware;
      }

      else // if IsSliderChecked = false, switch off monitoring
      {
        GlobalVars.EventAggregator.GetEvent<Events.Events.CsvExportEvents.TemperatureSensorsMonitoringOnOff>().Publish(new Events.EventMessage<bool>(false));
        myTemperatureSensorsModel.Disconnect();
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
