/*
 * Keeps one DataTable of hardware readings whose rows are found by position: four processor rows,
 * one row per RAM bank, then one row per BiosAPI sensor. CreateRows must run before ReadAllValues,
 * because every reader writes into rows that already exist at fixed indexes. ReadAllValues walks
 * the sensor list and refreshes CPU ratio and throttling on each call. It fills the CPU model and
 * RAM text only on its first call. CPU model and RAM modules come from WMI queries, and failures
 * there produce "unknown" text rather than exceptions.
 */
using elvoTor.Constants;
using System;
using System.Collections.Generic;
using System.Data;
using System.Management;

namespace elvoTor.Models
{
    public class HardwareMonitorModel
    {
        /// <summary>
        /// Created in the constructor; supplies the sensor list walked by ReadAllValues and the
        /// Supported and Count values copied into the properties.
        /// </summary>
        BiosAPI.HardwareSensors myHardwareSensors;
        /// <summary>
        /// Source of the ratio and throttling values shown in rows 1 to 3, and target of
        /// ResetCPUThrottling.
        /// </summary>
        BiosAPI.CPUInfo myCPUInfo;
        /// <summary>
        /// Index of the first sensor row, set by CreateRows after the processor and RAM rows; on an
        /// empty table with the four entries GetRamModel returns, it is 8.
        /// </summary>
        int staticRowsCounter;
        /// <summary>
        /// Starts false; ReadAllValues sets it after the first fill of the CPU model and RAM rows,
        /// so those WMI queries run once per instance.
        /// </summary>
        bool staticValuesRead;

        private DataTable _dtHWSensors;

        public DataTable DtHWSensors
        {
            get { return _dtHWSensors; }
            set { _dtHWSensors = value; }
        }

        /// <summary>
        /// Copied once from the sensor object in the constructor and not refreshed afterwards.
        /// </summary>
        private bool _SensorsSupported;

        public bool SensorsSupported
        {
            get { return _SensorsSupported; }
            set { _SensorsSupported = value; }
        }

        private uint _SensorCount;

        public uint SensorCount
        {
            get { return _SensorCount; }
            set { _SensorCount = value; }
        }

        /// <summary>
        /// CreateHWTable runs first, so the table exists even when creating the BiosAPI objects
        /// throws; such exceptions are logged and not rethrown.
        /// </summary>
        public HardwareMonitorModel()
        {
            try
            {
                CreateHWTable();
                myHardwareSensors = new BiosAPI.HardwareSensors();
                myCPUInfo = new BiosAPI.CPUInfo();
                SensorsSupported = myHardwareSensors.Supported;
                SensorCount = myHardwareSensors.Count;
            }
            catch (Exception ex)
            {
                Logger.Log(LogTyp.Error, $"Exception in {ex.TargetSite?.Name}() {ex}");
            }
        }


        /// <summary>
        /// Appends blank rows in the layout the readers index into: rows 0 to 3 for the processor,
        /// one row per GetRamModel entry, then rowCounter sensor rows. Example with rowCounter 12
        /// on an empty table: 4 + 4 + 12 = 20 rows, and staticRowsCounter becomes 8.
        /// </summary>
        public void CreateRows(uint rowCounter)
        {
            DataRow dr = _dtHWSensors.NewRow();
            dr["Sensor"] = "";
            dr["Location"] = "";
            dr["Value"] = "";
            _dtHWSensors.Rows.Add(dr);

            dr = _dtHWSensors.NewRow();
            dr["Sensor"] = "";
            dr["Location"] = "";
            dr["Value"] = "";
            _dtHWSensors.Rows.Add(dr);

            dr = _dtHWSensors.NewRow();
            dr["Sensor"] = "";
            dr["Location"] = "";
            dr["Value"] = "";
            _dtHWSensors.Rows.Add(dr);

            dr = _dtHWSensors.NewRow();
            dr["Sensor"] = "";
            dr["Location"] = "";
            dr["Value"] = "";
            _dtHWSensors.Rows.Add(dr);

            // GetRamModel is queried here only to size the RAM block; it returns four entries in
            // every case, so this adds four rows.
            List<string> ramType = GetRamModel();
            for (int i = 0; i < ramType.Count; i++)
            {
                dr = _dtHWSensors.NewRow();
                dr["Sensor"] = "";
                dr["Location"] = "";
                dr["Value"] = "";
                _dtHWSensors.Rows.Add(dr);
            }


            staticRowsCounter = _dtHWSensors.Rows.Count;


            // Runs rowCounter times; a value of 0 adds no sensor rows.
            for (int i = 1; i <= rowCounter; i++)
            {
                dr = _dtHWSensors.NewRow();
                dr["Sensor"] = "";
                dr["Location"] = "";
                dr["Value"] = "";
                _dtHWSensors.Rows.Add(dr);
            }
        }

