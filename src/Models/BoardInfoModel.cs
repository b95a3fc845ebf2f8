/*
 * Gathers identification and health data for the board it runs on and exposes it both as string
 * properties and as a single-row DataTable. The constructor builds the table with one blank row,
 * creates the BIOS API groups, records whether the power-controller service is supported and lists
 * the board image file names. Read must follow before any value is filled in. Read queries the
 * BIOS API only when that support flag is set, picks a board image, collects network adapter MAC
 * addresses into four slots, and finally copies the fields into row 0 of the table. Each Read
 * overwrites the fields and that same row, so it can be repeated.
 */
using elvoTor.Constants;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Data;
using System.IO;

namespace elvoTor.Models
{
    public class BoardInfoModel
    {
        /// <summary>
        /// These names become the DataTable column names, and UpdateTable writes through them.
        /// </summary>
        protected struct Column
        {
            public const string Nr = "Nr";
            public const string PowerControllerID = "PowerControllerID";
            public const string BootCycles = "BootCycles";
            public const string NoOfTests = "NoOfTests";
            public const string OperatingTime = "OperatingTime";
            public const string ProductionDate = "ProductionDate";
            public const string Serial = "Serial";
            public const string TestNumber = "TestNumber";
            public const string Bios = "Bios";
            public const string HardwareRevision = "HardwareRevision";
            public const string BoardType = "BoardType";
            public const string Platform = "Platform";
            public const string InputMinVoltage = "InputMinVoltage";
            public const string InputMaxVoltage = "InputMaxVoltage";
            public const string BoardMinTemperature = "BoardMinTemperature";
            public const string BoardMaxTemperature = "BoardMaxTemperature";
            public const string BiosAPIRevision = "BiosAPIRevision";
            public const string PWRCTRLBootloaderRevision = "PWRCTRLBootloaderRevision";
            public const string PWRCTRLFirmawareRevision = "PWRCTRLFirmawareRevision";
            public const string PWRCTRLPosition = "PWRCTRLPosition";
            public const string NIC1 = "NIC1";
            public const string NIC2 = "NIC2";
            public const string NIC3 = "NIC3";
            public const string NIC4 = "NIC4";
        }
        /// <summary>
        /// Created in the constructor and reused by every Read. Its Supported value decides whether
        /// Read touches the BIOS API at all. It supplies the position, counters, limits, identity
        /// and revisions.
        /// </summary>
        private BiosAPI.PWRCTRLServiceGroup myPWRCTRL;
        private BiosAPI.GeneralBiosGroup myGeneralBiosGroup;

        /// <summary>
        /// Replaced by GetMac on each Read. It always has four entries, each holding the MAC text
        /// as key and the adapter description as value, with empty strings in unused slots.
        /// </summary>
        List<KeyValuePair<String, String>> macAddressList;
        /// <summary>
        /// Holds file names without their directory, listed once in the constructor. It is assigned
        /// before the directory is read, so a failed listing leaves it empty rather than null.
        /// Earlier constructor failures leave it null, but they also leave _BiosApiSupported false,
        /// so SetBoardImagePath is then never reached.
        /// </summary>
        private List<string> boardsImageFileNames;

        /// <summary>
        /// Test numbers whose boards get a client-specific board type in Read. Keys are matched
        /// case-insensitively, the first match wins, and both shown entries map to the same type.
        /// </summary>
        private List<KeyValuePair<String, String>> TestNumbersClientSpecificBoards = new List<KeyValuePair<String, String>>()
        {
            new KeyValuePair<string, string>("100630", "CB0063-1001"),
            new KeyValuePair<string, string>("100631", "CB0063-1001")
        };

