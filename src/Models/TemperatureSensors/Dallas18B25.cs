/*
 * Finds, opens and polls a USB temperature sensor adapter on a serial port, keeping its state and
 * readings in two DataTables. Scan looks up matching ports through WMI; Connect opens a
 * CA1900_0060 on the chosen port, copies its firmware, serial and count into the single-row master
 * table dt, then rebuilds and fills the per-sensor table dt_1wire. Read must follow a successful
 * Connect, since it uses the adapter to refresh each sensor's Value cell. The firmware number sets
 * the sensor table layout, and table creation, filling and updating all use the same split at
 * 28/29. Events report scanning, found ports, connection changes and each raw reading line.
 */
using elvoTor.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;

namespace elvoTor.Models.TemperatureSensors
{
    public class Dallas18B25
    {
        #region constants / structs

        /// <summary>
        /// Holds a sensor count and a temperature array sized to it; the constructor allocates one
        /// float per counted sensor, so a count of 0 gives an empty array.
        /// </summary>
        public struct sSensor
        {
            uint Count;
            float[] Temperature;

            public sSensor(uint count)
            {
                Count = count;
                Temperature = new float[Count];
            }
        }

        #endregion

        #region variables

        private CA1900_0060 usb_adapter;

        /// <summary>
        /// dt holds one row that backs Connected, Firmware, Serial and Count; dt_1wire holds one
        /// row per sensor and is replaced, not cleared, each time CreateSensorTable runs, so code
        /// holding the old reference keeps the old table.
        /// </summary>
        public System.Data.DataTable dt = null;
        public System.Data.DataTable dt_1wire = null;

        /// <summary>
        /// Both values are matched as text inside each serial port's PNPDeviceID, in the form
        /// VID_2424&amp;PID_1960.
        /// </summary>
        string vid = "2424";
        string pid = "1960";

        private uint _interval = 1; // Threadtiming in seconds

        private List<String> Comports;
        private bool _isrunning;
        private bool _isscanning;
        private String[] _ports;
        private String _port;
        private String _newport;
        private byte _firmwareversion;
        private byte _commerror;
        private bool _error;
        private String _errortext = "";
        private byte _nrofsensors;
        byte[] _sensoraddresses = new byte[16];
        private string[] _sensorvalues = new string[16];
        private string _temperatureunit = "°C"; // set default temperature unit to °C (Celsius)
        public sSensor Sensors;

        #endregion

        #region public fields

        /// <summary>
        /// These four properties read and write string cells in row 0 of dt, so dt must exist
        /// first; Connected stores bool.ToString() text and parses it back with Convert.ToBoolean,
        /// which also accepts the initial "false".
        /// </summary>
        public bool Connected
        {
            get { return Convert.ToBoolean(dt.Rows[0]["Connected"].ToString()); }
            private set { dt.Rows[0]["Connected"] = value.ToString(); }
        }
        public String Firmware
        {
            get { return dt.Rows[0]["Firmware"].ToString(); }
            private set { dt.Rows[0]["Firmware"] = value.ToString(); }
        }
        public String Serial
        {
            get { return dt.Rows[0]["Serial"].ToString(); }
            private set { dt.Rows[0]["Serial"] = value.ToString(); }
        }
        public String Count
        {
            get { return dt.Rows[0]["Count"].ToString(); }
            private set { dt.Rows[0]["Count"] = value.ToString(); }
        }

        public string TemperatureUnit { get => _temperatureunit; set => _temperatureunit = value; }
        public List<String> ComPortList { get => Comports; }
        public bool IsRunning { get => _isrunning; private set => _isrunning = value; }
        public bool IsScanning { get => _isscanning; private set => _isscanning = value; }
        public string[] Ports { get => _ports; private set => _ports = value; }
        public string Port { get => _port; private set => _port = value; }
        public string NewPort { get => _newport; private set => _newport = value; }
        public uint Interval { get => _interval; set => _interval = value; }
        public byte FirmwareVersion { get => _firmwareversion; private set => _firmwareversion = value; }
        public byte CommError { get => _commerror; private set => _commerror = value; }
        public bool Error { get => _error; private set => _error = value; }
        public string ErrorText { get => _errortext; private set => _errortext = value; }
        public byte NrOfSensors { get => _nrofsensors; private set => _nrofsensors = value; }
        public byte[] SensorAddresses { get => _sensoraddresses; private set => _sensoraddresses = value; }
        public string[] SensorValues { get => _sensorvalues; private set => _sensorvalues = value; }

        #endregion

        #region public events

        public delegate void _OnScanning(object sender, bool scanning);
        public event _OnScanning OnScanning;

        public delegate void _OnSensorAvailable(object sender, int n, List<String> list);
        public event _OnSensorAvailable OnSensorAvailable;

        public delegate void _OnTemperatureChanged(object sender, string t);
        public event _OnTemperatureChanged OnTemperatureChanged;

        public delegate void _OnConnected(bool connected);
        public event _OnConnected OnConnected;

        #endregion

        #region constructor / destructor