        /// <summary>
        /// CreateRows must have run, since every write uses a fixed row index. getFirstSensor gives
        /// the first entry and enumSensor advances the same ref variable, so the do-while updates
        /// one row per sensor until enumSensor returns false.
        /// </summary>
        public void ReadAllValues()
        {
            if (myHardwareSensors.Supported)
            {
                BiosAPI.HardwareSensors.SensorInfo sensor = myHardwareSensors.getFirstSensor();
                do
                {
                    // The target row comes from SensorToRead on the sensor object, not from a loop
                    // counter.
                    UpdateSensorValueInTable((int)myHardwareSensors.SensorToRead, sensor);
                } while (myHardwareSensors.enumSensor(ref sensor));
            }
            // Runs on every call, the first included, before the static block writes rows 2 and 3
            // again together with their labels.
            ReadCPUDynamicValues();
            if (!staticValuesRead)
            {
                ReadCPUStaticValues();
                ReadRAM();
                staticValuesRead = true;
            }
        }

        /// <summary>
        /// Writes label, location and value for the four processor rows; rows 2 and 3 are later
        /// refreshed by ReadCPUDynamicValues.
        /// </summary>
        private void ReadCPUStaticValues()
        {
            _dtHWSensors.Rows[0]["Sensor"] = "CPU Model";
            _dtHWSensors.Rows[0]["Location"] = "PROCESSOR";
            _dtHWSensors.Rows[0]["Value"] = GetCPUModel();

            _dtHWSensors.Rows[1]["Sensor"] = "CPU Ratio max";
            _dtHWSensors.Rows[1]["Location"] = "PROCESSOR";
            _dtHWSensors.Rows[1]["Value"] = myCPUInfo.GetMaxRatioFromMSR().ToString();

            _dtHWSensors.Rows[2]["Sensor"] = "CPU Ratio now";
            _dtHWSensors.Rows[2]["Location"] = "PROCESSOR";
            _dtHWSensors.Rows[2]["Value"] = myCPUInfo.GetRatioFromMSR().ToString();

            _dtHWSensors.Rows[3]["Sensor"] = "CPU Throttling";
            _dtHWSensors.Rows[3]["Location"] = "PROCESSOR";
            _dtHWSensors.Rows[3]["Value"] = myCPUInfo.IsThrottlingSticky().ToString();
        }

        /// <summary>
        /// Refreshes only the Value cells of rows 2 and 3; their labels come from
        /// ReadCPUStaticValues on the first ReadAllValues call.
        /// </summary>
        private void ReadCPUDynamicValues()
        {
            _dtHWSensors.Rows[2]["Value"] = myCPUInfo.GetRatioFromMSR().ToString();
            _dtHWSensors.Rows[3]["Value"] = myCPUInfo.IsThrottlingSticky().ToString();
        }

        /// <summary>
        /// Entry i lands in row i + 4 because rows 0 to 3 belong to the processor; locations read
        /// BANK 1, BANK 2 and so on.
        /// </summary>
        private void ReadRAM()
        {
            List<string> ramType = GetRamModel();

            for (int i = 0; i < ramType.Count; i++)
            {
                _dtHWSensors.Rows[i + 4]["Sensor"] = "Ram Type";
                _dtHWSensors.Rows[i + 4]["Location"] = string.Format("{0} {1}", "BANK", i + 1);
                _dtHWSensors.Rows[i + 4]["Value"] = ramType[i];
            }
        }
        /// <summary>
        /// The row index is nr - 2 + staticRowsCounter: with staticRowsCounter 8, nr 2 lands in row
        /// 8, the first sensor row, and nr 5 lands in row 11.
        /// </summary>
        private void UpdateSensorValueInTable(int nr, BiosAPI.HardwareSensors.SensorInfo si)
        {
            nr -= 2;
            string value = "";
            // The raw value is formatted by probe type. Temperatures keep the raw number unless
            // TemperatureUnit contains F. Voltage and current are divided by 100 with two
            // decimals, so 1205 becomes 12.05. Fans get an RPM suffix, and other types show the
            // raw number.
            if (si.eType == BiosAPI.HardwareSensors.ProbeType.PROBE_TEMPERATURE)
            {
                short t = si.readVal.value;
                if (GlobalVars.TemperatureUnit.Contains("F"))
                {
                    // The cast truncates after converting: 25 gives 77, and 21 gives 69.8, which
                    // becomes 69.
                    t = (short)((si.readVal.value * 1.8) + 32);
                }
                value = $"{t} {GlobalVars.TemperatureUnit}";
            }
            else if (si.eType == BiosAPI.HardwareSensors.ProbeType.PROBE_VOLTAGE)
            {
                value = $"{((float)si.readVal.value / 100):F2}";
            }
            else if (si.eType == BiosAPI.HardwareSensors.ProbeType.PROBE_CURRENT)
            {
                value = $"{((float)si.readVal.value / 100):F2}" + " A";
            }
            else if (si.eType == BiosAPI.HardwareSensors.ProbeType.PROBE_FAN)
            {
                value = Convert.ToString(si.readVal.value) + " RPM";
            }
            else
            {
                value = Convert.ToString(si.readVal.value);
            }

            // Each cell is written only when its text differs, so a reading that did not change
            // leaves the row untouched.
            if (_dtHWSensors.Rows[nr + staticRowsCounter]["Sensor"].ToString() != si.desc)
            {
                _dtHWSensors.Rows[nr + staticRowsCounter]["Sensor"] = si.desc;
            }

            if (_dtHWSensors.Rows[nr + staticRowsCounter]["Location"].ToString() != si.eLocation.ToString())
            {
                _dtHWSensors.Rows[nr + staticRowsCounter]["Location"] = si.eLocation.ToString();
            }

            if (_dtHWSensors.Rows[nr + staticRowsCounter]["Value"].ToString() != value)
            {
                _dtHWSensors.Rows[nr + staticRowsCounter]["Value"] = value;
            }
        }