        private bool _IsCustomBoard = false;
        /// <summary>
        /// Set once in the constructor. It stays false if anything before or during the read of
        /// Supported throws.
        /// </summary>
        private bool _BiosApiSupported = false;
        /// <summary>
        /// CreateBoardInfoTable creates this table with its single row. DtBoardInfo hands out this
        /// same instance, so holders of the reference see each Read's values in row 0.
        /// </summary>
        private DataTable _DtBoardInfo;
        private string _InputMinVoltage = String.Empty;
        private string _InputMaxVoltage = String.Empty;
        private string _BoardMinTemperature = String.Empty;
        private string _BoardMaxTemperature = String.Empty;
        private string _PowerControllerID = String.Empty;
        private string _BootCycles = String.Empty;
        private string _NoOfTests = String.Empty;
        private string _OperatingTime = String.Empty;
        private string _ProductionDate = String.Empty;
        private string _Serial = String.Empty;
        private string _TestNumber = String.Empty;
        private string _Bios = String.Empty;
        private string _HardwareRevision = String.Empty;
        private string _BoardType = String.Empty;
        private string _Platform = String.Empty;
        private string _BiosAPIRevision = string.Empty;
        private string _PWRCTRLBootloaderRevision = String.Empty;
        private string _PWRCTRLFirmawareRevision = String.Empty;
        private string _PWRCTRLPosition = String.Empty;
        /// <summary>
        /// Default image path, kept when the BIOS API is unsupported or when no file name matches
        /// the board type.
        /// </summary>
        private string _BoardImage = GlobalVars.NoNameBoardImage;
        private string _NIC1Mac = String.Empty;
        /// <summary>
        /// Unlike NIC1Mac, these fields and the four type fields start as null, so their properties
        /// return null until the first Read.
        /// </summary>
        private string _NIC2Mac;
        private string _NIC3Mac;
        private string _NIC4Mac;
        private string _NIC1Type;
        private string _NIC2Type;
        private string _NIC3Type;
        private string _NIC4Type;


        /// <summary>
        /// Exceptions from these steps are logged and not rethrown, so the object can end up only
        /// partly set up.
        /// </summary>
        public BoardInfoModel()
        {
            try
            {
                // Runs first so the table exists even if the BIOS API setup below fails.
                CreateBoardInfoTable();

                myPWRCTRL = new BiosAPI.PWRCTRLServiceGroup();
                myGeneralBiosGroup = new BiosAPI.GeneralBiosGroup();

                // If creating either group throws, this line is skipped and the flag stays false.
                _BiosApiSupported = myPWRCTRL.Supported;

                // A missing image directory throws here. The catch logs it and the name list stays
                // empty, so every board keeps the default image.
                FetchBoardsImagesFromResources();
            }
            catch (Exception ex)
            {
                // TargetSite can be null, hence the null-conditional. The full exception text
                // follows the method name.
                Logger.Log(LogTyp.Error, "Exception in " + ex.TargetSite?.Name + "() " + ex.ToString());
            }

        }

