/*
 * Exposes a board's firmware and driver services to managed code through two native DLLs. Most
 * requests go through the private BaDeviceIoControl, which takes a shared static lock, waits 5 ms
 * and then passes on an index group, an offset and input and output byte buffers; a result of 0
 * means success. Each nested group class uses one index group, sizes a buffer for the reply,
 * usually throws BiosAPIExeption on a nonzero result, and decodes the bytes into small structs or
 * strings. Several group constructors query the driver once and store the outcome in Supported.
 * The version getters, the mainboard query and CPUInfo's register access call the native functions
 * directly, without the lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Threading;
using System.Reflection;

namespace elvoTor.Models
{
    /// <summary>
    /// Holds the native entry points and the locked request helper. The nested group classes are
    /// created independently and reach the driver only through these shared static members.
    /// </summary>
    internal sealed class BiosAPI
    {
        /// <summary>
        /// Static, so one lock serializes every call made through BaDeviceIoControl, across all
        /// group instances and threads. Direct calls to the public BaDeviceIoControlMutex or the
        /// other externs do not take it.
        /// </summary>
        private static readonly object _locker = new object();
        #region static BiosAPI Wrapper for DLL Functions

        /// <summary>
        /// Writes one model-specific register on the logical processor given by affinity; the bool
        /// reports success. Only CPUInfo uses these register functions, and it calls them outside
        /// _locker.
        /// </summary>
        [DllImport("TcBaDevFun.dll", EntryPoint = "HalOsWriteMsr", CallingConvention = CallingConvention.StdCall)]
        private static extern bool HalOsWriteMsr(short regNo, ulong Value, int affinity);

        /// <summary>
        /// pValue is filled by reference. Callers preset it to 0 and ignore the returned bool, so
        /// they use whatever the variable holds after the call.
        /// </summary>
        [DllImport("TcBaDevFun.dll", EntryPoint = "HalOsReadMsr", CallingConvention = CallingConvention.StdCall)]
        private static extern bool HalOsReadMsr(short regNo, ref ulong pValue, int affinity);

        /// <summary>
        /// Generic request. Group and offset select the service, the input buffer carries
        /// parameters, the output buffer receives up to nOutBufferSize bytes, and the count is
        /// written to pBytesReturned. It returns 0 on success and an error code otherwise. It is
        /// public but unsynchronized; the group classes use the locked wrapper instead.
        /// </summary>
        [DllImport("TcBaDevApi.dll", EntryPoint = "BaDeviceIoControl", CallingConvention = CallingConvention.StdCall)]
        public static extern int BaDeviceIoControlMutex(UInt32 nIndexGroup, UInt32 nIndexOffset, [MarshalAs(UnmanagedType.LPArray)] byte[] pInBuffer, UInt32 nInBufferSize, [MarshalAs(UnmanagedType.LPArray)] byte[] pOutBuffer, UInt32 nOutBufferSize, ref UInt32 pBytesReturned, UInt32 nModifier);

        /// <summary>
        /// Each version function returns a packed int that BaDeviceVersion unpacks.
        /// </summary>
        [DllImport("TcBaDevApi.dll", EntryPoint = "BaGetDllVersion", CallingConvention = CallingConvention.StdCall)]
        private static extern int BaGetDllVersion();

        [DllImport("TcBaDevFun.dll", EntryPoint = "BaGetFunDllVersion", CallingConvention = CallingConvention.StdCall)]
        private static extern int BaGetFunDllVersion();

        [DllImport("TcBaDevApi.dll", EntryPoint = "BaGetDrvVersion", CallingConvention = CallingConvention.StdCall)]
        private static extern int BaGetDrvVersion();

        [DllImport("TcBaDevApi.dll", EntryPoint = "BaGetApiVersion", CallingConvention = CallingConvention.StdCall)]
        private static extern int BaGetApiVersion();

        /// <summary>
        /// Fills pType with ASCII text. GetMainboardType passes a 24-byte buffer and ignores the
        /// return value.
        /// </summary>
        [DllImport("TcBaDevFun.dll", EntryPoint = "BaGenGetMainboardType", CallingConvention = CallingConvention.StdCall)]
        private static extern int BaGenGetMainboardType([MarshalAs(UnmanagedType.LPArray)] byte[] pType);

        #endregion // static BiosAPI Wrapper for DLL Functions


        #region BiosAPI Service Groups



        // Basic System Group contains a serie of general API functions not assigned to one of the feature specific groups:


        private static int BaDeviceIoControl(UInt32 nIndexGroup, UInt32 nIndexOffset, byte[] pInBuffer, UInt32 nInBufferSize, byte[] pOutBuffer, UInt32 nOutBufferSize, ref UInt32 pBytesReturned, UInt32 nModifier)
        {
            // The result is returned only when the native call finishes. Every exception path
            // rethrows, so callers never receive this default 0 after a failure.
            int iReturn = 0;
            // Monitor.Enter is outside the try, so a failure there leaves nothing to release. Once
            // the try is entered, finally releases the lock on every path, exceptions included.
            Monitor.Enter(_locker);
            try
            {
                // Sleeps 5 ms while holding the lock before each request, so calls from any thread
                // are spaced at least 5 ms apart. Changing this changes request timing for every
                // group.
                Thread.Sleep(5);

                iReturn = BaDeviceIoControlMutex(nIndexGroup, nIndexOffset, pInBuffer,
                    nInBufferSize, pOutBuffer, nOutBufferSize, ref pBytesReturned, nModifier);
            }
            catch (DllNotFoundException)
            {
                // Logs a missing DLL, then rethrows with plain throw, so callers such as
                // CheckApiSupport and FindSUSVAddr can still catch DllNotFoundException by type.
                Logger.Log(LogTyp.Error, "TcBaDevApi.dll not found");

                throw;
            }
            catch (Exception ex)
            {
                // TargetSite can be null, hence the guard. In that case the log line reads
                // "Exception in () ...".
                System.Reflection.MethodBase mb = ex.TargetSite;
                string mbName = (mb == null ? null : mb.Name);

                Logger.Log(LogTyp.Error, "Exception in " + mbName + "() " + ex.ToString());
                // Rethrows the same exception object, so callers still see its original type.
                throw ex;
            }
            finally
            {
                Monitor.Exit(_locker);
            }
            return iReturn;
        }

        /// <summary>
        /// Copied from GeneralBiosGroup.Supported in the constructor and never refreshed
        /// afterwards.
        /// </summary>
        public bool Supported { get; private set; }


        /// <summary>
        /// Constructing BiosAPI sends one version request through GeneralBiosGroup. A failure,
        /// including a missing DLL, gives Supported false instead of an exception.
        /// </summary>
        public BiosAPI()
        {
            GeneralBiosGroup bG = new GeneralBiosGroup();
            Supported = bG.Supported;
        }


        /// <summary>
        /// Services of index group 0: the version check, board information, BIOS name, architecture
        /// and CMOS dump. It also holds the native version and mainboard queries, which bypass the
        /// lock.
        /// </summary>
        public class GeneralBiosGroup
        {
            #region CONSTANTS BasicGeneralBiosServiceGroup

            /// <summary>
            /// INDEX_GROUP selects the service family. Each OFFSET constant below is sent as
            /// nIndexOffset within that family.
            /// </summary>
            private const UInt32 INDEX_GROUP = 0x000000;

            public bool Supported { get; private set; }

            private const UInt32 OFFSET_VERSION = 0x000;
            private const UInt32 OFFSET_GETBOARDNAME = 0x001;
            private const UInt32 OFFSET_BOARD_INFORMATION = 0x002;
            private const UInt32 OFFSET_API_32_64_SUPPORT = 0x003;
            /// <summary>
            /// The CMOS and BIOS-name offsets are 0xA1 and 0xA2, apart from the consecutive block
            /// 0x000 to 0x003.
            /// </summary>
            private const UInt32 OFFSET_GET_CMOS = 0xA1;
            private const UInt32 OFFSET_GET_BIOS_NAME = 0xA2;

            #endregion //CONSTANTS BasicGeneralBiosServiceGroup

            //Struct for info of DLL file version
            public struct BaDeviceVersion
            {
                /// <summary>
                /// The field order differs from the decode order: the constructor takes version
                /// from the lowest byte and revision from the byte above it.
                /// </summary>
                public byte revision;
                public byte version;
                public UInt16 build;

                /// <summary>
                /// Unpacks the int from the low byte up: bits 0-7 are version, bits 8-15 revision
                /// and bits 16-31 build. For v = 0x00030102 this gives version 2, revision 1 and
                /// build 3, printed as "2.1.3". Each value is masked before conversion, so a
                /// negative packed int stays in range and does not throw.
                /// </summary>
                public BaDeviceVersion(int v)
                {
                    version = Convert.ToByte(v & 0xFF);
                    v >>= 8;
                    revision = Convert.ToByte(v & 0xFF);
                    v >>= 8;
                    build = Convert.ToUInt16(v & 0xffff);

                }

                public override string ToString()
                {
                    // Prints version.revision.build, the order in which the fields were unpacked.
                    return string.Format("" + version + "." + revision + "." + build);
                }
            }

            //Struct for info of the bios name
            public struct BiosInfo
            {
                /// <summary>
                /// The four raw bytes of the BIOS-name reply. They are private and exposed only
                /// through ToString and Type.
                /// </summary>
                private byte b0;
                private byte b1;
                private byte b2;
                private byte b3;

                /// <summary>
                /// bIn must hold at least 4 bytes; only the first four are read.
                /// </summary>
                public BiosInfo(byte[] bIn)
                {
                    b0 = bIn[0];
                    b1 = bIn[1];
                    b2 = bIn[2];
                    b3 = bIn[3];
                }

                public override string ToString()
                {
                    return string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", b0, b1, b2, b3);
                }

                public string Type
                {
                    get
                    {
                        // Classifies by the first byte, and by the second only when the first is
                        // 0x41. Any combination not matched below, including 0x41 followed by a
                        // byte other than 0x42 or 0x20, gives the empty string.
                        string value = "";
                        if (b0 == 0x41)
                        {
                            if (b1 == 0x42) { value = "AB"; }
                            else if (b1 == 0x20) { value = "A"; }
                        }
                        else if (b0 == 0x42)
                        {
                            value = "B";

                        }
                        else if (b0 == 0x43)
                        {
                            value = "CX";
                        }
                        return value;
                    }
                }

                /// <summary>
                /// Static byte count used to size the GetBiosName buffer. It equals the four bytes
                /// the constructor reads.
                /// </summary>
                public static int Length
                {
                    get { return 4; }
                }
            }


            //Struct Boardinformatons info for Boardtype, Boardrev and Biosversion
            public struct Boardinformations
            {
                /// <summary>
                /// Decoded from the 12-byte board-information reply: the name is bytes 0-7, the
                /// board revision byte 8, and the BIOS major and minor versions bytes 9 and 10.
                /// Byte 11 is not read.
                /// </summary>
                public string BoardName;
                public byte BoardRev;
                public byte BiosMajorVersion;
                public byte BiosMinorVersion;

                public Boardinformations(byte[] bIn)
                {

                    // TrimEnd with a NUL array removes only trailing zero padding. A NUL inside
                    // the name stays in the string.
                    char[] split = { (char)0x00 };

                    // bIn needs at least 11 bytes, or the indexing below throws. The name always
                    // takes exactly 8 bytes before trimming.
                    BoardName = Encoding.ASCII.GetString(bIn, 0, 8);
                    try
                    {
                        BoardName = BoardName.TrimEnd(split);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogTyp.Error, "BiosAPI.cs Boardinformations TrimEnd string Empty or Null " + ex.ToString());
                    }
                    BoardRev = bIn[8];
                    BiosMajorVersion = bIn[9];
                    BiosMinorVersion = bIn[10];
                }


                public override string ToString()
                {
                    return BoardName + " Rev:" + BoardRev + " - BiosVersion: " + Version;
                }

                public string Version
                {
                    // Major is printed in hex without padding and minor as two hex digits. Major
                    // 0x1 and minor 0x5 give "1.05"; 0x12 and 0xA give "12.0A".
                    get { return BiosMajorVersion.ToString("X") + "." + BiosMinorVersion.ToString("X2"); }

                }

                /// <summary>
                /// Sizes the GetBoardInformation buffer; the constructor reads only the first 11 of
                /// these 12 bytes.
                /// </summary>
                public static int Length
                {
                    get { return 12; }
                }
            };


            /// <summary>
            /// Checks support once. Any exception, including a missing DLL, sets Supported to false
            /// instead of leaving the constructor.
            /// </summary>
            public GeneralBiosGroup()
            {
                try
                {
                    Supported = CheckApiSupport();

                }
                catch (Exception)
                {
                    Supported = false;
                }
            }

            private bool CheckApiSupport()
            {
                // The version reply lands in a 4-byte buffer and is discarded; only the driver
                // result decides support.
                byte[] sRdBuf = new byte[4];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                try
                {

                    int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_VERSION,
                        sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                    // A nonzero driver result means index group 0 is not available.
                    if (iRetVal != 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (DllNotFoundException)
                {
                    // A missing DLL counts as plainly unsupported and is not logged again here,
                    // since BaDeviceIoControl has already logged it.
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Log(LogTyp.Error, "Exception in Method CheckApiSupport() \n " + ex.ToString());
                    return false;
                }
            }

            /// <summary>
            /// The four version getters call the native DLLs directly. They bypass _locker and the
            /// 5 ms pause, and they let DllNotFoundException propagate.
            /// </summary>
            public BaDeviceVersion GetDLLVersion()
            {
                return new BaDeviceVersion(BaGetDllVersion());
            }

            public BaDeviceVersion GetFunDLLVersion()
            {
                return new BaDeviceVersion(BaGetFunDllVersion());
            }

            public BaDeviceVersion GetDrvVersion()
            {
                return new BaDeviceVersion(BaGetDrvVersion());
            }

            public BaDeviceVersion GetApiVersion()
            {
                return new BaDeviceVersion(BaGetApiVersion());
            }

            /// <summary>
            /// Decodes all 24 bytes, so any trailing NULs stay in the returned string. The native
            /// return value is ignored.
            /// </summary>
            public string GetMainboardType()
            {
                byte[] sRdBuf = new byte[24];

                BaGenGetMainboardType(sRdBuf);
                return Encoding.ASCII.GetString(sRdBuf);
            }

            /// <summary>
            /// Returns the whole 0x104-byte buffer, whatever count the driver reports. On failure
            /// it throws BiosAPIExeption carrying the driver's own code.
            /// </summary>
            private byte[] GetCmos()
            {
                byte[] sRdBuf = new byte[0x104];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_GET_CMOS,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return sRdBuf;
            }


            /// <summary>
            /// Unlike GetCmos, this method replaces any failure code with TCBADEV_ERROR_SRVNOTSUPP,
            /// so callers cannot see the original error. GetBiosName and GetArchitecture do the
            /// same.
            /// </summary>
            public Boardinformations GetBoardInformation()
            {
                byte[] sRdBuf = new byte[Boardinformations.Length];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, GeneralBiosGroup.OFFSET_BOARD_INFORMATION,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption((int)TCBADEV_Error.TCBADEV_ERROR_SRVNOTSUPP);
                }

                return new Boardinformations(sRdBuf);
            }

            public BiosInfo GetBiosName()
            {
                // The buffer size comes from BiosInfo.Length, so the request always asks for
                // exactly the bytes that BiosInfo decodes.
                byte[] sRdBuf = new byte[BiosInfo.Length];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, GeneralBiosGroup.OFFSET_GET_BIOS_NAME,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption((int)TCBADEV_Error.TCBADEV_ERROR_SRVNOTSUPP);
                }
                return new BiosInfo(sRdBuf);
            }

            /// <summary>
            /// Returns the single reply byte as is; interpreting it is left to the caller.
            /// </summary>
            public byte GetArchitecture()
            {
                byte[] sRdBuf = new byte[1];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, GeneralBiosGroup.OFFSET_API_32_64_SUPPORT,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption((int)TCBADEV_Error.TCBADEV_ERROR_SRVNOTSUPP);
                }
                return sRdBuf[0];
            }
        }

        // Sensor Data Group contains a serie of API functions that handle access to system sensor values: 
        public class HardwareSensors
        {
            #region CONSTANTS HardwareSensorsServiceGroup


            /// <summary>
            /// Index group 0x2000. Offset 0 returns the sensor count, and offsets 1 to Count each
            /// return one 56-byte sensor record, so a sensor's number is also its request offset.
            /// </summary>
            private const UInt32 INDEX_GROUP = 0x002000;

            public bool Supported { get; private set; }

            private const UInt32 OFFSET_COUNT_SENSORS = 0x000;
            private const UInt32 OFFSET_FIRST_SENSOR = 0x001;

            /// <summary>
            /// The members are numbered by their order, so inserting one shifts every later value.
            /// SensorInfo casts raw uints into this enum and the next, so a number with no member
            /// becomes an unnamed enum value rather than an error.
            /// </summary>
            public enum ProbeType
            {
                PROBE_UNKNOWN = 0,
                PROBE_TEMPERATURE,
                PROBE_VOLTAGE,
                PROBE_FAN,
                PROBE_CASE_INTRUSION,
                PROBE_CURRENT,
                PROBE_COUNTER,
                PROBE_MAX

            }
            public enum LocationType
            {

                UNKNOWN = 0, OTHER, PROCESSOR, LDISK, SYSTEM_MANAGEMENT_MODULE, MOTHERBOARD, MEMORY_MODULE, POWER_SUPPLY, ADDIN_CARD, FRONT_PANEL_BOARD,
                BACK_PANEL_BOARD, PERIPHERIE, CHASSIS, BATTERY, UPS, GRAFFIC_BOARD, SUPERIO, CHIPSET, PWRCTRL, VCC_MAX
            }

            #endregion  // CONSTANTS HardwareSensorsServiceGroup

            public struct InfoValue
            {
                /// <summary>
                /// BitConverter follows the host byte order, so these two signed words are read
                /// little-endian on little-endian machines.
                /// </summary>
                public Int16 value;
                public Int16 status;


                /// <summary>
                /// value is the 16-bit word at nPos and status the word after it. Each InfoValue slot
                /// in the sensor record is 8 bytes apart.
                /// </summary>
                public InfoValue(byte[] bIn, int nPos)
                {
                    value = BitConverter.ToInt16(bIn, nPos);
                    status = BitConverter.ToInt16(bIn, (nPos + 2));
                }
            }

            /// <summary>
            /// A class, unlike InfoValue, so enumSensor hands the caller a new object through its
            /// ref parameter instead of filling an existing one.
            /// </summary>
            public class SensorInfo
            {

                public ProbeType eType;
                public LocationType eLocation;

                public InfoValue readVal = new InfoValue();
                public InfoValue nomVal = new InfoValue();
                public InfoValue minVal = new InfoValue();
                public InfoValue maxVal = new InfoValue();

                public String desc;



                /// <summary>
                /// Record layout: a uint probe type at byte 0 and a uint location at byte 4. Then
                /// come four 8-byte InfoValue slots at bytes 8, 16, 24 and 32 for the reading,
                /// nominal, minimum and maximum values. A 12-byte ASCII description starts at byte
                /// 44; bytes 40-43 are skipped.
                /// </summary>
                public SensorInfo(byte[] bIn)
                {
                    eType = (ProbeType)Enum.ToObject(typeof(ProbeType), BitConverter.ToUInt32(bIn, 0));
                    eLocation = (LocationType)Enum.ToObject(typeof(LocationType), BitConverter.ToUInt32(bIn, 4));
                    readVal = new InfoValue(bIn, 8);
                    nomVal = new InfoValue(bIn, 16);
                    minVal = new InfoValue(bIn, 24);
                    maxVal = new InfoValue(bIn, 32);
                    desc = Encoding.ASCII.GetString(bIn, 44, 12);
                    // Cuts the description at its first NUL, dropping any text and padding after
                    // it.
                    desc = desc.Substring(0, desc.IndexOf("\0"));

                }

                /// <summary>
                /// Sets both the buffer size and the byte count the driver may write. The layout
                /// above ends exactly at byte 56.
                /// </summary>
                public static int Length
                {
                    get { return 56; }
                }
            }


            /// <summary>
            /// Set by the constructor from the driver's count. Its public setter lets callers
            /// change the limit that enumSensor checks.
            /// </summary>
            private UInt32 _count;

            public UInt32 Count
            {
                get { return _count; }
                set { _count = value; }
            }

            /// <summary>
            /// The enumeration cursor: the next sensor offset enumSensor will request. It holds 1
            /// after construction and 2 after getFirstSensor.
            /// </summary>
            private UInt32 _sensortoread;

            public UInt32 SensorToRead
            {
                get { return _sensortoread; }
                private set { _sensortoread = value; }
            }



            /// <summary>
            /// A count of zero, which is also what a failed count request returns, leaves Supported
            /// false and SensorToRead 0 without throwing. Exceptions such as a missing DLL are
            /// caught and logged the same way.
            /// </summary>
            public HardwareSensors()
            {
                try
                {
                    Count = GetMaxNrOfSensors();
                    if (Count > 0)
                    {
                        SensorToRead = 1;
                        Supported = true;
                        Logger.Log(LogTyp.Info, "Sensors Supportet");
                    }
                }
                catch
                {
                    Supported = false;
                    Logger.Log(LogTyp.Info, "Sensors not supportet");
                }

            }

            private uint GetMaxNrOfSensors()
            {
                // Four zeroed bytes, because BitConverter below reads all four. A failed request
                // returns 0 before they are read.
                byte[] buffer = Enumerable.Repeat((byte)0, 4).ToArray();
                byte[] sWrtBuf = null; //InBuffer
                UInt32 pBytesReturned = 0;


                int iRet = BaDeviceIoControl(INDEX_GROUP, OFFSET_COUNT_SENSORS, sWrtBuf, 0, buffer, (uint)buffer.Length, ref pBytesReturned, 0);

                if (iRet != 0)
                {
                    return 0;
                }

                // Raw uint count in host byte order. A reply of 05 00 00 00 gives 5 sensors,
                // requested as offsets 1 to 5.
                return BitConverter.ToUInt32(buffer, 0);
            }

            /// <summary>
            /// pInfo must hold at least SensorInfo.Length bytes, because that size is what the
            /// driver is told it may fill. The driver result is returned; getFirstSensor and
            /// enumSensor do not check it.
            /// </summary>
            private static int BaSysGetSensorInfo(UInt32 idx, ref byte[] pInfo)
            {
                byte[] sWrtBuf = null; //Inbuffer
                UInt32 pBytesReturned = 0;

                return (BaDeviceIoControl(INDEX_GROUP, idx, sWrtBuf, 0, pInfo, (uint)SensorInfo.Length, ref pBytesReturned, 0));
            }

            /// <summary>
            /// Reads sensor 1 and sets the cursor to 2. The intended order is getFirstSensor first,
            /// then enumSensor until it returns false.
            /// </summary>
            public SensorInfo getFirstSensor()
            {
                byte[] buffer = new byte[SensorInfo.Length];
                BaSysGetSensorInfo(OFFSET_FIRST_SENSOR, ref buffer);
                SensorInfo temp = new SensorInfo(buffer);
                SensorToRead = 2;
                return temp;
            }

            /// <summary>
            /// Returns false once the cursor passes Count; otherwise it reads the sensor at the
            /// cursor and advances it. With Count 3, getFirstSensor reads 1, enumSensor reads 2 and
            /// then 3, and the next call returns false and leaves si unchanged.
            /// </summary>
            public bool enumSensor(ref SensorInfo si)
            {
                if (SensorToRead > Count)
                { return false; }
                byte[] buffer = new byte[SensorInfo.Length];
                BaSysGetSensorInfo(SensorToRead++, ref buffer);
                si = new SensorInfo(buffer);
                return true;
            }

            /// <summary>
            /// Reads by offset without touching the cursor. Unlike the enumeration methods, it
            /// throws BiosAPIExeption when the driver reports an error. idx 0 requests the count
            /// offset, not a sensor.
            /// </summary>
            public SensorInfo getSensor(uint idx)
            {
                byte[] buffer = new byte[SensorInfo.Length];
                int iRetVal = BaSysGetSensorInfo(idx, ref buffer);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
                return new SensorInfo(buffer);
            }
        }

        // Device Service Group contains GPIO functions: 

        public class DeviceServiceGroup
        {
            /// <summary>
            /// Index group 0x3000: two 8-bit GPIO ports, 0 and 1, each with input, output and mask
            /// requests. Every method moves exactly one byte and throws BiosAPIExeption with the
            /// driver code on failure.
            /// </summary>
            private const UInt32 INDEX_GROUP = 0x003000;

            private const UInt32 OFFSET_READ_GPIO_0_INPUT = 0x000;
            private const UInt32 OFFSET_READ_GPIO_1_INPUT = 0x001;
            private const UInt32 OFFSET_READ_GPIO_0_OUTPUT = 0x002;
            private const UInt32 OFFSET_READ_GPIO_1_OUTPUT = 0x003;
            private const UInt32 OFFSET_READ_GPIO_0_MASK = 0x004;
            private const UInt32 OFFSET_READ_GPIO_1_MASK = 0x005;
            private const UInt32 OFFSET_WRITE_GPIO_0_OUTPUT = 0x006;
            private const UInt32 OFFSET_WRITE_GPIO_1_OUTPUT = 0x007;
            private const UInt32 OFFSET_WRITE_GPIO_0_MASK = 0x008;
            private const UInt32 OFFSET_WRITE_GPIO_1_MASK = 0x009;

            public bool Supported { get; private set; }

            public DeviceServiceGroup()
            {

            }

            /// <summary>
            /// The read methods send no input and request a 1-byte output buffer, returning that
            /// byte as delivered.
            /// </summary>
            public byte ReadGPIO0Input()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_GPIO_0_INPUT, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }
            public byte ReadGPIO1Input()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_GPIO_1_INPUT, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }

            public byte ReadGPIO0Output()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_GPIO_0_OUTPUT, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }
            public byte ReadGPIO1Output()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_GPIO_1_OUTPUT, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }

            public byte ReadGPIO0Mask()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_GPIO_0_MASK, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }

            public byte ReadGPIO1Mask()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_GPIO_1_MASK, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }

            /// <summary>
            /// The write methods swap the buffer roles: the value goes in a 1-byte input buffer and
            /// no output is requested. The whole byte is written, so changing a single bit means
            /// reading the current value first and combining the bits.
            /// </summary>
            public void WriteGPIO0Output(byte v)
            {
                byte[] pOutBuffer = null;
                byte[] pInBuffer = new byte[1];
                UInt32 pBytesReturned = 0;

                pInBuffer[0] = v;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_WRITE_GPIO_0_OUTPUT, pInBuffer, (uint)pInBuffer.Length, pOutBuffer, 0, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
            }
            public void WriteGPIO1Output(byte v)
            {
                byte[] pOutBuffer = null;
                byte[] pInBuffer = new byte[1];
                UInt32 pBytesReturned = 0;

                pInBuffer[0] = v;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_WRITE_GPIO_1_OUTPUT, pInBuffer, (uint)pInBuffer.Length, pOutBuffer, 0, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
            }
            public void WriteGPIO0Mask(byte v)
            {
                byte[] pOutBuffer = null;
                byte[] pInBuffer = new byte[1];
                UInt32 pBytesReturned = 0;

                pInBuffer[0] = v;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_WRITE_GPIO_0_MASK, pInBuffer, (uint)pInBuffer.Length, pOutBuffer, 0, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
            }
            public void WriteGPIO1Mask(byte v)
            {
                byte[] pOutBuffer = null;
                byte[] pInBuffer = new byte[1];
                UInt32 pBytesReturned = 0;

                pInBuffer[0] = v;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_WRITE_GPIO_1_MASK, pInBuffer, (uint)pInBuffer.Length, pOutBuffer, 0, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
            }
        }

        /// <summary>
        /// Index group 0x4000 reads power-controller data: bootloader and firmware revisions,
        /// device ID, operating time, temperature and voltage ranges, counters and the last
        /// shutdown record. Failed reads throw BiosAPIExeption with the driver code.
        /// </summary>
        public class PWRCTRLServiceGroup
        {
            #region CONSTANTS PowerCtrlServiceGroup

            private const UInt32 INDEX_GROUP = 0x004000;

            public bool Supported { get; private set; }

            private const UInt32 OFFSET_BOOTLDR_REV = 0x000;
            private const UInt32 OFFSET_FIRMWARE_REV = 0x001;
            private const UInt32 OFFSET_DEVICE_ID = 0x002;
            private const UInt32 OFFSET_OPERATING_TIME = 0x003;
            private const UInt32 OFFSET_BOARD_TEMP = 0x004;
            private const UInt32 OFFSET_INPUT_VOLTAGE = 0x005;
            private const UInt32 OFFSET_SERIAL_NUMBER = 0x006;
            private const UInt32 OFFSET_BOOT_COUNTER = 0x007;
            private const UInt32 OFFSET_PRODUCTION_DATE = 0x008;
            private const UInt32 OFFSET_BOARD_POSITION = 0x009;
            private const UInt32 OFFSET_SHUTDOWN_REASON = 0x00A;
            private const UInt32 OFFSET_TEST_COUNTER = 0x00B;
            private const UInt32 OFFSET_TEST_NUMBER = 0x00C;
            private const UInt32 OFFSET_HARDWARE_REVISION = 0x00D;

            /// <summary>
            /// Values 0x01 to 0x10 are single bits, while the state-transition values are multiples
            /// of 0x0A. The two sets overlap numerically: 0x0A equals dumpRESETBTN | dumpSPWRGOOD,
            /// and 0x14 equals dumpVRMPWRGOOD | dumpPWRGOOD. A byte must therefore be read in the
            /// context of the field it came from.
            /// </summary>
            public enum ShutdownDumps
            {
                dumpPWRBTN = 0x01,
                dumpRESETBTN = 0x02,
                dumpPWRGOOD = 0x04,
                dumpSPWRGOOD = 0x08,
                dumpVRMPWRGOOD = 0x10,
                RST = 0x00,
                RST_S0 = 0x0A,		// Power-on
                S0_S3 = 0x14,		// Sleep
                S0_S4 = 0x1E,		// Hibernate
                S0_S5 = 0x28,		// Soft Off
                S3_S4 = 0x32,		// Hibernate from Sleep
                S3_S5 = 0x3C,		// Soft Off from Sleep
                S4_S0 = 0x46,		// Soft On (WakeUp from Hibernation)
                S5_S0 = 0x50,		// Soft On (Power-on from Soft Off)
                Sx_RST = 0x5A,		// Hard Reset
            }

            #endregion //CONSTANTS PowerCtrlServiceGroup


            /// <summary>
            /// Takes the three reply bytes as revision, version and build, and prints revision
            /// first. The bytes 02 05 07 give "2.5-07".
            /// </summary>
            public struct BaPwrVersion
            {
                public byte version;
                public byte revision;
                public byte build;

                public BaPwrVersion(byte[] v)
                {
                    revision = v[0];
                    version = v[1];
                    build = v[2];


                }
                public override string ToString()
                {
                    return revision + "." + version + "-" + build.ToString("D2");
                }
            }

            public struct ShutdownDump
            {
                public byte Dump;
                public byte LastState;
                public byte CurrentState;

                /// <summary>
                /// Keeps the three reply bytes raw as dump, last state and current state. ToString
                /// prints them as two-digit hex, for example "01.0A.28".
                /// </summary>
                public ShutdownDump(byte[] array)
                {
                    Dump = array[0];
                    LastState = array[1];
                    CurrentState = array[2];
                }

                public override string ToString()
                {
                    return Dump.ToString("X2") + "." + LastState.ToString("X2") + "." + CurrentState.ToString("X2");
                }

                /// <summary>
                /// Sizes the buffer for the shutdown-reason request.
                /// </summary>
                public static int Length
                {
                    get { return 3; }
                }
            }


            /// <summary>
            /// Support means the bootloader-revision read succeeds. Any exception, including a
            /// missing DLL, leaves Supported false.
            /// </summary>
            public PWRCTRLServiceGroup()
            {
                try
                {
                    Supported = CheckPwrctrlSupport();

                }
                catch (Exception)
                {
                    Supported = false;
                }

            }

            /// <summary>
            /// Public, so callers can check again later. Unlike the constructor, it lets exceptions
            /// such as a missing DLL propagate.
            /// </summary>
            public bool CheckPwrctrlSupport()    // Check to see if the bootloader is supported
            {
                byte[] sRdBuf = new byte[3];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_BOOTLDR_REV,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            /// <summary>
            /// Uses the same offset as CheckPwrctrlSupport, but here a failure throws instead of
            /// returning false.
            /// </summary>
            public BaPwrVersion GetBootloaderRevision()
            {
                byte[] sRdBuf = new byte[3];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_BOOTLDR_REV,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
                return new BaPwrVersion(sRdBuf);
            }

            public BaPwrVersion GetFirmwareRevision()
            {
                byte[] sRdBuf = new byte[3];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_FIRMWARE_REV,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return new BaPwrVersion(sRdBuf);
            }

            /// <summary>
            /// Maps the single reply byte: 0x00 gives "Firmware" and 0xFF gives "Bootloader". Any
            /// other byte gives a text with the driver result and the byte in hex; for byte 0x3C
            /// that is "unknown state: r0h, b3Ch", since a nonzero result has already thrown.
            /// </summary>
            public string GetBoardPosition()
            {
                byte[] sRdBuf = new byte[1];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_BOARD_POSITION,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                if (sRdBuf[0] == 0x00)
                {
                    return "Firmware";
                }
                else if (sRdBuf[0] == 0xFF)
                {
                    return "Bootloader";
                }

                return string.Format("unknown state: r{0:X}h, b{1:X}h", iRetVal, sRdBuf[0]);
            }

            /// <summary>
            /// Prints the three bytes as dotted decimal numbers, so 1, 2, 10 gives "1.2.10".
            /// </summary>
            public string GetBoardHWRevFull()
            {
                byte[] sRdBuf = new byte[3];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_HARDWARE_REVISION,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return String.Format("{0}.{1}.{2}", sRdBuf[0], sRdBuf[1], sRdBuf[2]);
            }

            public string GetDeviceID()
            {
                byte[] sRdBuf = new byte[1];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_DEVICE_ID,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                // Bit 7 is tested before the exact values, so any byte of 0x80 or above gives the
                // first name. 0x00 and 0x20 give the other two, and any other value gives an empty
                // string.
                if ((sRdBuf[0] & 0x80) == 0x80)
                {
                    return "PIC18F44K20";

                }
                else if (sRdBuf[0] == 0x00)
                {
                    return "PIC18F46K20";
                }
                else if (sRdBuf[0] == 0x20)
                {
                    return "PIC18F26K20";
                }

                return string.Empty;
            }

            /// <summary>
            /// Chooses by the bootloader's revision byte. 0 defers to GetDeviceID, which makes a
            /// second driver request; 1 and 2 return fixed names; any other value gives an empty
            /// string. A failure in either request propagates as BiosAPIExeption.
            /// </summary>
            public string GetPWRCTRLName()
            {
                byte boot = GetBootloaderRevision().revision;

                if (boot == 0x00)
                {
                    return GetDeviceID();

                }
                else if (boot == 0x01)
                {
                    return "PIC24FJ256GB210";

                }
                else if (boot == 0x02)
                {
                    return "PIC24EP256GP204";
                }

                return string.Empty;
            }

            /// <summary>
            /// A four-byte counter returned as a raw uint in host byte order; no unit conversion is
            /// done here.
            /// </summary>
            public UInt32 GetOperatingTime()
            {
                byte[] sRdBuf = new byte[4];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_OPERATING_TIME,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return BitConverter.ToUInt32(sRdBuf, 0);
            }



            /// <summary>
            /// The board-temperature reply holds two bytes, the minimum at 0 and the maximum at 1.
            /// Each getter makes its own request, so reading both takes two calls. The byte is read
            /// as signed, so 0xF6 becomes -10.
            /// </summary>
            public sbyte GetMinTemperatur()
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_BOARD_TEMP,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
                return (sbyte)sRdBuf[0];
            }
            public sbyte GetMaxTemperatur()
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_BOARD_TEMP,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return (sbyte)sRdBuf[1];
            }

            /// <summary>
            /// The input-voltage bytes are divided by ten: a byte of 240 gives 24.0 and 235 gives
            /// 23.5. Byte 0 is the minimum, byte 1 the maximum, and each getter makes its own
            /// request.
            /// </summary>
            public double GetMinVoltage()
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_INPUT_VOLTAGE,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
                return sRdBuf[0] / 10.0;
            }

            public double GetMaxVoltage()
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_INPUT_VOLTAGE,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return sRdBuf[1] / 10.0;
            }

            /// <summary>
            /// The buffer holds 17 bytes but only the first 16 are decoded, and trailing NULs are
            /// not trimmed.
            /// </summary>
            public string GetSerialNumber()//"Hardware Serial Number",                  OFFSET_SERIAL_NUMBER    1   1   16
            {
                byte[] sRdBuf = new byte[17];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_SERIAL_NUMBER,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
                return Encoding.ASCII.GetString(sRdBuf, 0, 16);
            }

            /// <summary>
            /// Assembles the value little-endian explicitly, regardless of host byte order: the
            /// bytes 0x2C, 0x01 give 300.
            /// </summary>
            public UInt16 GetBootCount()//"Power Up Events", OFFSET_BOOT_COUNTER
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_BOOT_COUNTER,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return (UInt16)((sRdBuf[1] << 8) | sRdBuf[0]);
            }

            /// <summary>
            /// Prints byte 0, a slash, then byte 1, each as a zero-padded decimal: 3 and 21 give
            /// "03/21".
            /// </summary>
            public string GetProductionDate()// "Production Date", OFFSET_PRODUCTION_DATE
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_PRODUCTION_DATE,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return string.Format("{0:D2}/{1:D2}", sRdBuf[0], sRdBuf[1]);
            }

            public ShutdownDump GetLastShutdownDump()// "Last Shutdown Reason"    OFFSET_SHUTDOWN_REASON  1 0 3
            {
                byte[] sRdBuf = new byte[ShutdownDump.Length];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_SHUTDOWN_REASON,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
                return new ShutdownDump(sRdBuf);
            }

            /// <summary>
            /// Returns the single counter byte as is.
            /// </summary>
            public byte GetTestCount()  //"Test Events" OFFSET_TEST_COUNTER     1       1   "1 -255"
            {
                byte[] sRdBuf = new byte[1];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_TEST_COUNTER,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return sRdBuf[0];
            }

            /// <summary>
            /// Requests seven bytes but decodes only the first six as ASCII.
            /// </summary>
            public string GetTestNumber()  // "Test Number", OFFSET_TEST_NUMBER   1 0 7
            {
                byte[] sRdBuf = new byte[7];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_TEST_NUMBER,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return Encoding.ASCII.GetString(sRdBuf, 0, 6);
            }
        }

        /// <summary>
        /// Index group 0x5000 enables the UPS, reads its state, revision, power-fail history and
        /// charge count, runs the capacity test and sets the shutdown type. Most failures throw
        /// BiosAPIExeption, but SetUps, GetState and GetPwrFailStatus throw a plain Exception whose
        /// message is the numeric driver code.
        /// </summary>
        public class UPSServiceGroup
        {
            #region CONSTANTS UpsService
            private const UInt32 INDEX_GROUP = 0x005000;

            public bool Supported { get; private set; }

            private const UInt32 OFFSET_ENABLE = 0x000;
            private const UInt32 OFFSET_STATUS = 0x001;
            private const UInt32 OFFSET_REVISION = 0x002;
            private const UInt32 OFFSET_PWRFAIL_COUNTER = 0x003;
            private const UInt32 OFFSET_PWRFAIL_TIMES = 0x004;
            private const UInt32 OFFSET_SET_SHUTDOWN_TYPE = 0x005;
            private const UInt32 OFFSET_GET_SHUTDOWN_TYPE = 0x006;
            private const UInt32 OFFSET_ACTIVE_COUNT = 0x007;
            private const UInt32 OFFSET_INTERNAL_PWRF_STATUS = 0x008;
            private const UInt32 OFFSET_CAPACITY_TEST = 0x009;
            private const UInt32 OFFSET_TEST_RESULT = 0x00A;
            private const UInt32 OFFSET_GPIO_PIN = 0x0A0;


            /// <summary>
            /// A lookup table between shutdown-type bytes and their labels, searchable by key or by
            /// label.
            /// </summary>
            public class Shutdown
            {
                /// <summary>
                /// The list order defines the positions that GetIndex returns and GetElement
                /// accepts.
                /// </summary>
                public List<KeyValuePair<byte, string>> Items = new List<KeyValuePair<byte, string>>();


                public Shutdown()
                {
                    Items.Add(new KeyValuePair<byte, string>(0xFF, "Shutdown, no reboot"));
                    Items.Add(new KeyValuePair<byte, string>(0x01, "Shutdown, one reboot"));
                    Items.Add(new KeyValuePair<byte, string>(0xA1, "Shutdown, reboot"));
                }

                /// <summary>
                /// A linear search returning the first matching position, or -1. Key 0x01 gives 1;
                /// key 0x02 gives -1.
                /// </summary>
                public int GetIndex(byte key)
                {
                    int ret = -1;

                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].Key == key)
                        {
                            ret = i;
                            break;
                        }

                    }
                    return ret;
                }

                /// <summary>
                /// Matches the label exactly, case-sensitive and ordinal; returns -1 when no label
                /// matches.
                /// </summary>
                public int GetIndex(string value)
                {
                    int ret = -1;
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].Value == value)
                        {
                            ret = i;
                            break;
                        }

                    }
                    return ret;
                }

                /// <summary>
                /// An index past the end returns a default pair (key 0, null label) instead of
                /// throwing. Negative indexes are passed straight to the list.
                /// </summary>
                public KeyValuePair<byte, string> GetElement(int index)
                {
                    if (index > Items.Count - 1)
                    { return new KeyValuePair<byte, string>(); }
                    return Items[index];
                }
            }

            /// <summary>
            /// Mixes decimal and hex literals. GetState returns a plain byte, so callers compare it
            /// with these values by casting.
            /// </summary>
            public enum UpsStates
            {
                UPS_DCIN_OK = 0x00,
                UPS_OFF = 175,
                UPS_DCIN_FAIL = 187,
                UPS_BALANCE_ERROR = 0xEE,
                UPS_UC_POWER_FAIL = 0xFF,
                UPS_CHARGING = 192,
                UPS_DISCHARGING = 208,
                UPS_NOT_SUPPORTED = 240,
                UPS_NO_COMMUNICATION = 241,
                UPS_NACK = 242,
                UPS_CHECKSUM_ERROR = 243,
                UPS_ID_ERROR = 244

            }
            #endregion //CONSTANTS UpsService
            /// <summary>
            /// Takes version from byte 0 and revision from byte 1 and prints the revision
            /// zero-padded: 1 and 5 give "1.05".
            /// </summary>
            public struct BaUpsVersion
            {
                public byte revision;
                public byte version;

                public BaUpsVersion(byte[] v)
                {
                    version = v[0];
                    revision = v[1];
                }

                public override string ToString()
                {
                    return version + "." + string.Format("{0:D2}", revision);
                }
            }

            public struct PwrFails
            {
                /// <summary>
                /// Created only by the constructor. A default PwrFails has a null array, so its
                /// properties throw.
                /// </summary>
                private UInt32[] Times;


                /// <summary>
                /// Reads three uints at bytes 0, 4 and 8 and orders them largest first. The loop
                /// moves the smallest value to index 2, and one more compare orders the first two.
                /// For {1, 2, 3}, the loop gives {2, 3, 1} and the final swap gives {3, 2, 1}.
                /// </summary>
                public PwrFails(byte[] bIn)
                {
                    Times = new UInt32[3];
                    Times[0] = BitConverter.ToUInt32(bIn, 0);
                    Times[1] = BitConverter.ToUInt32(bIn, 4);
                    Times[2] = BitConverter.ToUInt32(bIn, 8);
                    UInt32 h;
                    //Simple Bubble Sort
                    for (int i = 0; i < 2; i++)
                    {
                        if (Times[i] < Times[i + 1])
                        {
                            h = Times[i];
                            Times[i] = Times[i + 1];
                            Times[i + 1] = h;
                        }
                    }
                    if (Times[0] < Times[1])
                    {
                        h = Times[0];
                        Times[0] = Times[1];
                        Times[1] = h;
                    }

                }

                public UInt32 First
                {
                    get { return Times[0]; }
                }

                public UInt32 Second
                {
                    get { return Times[1]; }
                }

                public UInt32 Third
                {
                    get { return Times[2]; }
                }

                public override string ToString()
                {
                    return First.ToString() + "." + Second.ToString() + "." + Third.ToString();
                }
            }

            /// <summary>
            /// Decodes the 8-byte GPIO-pin reply: a ushort I/O address at byte 0, an offset at byte
            /// 2, a parameter at byte 3, and a uint at byte 4 exposed as reserved.
            /// </summary>
            public struct UpsGpioPin
            {
                private UInt16 ioAddress;
                private byte offset;
                private byte param;
                private UInt32 rsv;

                public UpsGpioPin(byte[] bIn)
                {

                    ioAddress = BitConverter.ToUInt16(bIn, 0);
                    offset = bIn[2];
                    param = bIn[3];
                    rsv = BitConverter.ToUInt32(bIn, 4);
                }

                public UInt16 IoAddress
                {
                    get { return this.ioAddress; }
                }

                public Byte Offset
                {
                    get { return this.offset; }
                }

                public Byte Param
                {
                    get { return this.param; }
                }

                public UInt32 reserved
                {
                    get { return rsv; }
                }

                public override string ToString()
                {
                    return IoAddress.ToString() + " : " + Offset.ToString() + " (" + param.ToString() + " : " + reserved.ToString() + ")";
                }

            }

            /// <summary>
            /// Unlike the power-controller group, this support check is not wrapped in a try, so a
            /// missing DLL leaves the constructor as DllNotFoundException.
            /// </summary>
            public UPSServiceGroup()
            {
                Supported = CheckUpsSupport();
            }

            /// <summary>
            /// Sends 1 to enable and 0 to disable, since a new array starts zeroed. It returns the
            /// byte it sent, not a value read from the device.
            /// </summary>
            public byte SetUps(bool v)
            {
                byte[] pOutBuffer = null;
                byte[] pInBuffer = new byte[1];
                UInt32 pBytesReturned = 0;
                if (v)
                {
                    pInBuffer[0] = 0x01;
                }

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_ENABLE, pInBuffer, (uint)pInBuffer.Length, pOutBuffer, 0, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new Exception(iRetVal.ToString());
                }

                return pInBuffer[0];
            }

            public byte GetState()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_STATUS, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new Exception(iRetVal.ToString());
                }

                return pOutBuffer[0];
            }

            /// <summary>
            /// Support means the two-byte revision read succeeds; the revision itself is discarded.
            /// </summary>
            public bool CheckUpsSupport()
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_REVISION,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            public BaUpsVersion GetRevision()
            {
                byte[] sRdBuf = new byte[2];
                byte[] sWrtBuf = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_REVISION,
                    sWrtBuf, 0, sRdBuf, (uint)sRdBuf.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return new BaUpsVersion(sRdBuf);
            }

            /// <summary>
            /// A two-byte count read in host byte order.
            /// </summary>
            public UInt16 GetPowerFailCounter()
            {
                byte[] pOutBuffer = new byte[2];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_PWRFAIL_COUNTER, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return BitConverter.ToUInt16(pOutBuffer, 0);
            }

            /// <summary>
            /// Asks for 13 bytes; PwrFails reads only the first 12, as three uints.
            /// </summary>
            public PwrFails GetPwrFails()
            {
                byte[] pOutBuffer = new byte[13];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_PWRFAIL_TIMES, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return new PwrFails(pOutBuffer);
            }

            /// <summary>
            /// The input size is the literal 1, matching the single value byte. Shutdown lists the
            /// keys that have labels.
            /// </summary>
            public void SetShutdownType(byte v)
            {
                byte[] pOutBuffer = null;
                byte[] pInBuffer = new byte[1];
                UInt32 pBytesReturned = 0;
                pInBuffer[0] = v;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_SET_SHUTDOWN_TYPE, pInBuffer, 0x01, pOutBuffer, 0, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
            }
            public byte GetShutdownType()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_GET_SHUTDOWN_TYPE, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }

            /// <summary>
            /// Returns the raw byte without scaling.
            /// </summary>
            public byte GetActiveCount()// State of charge
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_ACTIVE_COUNT, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }

            public byte GetPwrFailStatus()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_INTERNAL_PWRF_STATUS, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new Exception(iRetVal.ToString());
                }
                return pOutBuffer[0];
            }

            /// <summary>
            /// Sends the capacity-test request with no input or output. Any outcome is read later
            /// through GetTestResult, which uses its own offset.
            /// </summary>
            public void TestUps()
            {
                byte[] pOutBuffer = null;
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_CAPACITY_TEST, pInBuffer, 0, pOutBuffer, 0, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }
            }

            public byte GetTestResult()
            {
                byte[] pOutBuffer = new byte[1];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_TEST_RESULT, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer[0];
            }

            public UpsGpioPin GetGpioPin()
            {
                byte[] pOutBuffer = new byte[8];
                byte[] pInBuffer = null;
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_GPIO_PIN, pInBuffer, 0, pOutBuffer, (uint)pOutBuffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return new UpsGpioPin(pOutBuffer);
            }
        }

        /// <summary>
        /// *-+Deprecated. Only for Compact-Servers
        /// </summary>
        public class SUPSServiceGroup
        {
            #region CONSTANTS UpsService
            /// <summary>
            /// Uses index group 0x5000 and the same offsets as UPSServiceGroup, but makes no
            /// requests. Construction always reports Supported as true.
            /// </summary>
            private const UInt32 INDEX_GROUP = 0x005000;

            public bool Supported { get; private set; }

            private const UInt32 OFFSET_ENABLE = 0x000;
            private const UInt32 OFFSET_STATUS = 0x001;
            private const UInt32 OFFSET_REVISION = 0x002;
            private const UInt32 OFFSET_PWRFAIL_COUNTER = 0x003;
            private const UInt32 OFFSET_PWRFAIL_TIMES = 0x004;
            private const UInt32 OFFSET_SET_SHUTDOWN_TYPE = 0x005;
            private const UInt32 OFFSET_GET_SHUTDOWN_TYPE = 0x006;
            private const UInt32 OFFSET_ACTIVE_COUNT = 0x007;
            private const UInt32 OFFSET_INTERNAL_PWRF_STATUS = 0x008;
            private const UInt32 OFFSET_CAPACITY_TEST = 0x009;
            private const UInt32 OFFSET_TEST_RESULT = 0x00A;
            private const UInt32 OFFSET_GPIO_PIN = 0x0A0;
            #endregion //CONSTANTS UpsService

            /// <summary>
            /// Set to 0xBA here and set to the same value again by CheckSupsSupport.
            /// </summary>
            private byte _supsAddress = 0xba;

            public SUPSServiceGroup()
            {
                Supported = CheckSupsSupport();
            }

            private bool CheckSupsSupport()
            {
                _supsAddress = 0xba;

                return true;
            }
        }

        // Watchdog Service Group contains functions for routine Watchdog and ICH functionality access: 

        public class WatchDogGroup
        {
            private const UInt32 INDEX_GROUP = 0x006000;
            public bool Supported { get; private set; }

            public WatchDogGroup()
            {

            }
        }

        // UserDataArea Service Group contains functions to access a small block of EEPROM for customer settings data:

        public class UserDataAreaGroup
        {
            #region CONSTANTS USER DATA AREA GROUP

            /// <summary>
            /// Index group 0x7000 moves a 256-byte user data block, either whole or one byte at a
            /// time by offset.
            /// </summary>
            private const UInt32 INDEX_GROUP = 0x007000;


            public bool Supported { get; private set; }

            private const UInt32 OFFSET_READ_USER_DATA_BLOCK = 0x000;
            private const UInt32 OFFSET_WRITE_USER_DATA_BLOCK = 0x001;
            private const UInt32 OFFSET_READ_USER_DATA_BYTE = 0x002;
            private const UInt32 OFFSET_WRITE_USER_DATA_BYTE = 0x003;
            #endregion //CONSTANTS USER DATA AREA GROUP

            public UserDataAreaGroup()
            {
                // Support is assumed without asking the driver. A missing service only shows up at
                // the first real request, as BiosAPIExeption.
                Supported = true;
            }

            public byte[] GetUserEepromData()
            {
                // Reads the whole 0x100-byte block and returns the buffer at full size, whatever
                // pBytesReturned says.
                byte[] buffer = new byte[0x100];

                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_USER_DATA_BLOCK, null, 0x0000, buffer, 0x0100, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return buffer;
            }

            // Write cached User Settings Data to EEPROM
            public bool SetUserEepromData(byte[] arr)
            {
                // The driver is told arr holds 0x100 bytes, so arr must be at least 256 bytes
                // long; it is passed as is with no output buffer. Returns true or throws, never
                // false.
                byte[] buffer = new byte[2];
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_WRITE_USER_DATA_BLOCK, arr, 0x0100, null, 0x00, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return true;
            }

            // Read single byte from cached User Settings Data
            public byte GetUserEepromByte(byte offset)
            {
                // Sends the offset as one input byte and reads one byte back; the second byte of
                // each array is neither sent nor read. A byte offset covers 0 to 255, which
                // matches the block size.
                byte[] sWrBuf = new byte[2];
                byte[] sRdBuf = new byte[2];

                UInt32 pBytesReturned = 0;

                sWrBuf[0] = offset;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_USER_DATA_BYTE, sWrBuf, 0x0001, sRdBuf, 0x0001, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return sRdBuf[0];
            }

            // Write single byte to cached User Settings Data
            public bool SetUserEepromByte(byte offset, byte v)
            {
                // Sends two input bytes, the offset then the value. Returns true or throws, never
                // false.
                byte[] sWrBuf = new byte[2];
                byte[] sRdBuf = new byte[2];

                UInt32 pBytesReturned = 0;

                sWrBuf[0] = offset;
                sWrBuf[1] = v;

                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_WRITE_USER_DATA_BYTE, sWrBuf, 0x0002, null, 0x0000, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    throw new BiosAPIExeption(iRetVal);
                }

                return true;
            }
        }


        // TwinCAT Service Group contains functions to access a TwinCAT clock tick:
        public class TwinCATGroup
        {
            private const UInt32 INDEX_GROUP = 0x008000;
            public bool Supported { get; private set; }

            public TwinCATGroup()
            {

            }
        }

        /// <summary>
        /// Index group 0xF000 passes raw bus transfers to the driver. Each request starts with an
        /// 8-byte header from RequestHeader, followed by data bytes.
        /// </summary>
        public class SMBusGroup
        {
            #region CONSTANTS SMBusSevices
            private const UInt32 INDEX_GROUP = 0x00F000;

            public bool Supported { get; private set; }

            private const UInt32 OFFSET_READ_DATA = 0x000;
            private const UInt32 OFFSET_WRITE_DATA = 0x001;
            private const UInt32 OFFSET_GETADDRBYNAME = 0x002;


            /// <summary>
            /// Written as the protocol byte at header offset 2. The length-based constructors
            /// choose BYTE for 0 or 1 bytes, WORD for 2 and SINGLE_BLOCK for more than 2.
            /// </summary>
            public enum RequstType
            {
                BYTE = 0x00,
                WORD = 0x01,
                BLOCK = 0x02,
                SINGLE_BLOCK = 0x03,
                BLOCK_PROC = 0x04
            }

            #endregion //CONSTANTS SMBusSevices

            /// <summary>
            /// Header layout: host, bus address, protocol, command, length, three zero bytes, then
            /// the data.
            /// </summary>
            public struct RequestHeader
            {
                public byte Host;
                public byte SmBusAddress;
                public RequstType Protocol;
                public byte Command;
                public UInt32 Length;
                public byte[] Data;

                /// <summary>
                /// Length here is 8 plus len, counting the header: len 2 gives Length 10 and
                /// protocol WORD. Data is a zeroed 64-byte scratch array. Read(RequestHeader)
                /// depends on this by subtracting 8 from Length.
                /// </summary>
                public RequestHeader(byte address, byte reg, byte len)
                {
                    Host = 0x00;
                    SmBusAddress = address;
                    Protocol = RequstType.BYTE;
                    Command = reg;
                    Length = (byte)(8 + len);
                    if (len == 2) { Protocol = RequstType.WORD; }
                    else
                        if (len > 2) { Protocol = RequstType.SINGLE_BLOCK; }
                    Data = new byte[64];
                }

                /// <summary>
                /// Builds the same header as the first constructor, but sizes Data to len instead
                /// of 64 bytes.
                /// </summary>
                public RequestHeader(byte address, byte reg, bool data, byte len)
                {
                    Host = 0x00;
                    SmBusAddress = address;
                    Protocol = RequstType.BYTE;
                    Command = reg;
                    Length = (byte)(8 + len);
                    if (len == 2) { Protocol = RequstType.WORD; }
                    else
                        if (len > 2) { Protocol = RequstType.SINGLE_BLOCK; }
                    Data = new byte[len];
                }

                /// <summary>
                /// Copies the first len bytes of data into a 64-byte Data array, so data must hold
                /// at least len bytes and len must not exceed 64.
                /// </summary>
                public RequestHeader(byte address, byte reg, byte len, byte[] data)
                {
                    Host = 0x00;
                    SmBusAddress = address;
                    Protocol = RequstType.BYTE;
                    Command = reg;
                    Length = (byte)(8 + len);
                    if (len == 2) { Protocol = RequstType.WORD; }
                    else
                        if (len > 2) { Protocol = RequstType.SINGLE_BLOCK; }

                    Data = new byte[64];
                    for (int i = 0; i < len; i++)
                    {
                        Data[i] = data[i];
                    }
                }

                //simple constructor
                public RequestHeader(byte? host, RequstType protocol, byte smBusAddr, byte grpCmd, byte[] data, int oBufferLen)
                {
                    // Length here is the expected output size as given, not 8 plus the data count.
                    // A null host becomes 0, and the data is copied, so later changes to the
                    // caller's array do not reach the header.
                    if (host == null)
                        Host = 0x00;
                    else
                        Host = (byte)host;
                    SmBusAddress = smBusAddr;
                    Protocol = protocol;
                    Command = grpCmd;
                    Length = (uint)oBufferLen;
                    Data = new byte[data.Length];
                    for (int i = 0; i < data.Length; i++)
                        Data[i] = data[i];
                }

                public RequestHeader(RequstType protocol, byte smBusAddr, byte grpCmd, byte[] data, int oBufferLen)
                    : this((byte?)0x00, protocol, smBusAddr, grpCmd, data, oBufferLen) { }


                /// <summary>
                /// These shorter forms wrap one register address as the only data byte; the last
                /// one also fixes Length at 1.
                /// </summary>
                public RequestHeader(RequstType protocol, byte smBusAddr, byte grpCmd, byte regAddr, int oBufferLen)
                    : this(null, protocol, smBusAddr, grpCmd, new byte[1] { regAddr }, oBufferLen) { }

                public RequestHeader(RequstType protocol, byte smBusAddr, byte grpCmd, byte regAddr)
                    : this(null, protocol, smBusAddr, grpCmd, new byte[1] { regAddr }, 1) { }

                public override string ToString()
                {
                    string data = "";
                    // Prints at most Length bytes and never reads past the end of Data.
                    for (int i = 0; i < Length && i < Data.Length; i++)
                    {
                        data += string.Format("{0:X2} ", Data[i]);
                    }
                    data = data.Trim();

                    return string.Format(
                        "Host {0}; SmBusAddress 0x{1:X2}; Protocol {2}; Command 0x{3:X2}; Lenght {4}\n Data {5}",
                        Host, SmBusAddress, Protocol, Command, Length, data);
                }

                /// <summary>
                /// Copies Length data bytes after the header, or as many as Data holds when it holds
                /// fewer; the rest stays zero.
                /// </summary>
                public byte[] ToByte()
                {
                    // The buffer holds 8 plus Length bytes. byte.Parse on Length's text throws
                    // OverflowException when Length is above 255.
                    byte[] buffer = new byte[8 + Length];

                    buffer[0] = Host;
                    buffer[1] = SmBusAddress;
                    buffer[2] = (byte)Protocol;
                    buffer[3] = Command;
                    buffer[4] = byte.Parse(Length.ToString());
                    buffer[5] = 0x00;
                    buffer[6] = 0x00;
                    buffer[7] = 0x00;

                    for (int i = 0; i < Length && i < Data.Length; i++)
                    {
                        buffer[8 + i] = Data[i];
                    }

                    return buffer;
                }

                public byte[] ToBuffer()
                {
                    // Unlike ToByte, both the length byte and the buffer size come from
                    // Data.Length, and Length is ignored. The cast keeps only the low 8 bits of
                    // counts above 255.
                    byte[] result = new byte[8 + Data.Length];

                    result[0] = Host;
                    result[1] = SmBusAddress;
                    result[2] = (byte)Protocol;
                    result[3] = Command;
                    result[4] = (byte)Data.Length;
                    result[5] = 0x00;
                    result[6] = 0x00;
                    result[7] = 0x00;

                    for (int i = 0; i < Data.Length; i++)
                    {
                        result[8 + i] = Data[i];
                    }
                    return result;
                }
            }

            public SMBusGroup()
            {

            }

            /// <summary>
            /// Builds the input from the 8 header bytes of ToBuffer plus Data, sends header plus
            /// data length, and allows oBufferLen output bytes. Data must fit in the 56 bytes after
            /// the header, and oBufferLen must not exceed 256.
            /// </summary>
            public byte[] Read(RequestHeader rqstHeader, int oBufferLen)
            {
                byte[] pInBuffer = new byte[64];
                byte[] pOutBuffer = new byte[256];


                Buffer.BlockCopy(rqstHeader.ToBuffer(), 0, pInBuffer, 0, 8);
                for (int i = 0; i < rqstHeader.Data.Length; i++)
                {
                    pInBuffer[8 + i] = rqstHeader.Data[i];
                }

                int iRetVal = 0;
                UInt32 pBytesReturned = 0;

                // Exceptions from the driver call are logged and swallowed. iRetVal then stays 0,
                // so execution takes the success path below with pBytesReturned as it stands.
                try
                {

                    iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_DATA,
                        pInBuffer, (uint)(rqstHeader.Data.Length + 8), pOutBuffer, (uint)oBufferLen, ref pBytesReturned, 0);
                }
                catch (Exception ex)
                {
                    Logger.Log(LogTyp.Error, "BaDeviceIoControl returned Exception in Read() Funktion: " + iRetVal.ToString() + ex.Message);
                }

                // Every nonzero code is logged and the full 256-byte buffer returned untrimmed; on
                // success the result is exactly pBytesReturned bytes long.
                switch (iRetVal)
                {
                    case (int)TCBADEV_Error.TCBADEV_ERROR_SRVNOTSUPP:
                        Logger.Log(LogTyp.Info, "BiosAPI.cs Read() BaDeviceIoControl returned: Service/Function not supported ");
                        return pOutBuffer;
                    case (int)TCBADEV_Error.TCBADEV_ERROR_READ_WRITE_NOT_PERMITTED:
                        Logger.Log(LogTyp.Info, "BiosAPI.cs Read() BaDeviceIoControl returned: reading/writing not permitted ");
                        return pOutBuffer;
                    case (int)TCBADEV_Error.TCBADEV_ERROR_BUSY:
                        Logger.Log(LogTyp.Info, "BiosAPI.cs Read() BaDeviceIoControl returned: Function/Service not ready ");
                        return pOutBuffer;
                    case 0:
                        break;
                    default:
                        Logger.Log(LogTyp.Info, "BiosAPI.cs Read() BaDeviceIoControl returned: " + iRetVal.ToString());
                        return pOutBuffer;
                }

                // Trims to the count the driver reports: with oBufferLen 4 and 2 bytes returned,
                // the result is a 2-byte array.
                Array.Resize(ref pOutBuffer, (int)pBytesReturned);

                return pOutBuffer;
            }

            /// <summary>
            /// Expects a header from the length-based constructors, where Length is 8 plus the data
            /// count. Byte 4 is rewritten to that data count, which is also the output size: len 2
            /// gives Length 10, byte 4 set to 2 and 2 output bytes. Only the 8 header bytes are
            /// sent, and the full 64-byte buffer is returned.
            /// </summary>
            public byte[] Read(RequestHeader msg)
            {
                byte[] pInBuffer = new byte[64];
                byte[] pOutBuffer = new byte[64];

                Buffer.BlockCopy(msg.ToByte(), 0, pInBuffer, 0, 8);
                pInBuffer[0x04] = (byte)(msg.Length - 8);
                UInt32 pBytesReturned = 0;
                int iRetVal = BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_DATA,
                    pInBuffer, 8, pOutBuffer, (uint)(msg.Length - 8), ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    string data = "";
                    for (int i = 0; i < 8; i++)
                    {
                        data += string.Format("{0:X2} ", pInBuffer[i]);
                    }
                    data = data.Trim();

                    throw new BiosAPIExeption(iRetVal);
                }

                return pOutBuffer;
            }

            /// <summary>
            /// Checks two addresses using a fixed 12-byte request: first as built, with 0xBA in
            /// byte 1, then with byte 1 set to 0x34. An address counts when the call succeeds and
            /// reply byte 4 or 5 is nonzero. If neither address matches, 0xBA is returned as the
            /// default.
            /// </summary>
            public byte FindSUSVAddr()
            {
                UInt32 pBytesReturned = 0;
                byte[] request = { 0x00, 0xBA, 0x04, 0xD0, 0x02, 0x00, 0x00, 0x00, 0x74, 0x01, 0x00, 0x00 };
                byte[] pBuffer = new byte[32];
                try
                {
                    if (BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_DATA, request, 0x0c, pBuffer, 32, ref pBytesReturned, 0) == 0)
                    {
                        if ((pBuffer[0x04] != 0x00) || (pBuffer[0x05] != 0x00))
                        {
                            return 0xBA;
                        }
                    }

                    request[1] = 0x34;
                    if (BaDeviceIoControl(INDEX_GROUP, OFFSET_READ_DATA, request, 0x0c, pBuffer, 32, ref pBytesReturned, 0) == 0)
                    {
                        if ((pBuffer[0x04] != 0x00) || (pBuffer[0x05] != 0x00))
                        {
                            return 0x34;
                        }
                    }

                    return 0xBA;
                }
                catch (DllNotFoundException)
                {
                    // Rethrows a missing DLL as a new DllNotFoundException without the original
                    // message; other exceptions pass through unchanged.
                    throw new DllNotFoundException();
                }
            }
        }

        /// <summary>
        /// Offset 0xF0 of group 0x9001 returns a two-byte reply, and only its second byte is
        /// returned. A driver error gives 0 instead of throwing, but exceptions from
        /// BaDeviceIoControl, such as a missing DLL, still propagate.
        /// </summary>
        public class CXUPSServices
        {
            private const UInt32 INDEX_GROUP = 0x009001;
            private const UInt32 OFFSET_GETI2CADDR = 0x0F0;

            public byte GetUPSI2CAddr()
            {
                byte[] buffer = new byte[2];
                UInt32 pBytesReturned = 0;

                int iRetVal = BaDeviceIoControl(CXUPSServices.INDEX_GROUP, CXUPSServices.OFFSET_GETI2CADDR, null, 0x00, buffer, (uint)buffer.Length, ref pBytesReturned, 0);
                if (iRetVal != 0)
                {
                    return 0;
                }
                return buffer[0x1];
            }
        }


        #endregion //BiosAPI Service Groups



        /// <summary>
        ///Service for CPU Informations
        /// </summary>
        public class CPUInfo
        {
            #region IntelMSR
            /// <summary>
            /// Model-specific register numbers. ReadMSR and WriteMSR pass them with a logical
            /// processor index straight to the native functions, outside _locker.
            /// </summary>
            private const Int16 IA32_THERM_STATUS_MSR = 0x019C;
            private const Int16 IA32_TEMPERATURE_TARGET = 0x01A2;
            private const Int16 IA32_PERF_STATUS = 0x0198;
            private const Int16 MSR_PLATFORM_INFO = 0xCE;
            private const Int16 DRAM_POWER_LIMIT = 0x618;  //Watt
            private const Int16 IA32_PACKAGE_THERM_STATUS = 0x1B1;
            private const Int16 MSR_RAPL_POWER_UNIT = 0x606;
            private const Int16 MSR_PKG_ENERY_STATUS = 0x611;
            private const Int16 MSR_DRAM_ENERGY_STATUS = 0x619;  //Watt
            private const Int16 MSR_PP0_ENERY_STATUS = 0x639;
            private const Int16 MSR_PP1_ENERY_STATUS = 0x641;

            #endregion

            /// <summary>
            /// The public methods below discard this success flag and use pValue as it stands after
            /// the call, having preset it to 0.
            /// </summary>
            private bool ReadMSR(Int16 RegisterNo, int CoreNr, ref UInt64 pValue)
            {
                return HalOsReadMsr(RegisterNo, ref pValue, CoreNr);
            }

            private bool WriteMSR(Int16 RegisterNo, int CoreNr, UInt64 Value)
            {

                return HalOsWriteMsr(RegisterNo, Value, CoreNr);
            }

            /// <summary>
            /// Takes bits 8-14 of the performance-status register on processor 0. A raw value of
            /// 0x2400 masks to 0x2400 and shifts down to 36, returned as a double.
            /// </summary>
            public double GetRatioFromMSR()
            {
                UInt64 tmp = 0;
                ReadMSR(BiosAPI.CPUInfo.IA32_PERF_STATUS, 0, ref tmp);
                tmp &= 0x7F00;
                tmp >>= 8;

                return tmp;
            }

            public double GetMaxRatioFromMSR()
            {
                UInt64 tmp = 0;
                // The maximum non-turbo ratio sits in the same bits of MSR_PLATFORM_INFO.
                ReadMSR(BiosAPI.CPUInfo.MSR_PLATFORM_INFO, 0, ref tmp);
                tmp &= 0x7F00;
                tmp >>= 8;

                return tmp;
            }

            /// <summary>
            /// Walks each logical processor index from 0 to ProcessorCount-1. Where bit 1 of the
            /// thermal-status value is set, it writes the value back with only that bit cleared, so
            /// 0x3 is written as 0x1. Processors with the bit clear are not written.
            /// </summary>
            public void ThrottlingStickyBitReset()
            {
                UInt64 tmp = 0x00000000;
                int proz = Environment.ProcessorCount;
                for (int i = 0; i < proz; i++)
                {
                    UInt64 newVal = 0;
                    ReadMSR(BiosAPI.CPUInfo.IA32_THERM_STATUS_MSR, i, ref tmp);

                    if ((tmp & 0x00000002) >> 1 == 0x01)
                    {
                        newVal = (tmp ^ 0x00000002);
                        WriteMSR(BiosAPI.CPUInfo.IA32_THERM_STATUS_MSR, i, newVal);
                    }
                }
            }

            /// <summary>
            /// Checks processor 0 only. It returns true when bit 1 of the thermal-status value is
            /// set: 0x2 and 0x3 give true, 0x1 gives false.
            /// </summary>
            public bool IsThrottlingSticky()
            {
                UInt64 tmp = 0x00000000;
                ReadMSR(BiosAPI.CPUInfo.IA32_THERM_STATUS_MSR, 0, ref tmp);

                tmp = tmp & 0x0000002;
                tmp >>= 1;
                if (tmp == 0x1)
                {
                    return true;
                }
                return false;
            }
        }
    }// End BiosAPI
}