        /// <summary>
        /// Nr is a read-only, unique auto-increment column starting at 1, so rows are numbered in
        /// insertion order without callers setting it; the other three columns are editable
        /// strings.
        /// </summary>
        private void CreateHWTable()
        {
            _dtHWSensors = new DataTable();
            _dtHWSensors.TableName = GlobalVars.TABLE_NAME.HardwareMonitor;

            DataColumn dc;
            dc = new DataColumn();
            dc.DataType = Type.GetType("System.Int32");
            dc.ColumnName = "Nr";
            dc.ReadOnly = true;
            dc.AutoIncrement = true;
            dc.AutoIncrementSeed = 1;
            dc.Unique = true;
            _dtHWSensors.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "Sensor";
            dc.ReadOnly = false;
            dc.Unique = false;
            _dtHWSensors.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "Location";
            dc.AutoIncrement = false;
            dc.Caption = "cLocation";
            dc.ReadOnly = false;
            dc.Unique = false;
            _dtHWSensors.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = Type.GetType("System.String");
            dc.ColumnName = "Value";
            dc.AutoIncrement = false;
            dc.Caption = "cValue";
            dc.ReadOnly = false;
            dc.Unique = false;
            _dtHWSensors.Columns.Add(dc);
        }

        /// <summary>
        /// Reads Name from the WMI Win32_Processor instance with DeviceID CPU0; any failure,
        /// including a missing instance or a null Name, returns unknown.
        /// </summary>
        private string GetCPUModel()
        {
            try
            {
                using (ManagementObject managementObject = new ManagementObject("Win32_Processor.DeviceID='CPU0'"))
                {
                    return managementObject["Name"].ToString();
                }
            }
            catch
            {
                return "unknown";
            }
        }
        /// <summary>
        /// Exceptions from the reset are logged and not rethrown, so callers get no sign that it
        /// failed.
        /// </summary>
        public void ResetCPUThrottling()
        {
            try
            {
                myCPUInfo.ThrottlingStickyBitReset();
            }
            catch (Exception ex)
            {
                Logger.Log(LogTyp.Error, $"Exception in {ex.TargetSite?.Name}() {ex}");
            }
        }
        /// <summary>
        /// Always returns four entries. Banks without a module stay "not installed", and any
        /// exception returns four "unknown" entries. This includes a fifth module, for which
        /// result[c] throws.
        /// </summary>
        private List<string> GetRamModel()
        {
            List<string> result = new List<string> { "not installed", "not installed", "not installed", "not installed" };
            try
            {
                ConnectionOptions connectionOptions = new ConnectionOptions();
                connectionOptions.Impersonation = ImpersonationLevel.Impersonate;
                ManagementScope managementScope = new ManagementScope("\\root\\CIMV2", connectionOptions);
                managementScope.Connect();

                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, query);
                using ManagementObjectCollection collection = searcher.Get();
                int c = 0;
                foreach (ManagementObject queryObj in collection)
                {
                    string ramModel = "unknown";
                    // Properties are matched by name substring. A Manufacturer match sets ramModel
                    // and a PartNumber match appends to it, giving "manufacturer part" when
                    // Manufacturer comes first. A value containing Manufacturer0 or Number0
                    // replaces the text with the SPD message, and a null value throws into the
                    // catch.
                    foreach (PropertyData property in queryObj.Properties)
                    {
                        if (property.Name.Contains("Manufacturer"))
                        {
                            if (property.Value.ToString().Contains("Manufacturer0"))
                            {
                                ramModel = "SPD chip not found (System Memory Down)";
                            }
                            else
                            {
                                ramModel = property.Value.ToString();
                            }
                        }

                        if (property.Name.Contains("PartNumber"))
                        {
                            if (property.Value.ToString().Contains("Number0"))
                            {
                                ramModel = "SPD chip not found (System Memory Down)";
                            }
                            else
                            {
                                ramModel = string.Format("{0} {1}", ramModel, property.Value.ToString());
                            }
                        }
                    }
                    // c counts modules in query order, so the n-th module returned fills entry n -
                    // 1.
                    result[c] = ramModel;
                    c++;
                    queryObj.Dispose();
                }
                return result;
            }
            catch
            {
                return new List<string> { "unknown", "unknown", "unknown", "unknown" };
            }
        }
    }
}