        /// <summary>
        /// Fills the fields in a fixed order: power-controller position and counters, board and
        /// BIOS data, image path, network adapters, then the table copy. When the BIOS API is
        /// unsupported, only the MAC and NIC type fields change.
        /// </summary>
        public void Read()
        {
            if (_BiosApiSupported)
            {
                _PWRCTRLPosition = myPWRCTRL.GetBoardPosition();

                // Counters, limits and identity are read only when the reported position contains
                // "firmware" in any case. Otherwise those fields keep the values from an earlier
                // Read or stay empty.
                if (_PWRCTRLPosition.ToLower().Contains("firmware"))
                {
                    _BootCycles = myPWRCTRL.GetBootCount().ToString();
                    _NoOfTests = myPWRCTRL.GetTestCount().ToString();
                    // Appends a unit suffix, so a value of 1500 becomes the string 1500min.
                    _OperatingTime = myPWRCTRL.GetOperatingTime().ToString() + "min";
                    _ProductionDate = myPWRCTRL.GetProductionDate();
                    // Removes every NUL character, so NUL padding does not end up in the displayed
                    // or stored serial.
                    _Serial = myPWRCTRL.GetSerialNumber().Replace("\0", "");
                    _InputMinVoltage = myPWRCTRL.GetMinVoltage().ToString();
                    _InputMaxVoltage = myPWRCTRL.GetMaxVoltage().ToString();
                    _BoardMinTemperature = myPWRCTRL.GetMinTemperatur().ToString();
                    _BoardMaxTemperature = myPWRCTRL.GetMaxTemperatur().ToString();
                    _TestNumber = myPWRCTRL.GetTestNumber();
                    _PowerControllerID = myPWRCTRL.GetPWRCTRLName();
                    _HardwareRevision = myPWRCTRL.GetBoardHWRevFull();
                }

                BiosAPI.GeneralBiosGroup.Boardinformations bi;
                // One call supplies both the board name used below and the BIOS version.
                bi = myGeneralBiosGroup.GetBoardInformation();
                _BoardType = bi.BoardName;

                // The override runs only for board names containing cx00 or cb00 in any case. It
                // compares against _TestNumber, which is only fresh when the firmware branch above
                // ran. For example, a name containing CB00 with test number 100631 becomes
                // CB0063-1001.
                if (_BoardType.ToLower().Contains("cx00") || _BoardType.ToLower().Contains("cb00"))
                {
                    foreach (var testNumberClientSpecific in TestNumbersClientSpecificBoards)
                    {
                        // String.Compare with ignoreCase true returns 0 for a case-insensitive
                        // match, and break keeps the first matching entry.
                        if (String.Compare(_TestNumber, testNumberClientSpecific.Key, true) == 0)
                        {
                            _BoardType = testNumberClientSpecific.Value;
                            break;
                        }
                    }
                }

                _Bios = bi.Version;
                // The platform name also has NUL characters stripped, as the serial does.
                _Platform = myGeneralBiosGroup.GetMainboardType().Replace("\0", "");

                byte Architecture = myGeneralBiosGroup.GetArchitecture();

                BiosAPI.GeneralBiosGroup.BaDeviceVersion bdv = myGeneralBiosGroup.GetDrvVersion();

                // Architecture 0 labels the driver version 32bit and any other value 64bit. bdv is
                // formatted through its own string conversion.
                if (Architecture == 0)
                {
                    _BiosAPIRevision = String.Format("{0} ({1})", bdv, "32bit");
                }
                else
                {
                    _BiosAPIRevision = String.Format("{0} ({1})", bdv, "64bit");
                }

                BiosAPI.PWRCTRLServiceGroup.BaPwrVersion ver;
                ver = myPWRCTRL.GetFirmwareRevision();
                // Joins revision, version and build with dots, so 1, 4 and 2 give 1.4.2. The same
                // struct variable is then reused for the bootloader.
                _PWRCTRLFirmawareRevision = String.Format("{0}.{1}.{2}", ver.revision.ToString(),
                                                                         ver.version.ToString(),
                                                                         ver.build.ToString());

                ver = myPWRCTRL.GetBootloaderRevision();
                _PWRCTRLBootloaderRevision = String.Format("{0}.{1}.{2}", ver.revision.ToString(),
                                                                          ver.version.ToString(),
                                                                          ver.build.ToString());
                // Must run after the board type override, so the image is looked up under the
                // client-specific name when one applied.
                SetBoardImagePath();
            }

            //fetch mac-address from pc
            macAddressList = GetMac();
            // GetMac always returns exactly four entries, so indexes 0 to 3 are in range even when
            // fewer adapters exist.
            _NIC1Mac = macAddressList[0].Key;
            _NIC2Mac = macAddressList[1].Key;
            _NIC3Mac = macAddressList[2].Key;
            _NIC4Mac = macAddressList[3].Key;

            // For an empty slot the description is empty, giving for example NIC#3 followed by a
            // trailing space. Type strings live only in properties, while the table stores just
            // the MAC addresses.
            _NIC1Type = String.Format("{0} {1}", "NIC#1", macAddressList[0].Value);
            _NIC2Type = String.Format("{0} {1}", "NIC#2", macAddressList[1].Value);
            _NIC3Type = String.Format("{0} {1}", "NIC#3", macAddressList[2].Value);
            _NIC4Type = String.Format("{0} {1}", "NIC#4", macAddressList[3].Value);

            // Runs last so row 0 reflects every field set above, including values left unchanged
            // from earlier reads.
            UpdateTable();
        }