        public Dallas18B25()
        {
            // The master table must exist before Firmware is assigned, because the Firmware setter
            // writes into its row; the value "30" gives the initial sensor table the layout for
            // firmware 29 and later.
            CreateMasterTable("0", "0", "0");
            Firmware = "30";
            CreateSensorTable(Firmware);
        }
        ~Dallas18B25()
        {
            Destroy();
        }
        public void Destroy()
        {

        }
        #endregion

        #region methods

        // Scan for serial ports of the usb device by vid / pid
        public void Scan()
        {
            // Listeners get true before and false after the blocking WMI query; OnSensorAvailable
            // then receives the count and the same list that ComPortList returns, which is empty
            // if nothing matched or the query failed.
            if (OnScanning != null) OnScanning(this, true);
            Comports = GetComPortsByVidPid(vid, pid);
            if (OnScanning != null) OnScanning(this, false);
            if (OnSensorAvailable != null) OnSensorAvailable(this, Comports.Count(), Comports);
        }
        // connect to the given serial port or disconnect from the usb device
        public bool Connect(String port, bool connect)
        {
            // connect on new port
            if (connect)
            {
                // select Master
                usb_adapter = null;
                usb_adapter = new CA1900_0060(port);

                // The adapter's Error flag decides success. Firmware is copied before
                // CreateSensorTable and FillSensorTable run, because both choose the column layout
                // from it.
                if (!usb_adapter.Error)
                {
                    Firmware = usb_adapter.FirmwareVersion.ToString();
                    Serial = usb_adapter.Serial;
                    Count = usb_adapter.Count.ToString();

                    CreateSensorTable(Firmware);
                    FillSensorTable(usb_adapter.CA19xx0060_GetTemperature());

                    Connected = true;

                    if (OnConnected != null) OnConnected(true);
                }
                else // connection failed
                {
                    // On failure the tables keep their earlier contents; only Connected changes.
                    Connected = false;
                    if (OnConnected != null) OnConnected(false);
                }
                return Connected;
            }
            else // disconnect from usb device
            {
                try
                {
                    // Any exception while releasing the adapter, including when none was ever
                    // created, is swallowed after a 100 ms pause, and the master row is cleared
                    // either way.
                    usb_adapter.Destroy();
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                }
                Firmware = "";
                Serial = "";
                Connected = false;
                if (OnConnected != null) OnConnected(false);
            }
            return Connected;
        }
        /// <summary>
        /// read temperature sensors from the usb device
        /// </summary>
        public bool Read()
        {
            // Past 10 adapter errors, reading stops, the adapter is released and every row's Value
            // is marked, in either layout. Any exception here is swallowed.
            if (usb_adapter.ErrorCounter > 10)
            {
                try
                {
                    usb_adapter.Destroy();
                    for (int i = 0; i < dt_1wire.Rows.Count; i++)
                    {
                        dt_1wire.Rows[i]["Value"] = "Error. See logfile";
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
            else
            {
                // The adapter returns one reading per line; empty lines, such as the one after a
                // trailing newline, are skipped, and every other line updates its row and is
                // passed unchanged to OnTemperatureChanged.
                var temperature = usb_adapter.CA19xx0060_GetTemperature();

                foreach (var item in temperature.Split('\n'))
                {
                    if (item != "")
                    {
                        UpdateSensorTable(item);
                        if (OnTemperatureChanged != null) OnTemperatureChanged(this, item);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Create a master system table to show in "Details" incl. connection state, firmware, serial number and sensor count
        /// </summary>
        /// <param name="firmware"></param>
        /// <param name="serial"></param>
        /// <param name="count"></param>
        private void CreateMasterTable(string firmware, string serial, string count)
        {
            dt = null;
            // The master table always has these four string columns and exactly one row, starting
            // as disconnected.
            dt = new System.Data.DataTable("CA1900_0060");
            dt.Columns.Add("Connected", typeof(String));
            dt.Columns.Add("Firmware", typeof(String));
            dt.Columns.Add("Serial", typeof(String));
            dt.Columns.Add("Count", typeof(String));
            dt.Rows.Add("false", firmware, serial, count);
        }
        /// <summary>
        /// Builds an empty sensor table whose columns depend on the Firmware property: 28 or lower
        /// gives Nr and Value, and anything higher gives Nr, Address, Location and Value. Nr is
        /// unique and non-null, so adding a duplicate number throws. Convert.ToByte throws on text
        /// that is not a number from 0 to 255.
        /// </summary>
        private void CreateSensorTable(string firmware)
        {
            dt_1wire = null;
            dt_1wire = new System.Data.DataTable(GlobalVars.TABLE_NAME.TemperatureSensors);
            System.Data.DataColumn nr_column = dt_1wire.Columns.Add("Nr", typeof(int));
            nr_column.AllowDBNull = false;
            nr_column.Unique = true;
            if (Convert.ToByte(Firmware) <= 28)
            {
                dt_1wire.Columns.Add("Value", typeof(String));
            }
            else
            {
                dt_1wire.Columns.Add("Address", typeof(String));
                dt_1wire.Columns.Add("Location", typeof(String));
                dt_1wire.Columns.Add("Value", typeof(String));
            }
        }
        /// <summary>
        /// Parses reading text into new rows and skips lines without ';'. The old layout expects
        /// "nr;temp" and the newer one expects "nr;address;temp". Location is numbered from 1 in
        /// order of usable lines, e.g. "4;A;20" then "7;B;--" give (4, A, Sensor1, "20 °C") and (7,
        /// B, Sensor2, "--"). Parse errors and duplicate numbers are not caught here.
        /// </summary>
        private void FillSensorTable(string s)
        {
            int cnt = 1;
            foreach (var item in s.Split('\n'))
            {
                if (item.Contains(';'))
                {
                    if (Convert.ToByte(Firmware) <= 28)
                    {
                        dt_1wire.Rows.Add(
                            Convert.ToInt32(item.Split(';')[0].ToString()),
                            GetTemperatureByUnit(TemperatureUnit, item.Split(';')[1].ToString()));
                    }
                    else
                    {
                        dt_1wire.Rows.Add(
                            Convert.ToInt32(item.Split(';')[0].ToString()),
                            item.Split(';')[1].ToString(),
                            "Sensor" + cnt.ToString(),
                            GetTemperatureByUnit(TemperatureUnit, item.Split(';')[2].ToString()));
                    }
                    cnt++;
                }
            }
        }
        /// <summary>
        /// Finds the row whose Nr equals the line's first field, with both read as Int16, and
        /// overwrites only its Value cell: column index 3 for firmware 29 and later, otherwise 1,
        /// matching CreateSensorTable. Lines with unknown numbers change nothing, and lines that
        /// are short or fail to parse are logged while the row is left as it was.
        /// </summary>
        private void UpdateSensorTable(string s)
        {
            try
            {
                var items = s.Split(';').ToList();

                for (int i = 0; i < dt_1wire.Rows.Count; i++)
                {
                    if (Convert.ToInt32(Firmware) >= 29)
                    {
                        if (Convert.ToInt16(dt_1wire.Rows[i][0].ToString()) == Convert.ToInt16(items[0]))
                        {
                            dt_1wire.Rows[i][3] = GetTemperatureByUnit(TemperatureUnit, items[2]);
                            break;
                        }
                    }
                    else
                    {
                        if (Convert.ToInt16(dt_1wire.Rows[i][0].ToString()) == Convert.ToInt16(items[0]))
                        {
                            dt_1wire.Rows[i][1] = GetTemperatureByUnit(TemperatureUnit, items[1]);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The method name comes from the exception's TargetSite, which can be null, so the
                // message may read "Exception in ()".
                MethodBase mb = ex.TargetSite;
                string name = (mb == null) ? null : mb.Name;
                Logger.Log(LogTyp.Error, "Exception in " + name + "() " + ex.ToString());
            }
        }
        /// <summary>
        /// Strips carriage returns, and readings containing "--" are otherwise passed through
        /// untouched. If the unit contains "F", the text before any '°' is parsed with the current
        /// culture and converted, e.g. "25" gives 25 × 1.8 + 32 = "77 °F". Any other unit appends "
        /// °C" without conversion. If parsing fails, the error is logged and the stripped text is
        /// returned without a unit.
        /// </summary>
        private string GetTemperatureByUnit(string unit, string value)
        {
            if (!value.Contains("--"))
            {
                try
                {
                    value = value.Replace("\r", "");
                    if (unit.Contains("F"))
                    {
                        value = $"{Convert.ToDouble(value.Split('°')[0]) * 1.8 + 32} °F";
                    }
                    else
                    {
                        value = $"{value} °C";
                    }
                }
                catch (Exception ex)
                {
                    MethodBase mb = ex.TargetSite;
                    string name = (mb == null) ? null : mb.Name;
                    Logger.Log(LogTyp.Error, "Exception in " + name + "() " + ex.ToString());
                }
            }
            else
            {
                value = value.Replace("\r", string.Empty);
            }
            return value;
        }
        /// <summary>
        /// Asks WMI for all Win32_SerialPort instances and keeps the DeviceID of each one whose
        /// PNPDeviceID contains the VID/PID pair. Any exception ends the loop and is logged, and
        /// the ports found up to that point are returned.
        /// </summary>
        private List<String> GetComPortsByVidPid(String vid, String pid)
        {
            List<String> list = new List<String>();
            String[] ports = System.IO.Ports.SerialPort.GetPortNames();
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_SerialPort");
                using ManagementObjectCollection collection = searcher.Get();

                foreach (ManagementObject queryObj in collection)
                {
                    if (queryObj["PNPDeviceID"].ToString().Contains(String.Format("VID_{0}&PID_{1}", vid, pid)))
                    {
                        list.Add(String.Format("{0}", queryObj["DeviceID"]));
                    }
                    queryObj.Dispose();
                }
            }
            catch (Exception ex)
            {
                MethodBase mb = ex.TargetSite;
                string name = (mb == null) ? null : mb.Name;
                Logger.Log(LogTyp.Error, "Exception in " + name + "() " + ex.ToString());
            }
            return list;
        }

        #endregion
    }
}