        /// <summary>
        /// Compares case-insensitively against the board type plus .jpg, so board type CB0063-1001
        /// matches cb0063-1001.JPG. Only the .jpg extension is tried, and the first match wins.
        /// With no match, _BoardImage is not reset, so it keeps the default or a match from an
        /// earlier Read.
        /// </summary>
        private void SetBoardImagePath()
        {
            foreach (var imageFileName in boardsImageFileNames)
            {
                if (imageFileName.ToLower().Equals(_BoardType.ToLower() + ".jpg"))
                {
                    // The prefix is joined by plain concatenation, so any directory separator has
                    // to be part of that value.
                    _BoardImage = GlobalVars.BoardImagesResourcesFullPath + imageFileName;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes into row 0, which CreateBoardInfoTable always adds. Nr is never written, so it
        /// stays null in that single row.
        /// </summary>
        private void UpdateTable()
        {
            // Values come through the public properties, which return the backing fields, so each
            // column receives the string last set by Read.
            _DtBoardInfo.Rows[0][Column.PowerControllerID] = PowerControllerID;
            _DtBoardInfo.Rows[0][Column.BootCycles] = BootCycles;
            _DtBoardInfo.Rows[0][Column.NoOfTests] = NoOfTests;
            _DtBoardInfo.Rows[0][Column.OperatingTime] = OperatingTime;
            _DtBoardInfo.Rows[0][Column.ProductionDate] = ProductionDate;
            _DtBoardInfo.Rows[0][Column.Serial] = Serial;
            _DtBoardInfo.Rows[0][Column.TestNumber] = TestNumber;
            _DtBoardInfo.Rows[0][Column.Bios] = Bios;
            _DtBoardInfo.Rows[0][Column.HardwareRevision] = HardwareRevision;
            _DtBoardInfo.Rows[0][Column.BoardType] = BoardType;
            _DtBoardInfo.Rows[0][Column.Platform] = Platform;
            _DtBoardInfo.Rows[0][Column.InputMinVoltage] = InputMinVoltage;
            _DtBoardInfo.Rows[0][Column.InputMaxVoltage] = InputMaxVoltage;
            _DtBoardInfo.Rows[0][Column.BoardMinTemperature] = BoardMinTemperature;
            _DtBoardInfo.Rows[0][Column.BoardMaxTemperature] = BoardMaxTemperature;
            _DtBoardInfo.Rows[0][Column.BiosAPIRevision] = BiosAPIRevision;
            _DtBoardInfo.Rows[0][Column.PWRCTRLBootloaderRevision] = PWRCTRLBootloaderRevision;
            _DtBoardInfo.Rows[0][Column.PWRCTRLFirmawareRevision] = PWRCTRLFirmawareRevision;
            _DtBoardInfo.Rows[0][Column.PWRCTRLPosition] = PWRCTRLPosition;
            _DtBoardInfo.Rows[0][Column.NIC1] = NIC1Mac;
            _DtBoardInfo.Rows[0][Column.NIC2] = NIC2Mac;
            _DtBoardInfo.Rows[0][Column.NIC3] = NIC3Mac;
            _DtBoardInfo.Rows[0][Column.NIC4] = NIC4Mac;
        }

        /// <summary>
        /// Adds Nr first and Serial second, then the remaining columns in the order of the Column
        /// constants. This sequence becomes the table's column order, which therefore differs from
        /// the order in which the constants are declared.
        /// </summary>
        private void CreateBoardInfoTable()
        {
            _DtBoardInfo = new DataTable();
            _DtBoardInfo.TableName = GlobalVars.TABLE_NAME.BoardInfo;

            DataColumn dc = new DataColumn();

            // Nr is typed int and set read-only and unique. Every other column is a writable,
            // non-unique string column.
            dc.DataType = typeof(int);
            dc.ColumnName = BoardInfoModel.Column.Nr;
            dc.ReadOnly = true;
            dc.Unique = true;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.Serial;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.PowerControllerID;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.BootCycles;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.NoOfTests;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.OperatingTime;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.ProductionDate;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.TestNumber;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.Bios;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.HardwareRevision;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.BoardType;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.Platform;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.InputMinVoltage;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.InputMaxVoltage;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.BoardMinTemperature;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.BoardMaxTemperature;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.BiosAPIRevision;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.PWRCTRLBootloaderRevision;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.PWRCTRLFirmawareRevision;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.PWRCTRLPosition;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.NIC1;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.NIC2;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.NIC3;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            dc = new DataColumn();
            dc.DataType = typeof(string);
            dc.ColumnName = BoardInfoModel.Column.NIC4;
            dc.ReadOnly = false;
            dc.Unique = false;

            _DtBoardInfo.Columns.Add(dc);

            DataRow workRow;
            // Every string column starts as an empty string, so the row shows blanks before Read.
            // The row is added only after all columns exist, and UpdateTable relies on it being
            // Rows[0].
            workRow = _DtBoardInfo.NewRow();
            workRow[BoardInfoModel.Column.PowerControllerID] = string.Empty;
            workRow[BoardInfoModel.Column.BootCycles] = string.Empty;
            workRow[BoardInfoModel.Column.NoOfTests] = string.Empty;
            workRow[BoardInfoModel.Column.OperatingTime] = string.Empty;
            workRow[BoardInfoModel.Column.ProductionDate] = string.Empty;
            workRow[BoardInfoModel.Column.Serial] = string.Empty;
            workRow[BoardInfoModel.Column.TestNumber] = string.Empty;
            workRow[BoardInfoModel.Column.Bios] = string.Empty;
            workRow[BoardInfoModel.Column.HardwareRevision] = string.Empty;
            workRow[BoardInfoModel.Column.BoardType] = string.Empty;
            workRow[BoardInfoModel.Column.Platform] = string.Empty;
            workRow[BoardInfoModel.Column.InputMinVoltage] = string.Empty;
            workRow[BoardInfoModel.Column.InputMaxVoltage] = string.Empty;
            workRow[BoardInfoModel.Column.BoardMinTemperature] = string.Empty;
            workRow[BoardInfoModel.Column.BoardMaxTemperature] = string.Empty;
            workRow[BoardInfoModel.Column.BiosAPIRevision] = string.Empty;
            workRow[BoardInfoModel.Column.PWRCTRLBootloaderRevision] = string.Empty;
            workRow[BoardInfoModel.Column.PWRCTRLFirmawareRevision] = string.Empty;
            workRow[BoardInfoModel.Column.PWRCTRLPosition] = string.Empty;
            workRow[BoardInfoModel.Column.NIC1] = string.Empty;
            workRow[BoardInfoModel.Column.NIC2] = string.Empty;
            workRow[BoardInfoModel.Column.NIC3] = string.Empty;
            workRow[BoardInfoModel.Column.NIC4] = string.Empty;

            _DtBoardInfo.Rows.Add(workRow);
        }

        /// <summary>
        /// Directory.GetFiles returns full paths for every file of any extension. Only the file
        /// name part is kept for matching.
        /// </summary>
        private void FetchBoardsImagesFromResources()
        {
            boardsImageFileNames = new List<string>();
            string[] imageFiles;
            imageFiles = Directory.GetFiles(GlobalVars.BoardImagesResourcesPath);
            if (imageFiles != null)
            {
                foreach (var file in imageFiles)
                {
                    string fileName = Path.GetFileName(file);
                    boardsImageFileNames.Add(fileName);
                }
            }
        }

        /// <summary>
        /// Keeps adapters whose description contains intel or ethernet in any case. It sorts them
        /// by MAC text and places them into four fixed slots of (MAC, description) pairs.
        /// </summary>
        private List<KeyValuePair<string, string>> GetMac()
        {
            // Pre-filled so the result always has four entries and unused slots read as empty
            // strings.
            var MacAdresses = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(string.Empty, string.Empty),
                new KeyValuePair<string, string>(string.Empty, string.Empty),
                new KeyValuePair<string, string>(string.Empty, string.Empty),
                new KeyValuePair<string, string>(string.Empty, string.Empty)
            };

            var NICAdresses = new List<KeyValuePair<string, string>>();
            try
            {
                int i = 0;

                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // An adapter whose description contains both words is still added only once.
                    if (networkInterface.Description.ToLower().Contains("intel") || networkInterface.Description.ToLower().Contains("ethernet"))
                    {
                        // PhysicalAddress.ToString gives the address as hex digits without
                        // separators, so sorting by this text orders equal-length addresses by
                        // value.
                        NICAdresses.Add(new KeyValuePair<string, string>(networkInterface.GetPhysicalAddress().ToString(), networkInterface.Description));
                    }
                }

                if (NICAdresses.Count >= 2)
                {
                    // Sorting makes slot assignment independent of the order in which the system
                    // enumerates adapters. For example, 000000000002 and 000000000001 swap, so the
                    // address ending in 01 becomes NIC1.
                    NICAdresses.Sort((x, y) => x.Key.CompareTo(y.Key));
                }

                foreach (var item in NICAdresses)
                {
                    // A fifth matching adapter makes this index assignment throw. The catch below
                    // then returns the list with the first four sorted entries already stored.
                    MacAdresses[i] = item;
                    i++;
                }

                return MacAdresses;
            }
            catch
            {
                // Any failure, including one from adapter enumeration, yields the slots filled so
                // far, with the rest empty.
                return MacAdresses;
            }
        }

        /// <summary>
        /// Nothing in this class sets it, so it stays false unless a derived class uses the
        /// protected setter.
        /// </summary>
        public bool IsCustomBoard { get => _IsCustomBoard; protected set => _IsCustomBoard = value; }
        public bool BiosApiSupported { get => _BiosApiSupported; protected set => _BiosApiSupported = value; }
        public DataTable DtBoardInfo { get => _DtBoardInfo; protected set => _DtBoardInfo = value; }
        public string InputMinVoltage { get => _InputMinVoltage; protected set => _InputMinVoltage = value; }
        public string InputMaxVoltage { get => _InputMaxVoltage; protected set => _InputMaxVoltage = value; }
        public string BoardMinTemperature { get => _BoardMinTemperature; protected set => _BoardMinTemperature = value; }
        public string BoardMaxTemperature { get => _BoardMaxTemperature; protected set => _BoardMaxTemperature = value; }
        public string PowerControllerID { get => _PowerControllerID; protected set => _PowerControllerID = value; }
        public string BootCycles { get => _BootCycles; protected set => _BootCycles = value; }
        public string NoOfTests { get => _NoOfTests; protected set => _NoOfTests = value; }
        public string OperatingTime { get => _OperatingTime; protected set => _OperatingTime = value; }
        public string ProductionDate { get => _ProductionDate; protected set => _ProductionDate = value; }
        public string Serial { get => _Serial; protected set => _Serial = value; }
        public string TestNumber { get => _TestNumber; protected set => _TestNumber = value; }
        public string Bios { get => _Bios; protected set => _Bios = value; }
        public string HardwareRevision { get => _HardwareRevision; protected set => _HardwareRevision = value; }
        public string BoardType { get => _BoardType; protected set => _BoardType = value; }
        public string Platform { get => _Platform; protected set => _Platform = value; }
        public string BiosAPIRevision { get => _BiosAPIRevision; protected set => _BiosAPIRevision = value; }
        public string PWRCTRLBootloaderRevision { get => _PWRCTRLBootloaderRevision; protected set => _PWRCTRLBootloaderRevision = value; }
        public string PWRCTRLFirmawareRevision { get => _PWRCTRLFirmawareRevision; protected set => _PWRCTRLFirmawareRevision = value; }
        public string PWRCTRLPosition { get => _PWRCTRLPosition; protected set => _PWRCTRLPosition = value; }
        /// <summary>
        /// Holds either the default image or a path built by SetBoardImagePath.
        /// </summary>
        public string BoardImage { get => _BoardImage; protected set => _BoardImage = value; }
        public string NIC1Mac { get => _NIC1Mac; protected set => _NIC1Mac = value; }
        public string NIC2Mac { get => _NIC2Mac; protected set => _NIC2Mac = value; }
        public string NIC3Mac { get => _NIC3Mac; protected set => _NIC3Mac = value; }
        public string NIC4Mac { get => _NIC4Mac; protected set => _NIC4Mac = value; }
        public string NIC1Type { get => _NIC1Type; protected set => _NIC1Type = value; }
        public string NIC2Type { get => _NIC2Type; protected set => _NIC2Type = value; }
        public string NIC3Type { get => _NIC3Type; protected set => _NIC3Type = value; }
        public string NIC4Type { get => _NIC4Type; protected set => _NIC4Type = value; }
    }
}
