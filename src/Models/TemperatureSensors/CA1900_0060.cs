/*
 * Talks to a temperature sensor adapter over a serial port using fixed byte frames in a request
 * and reply pattern. Each request goes through SendMessage, which clears the reply flag. The
 * DataReceived handler, running on the serial port's thread, copies incoming bytes into iBuffer
 * and sets the flag, and the requesting method polls the flag for up to 300 short sleeps before
 * parsing iBuffer. The firmware version stored by ExtractInfo decides the record layout
 * ExtractTemperature uses. Results are kept in Error, ErrorText, SensorValues and SensorAddresses,
 * and Destroy or the finalizer closes the port.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace elvoTor.Models.TemperatureSensors
{
    class CA1900_0060
    {
        /// <summary>
        /// Created in the constructor; stays null when SerialPort construction throws, a case
        /// SendMessage and Destroy both check.
        /// </summary>
        SerialPort Comport;
        /// <summary>
        /// Replies are accepted by ExtractInfo and CA19xx0060_SetLed only when byte 1 equals this
        /// value.
        /// </summary>
        private const Byte CDC_MASTER = 234;
        /// <summary>
        /// Used only in the _picaddressclear frame.
        /// </summary>
        private const Byte CDC_BROADCAST = 173;

        private string _port;

        public string Port
        {
            get { return _port; }
            private set { _port = value; }
        }

        /// <summary>
        /// Set by ExtractInfo from byte 5 of the info reply; ExtractTemperature uses 3-byte records
        /// when it is 28 or less and 4-byte records otherwise.
        /// </summary>
        private Byte _firmwareversion;

        public Byte FirmwareVersion
        {
            get { return _firmwareversion; }
            private set { _firmwareversion = value; }
        }

        public string Serial
        {
            get { return _serial; }
            private set { _serial = value; }
        }

        /// <summary>
        /// Byte 4 of the last reply parsed by ExtractInfo or ExtractTemperature; both treat 0 as
        /// the only success value.
        /// </summary>
        private Byte _commerror;

        public Byte CommError
        {
            get { return _commerror; }
            private set { _commerror = value; }
        }

        private bool _error;

        public bool Error
        {
            get { return _error; }
            private set { _error = value; }
        }

        public string ErrorText
        {
            get { return _errortext; }
            private set { _errortext = value; }
        }

        private Byte _sensorconfiguration;
        /// <summary>
        /// Incremented only when Comport.Write throws, and never reset in this class.
        /// </summary>
        public double ErrorCounter;
        /// <summary>
        /// Set in the constructor from byte 5 of the temperature reply, the same byte
        /// ExtractTemperature loops over.
        /// </summary>
        private Byte _count;

        public Byte Count
        {
            get { return _count; }
            private set { _count = value; }
        }

        /// <summary>
        /// Sixteen entries filled by ExtractTemperature: 0xff for every sensor under the 3-byte
        /// layout, or the low four bits of the configuration byte under the 4-byte layout.
        /// </summary>
        public Byte[] SensorAddresses
        {
            get { return _sensoraddresses; }
            private set { _sensoraddresses = value; }
        }

        public delegate void _OnError(object sender, bool error, string info);
        public delegate void _OnSensorInfo(object sender, string info);

        public event _OnError OnError;
        public event _OnSensorInfo OnSensorInfo;
        /// <summary>
        /// Shared between threads: SendMessage clears it, Comport_DataReceived sets it, and the
        /// request methods poll it.
        /// </summary>
        private bool _newmessage;


        /// <summary>
        /// Fixed frames handed to SendMessage; CA19xx0060_SetLed copies _picledoff and replaces
        /// index 5 with the requested value.
        /// </summary>
        private Byte[] _watchdogstring = new byte[6] { 5, CDC_MASTER, 87, 0, 255, 0 };
        private Byte[] _connectingstring = new byte[6] { 5, CDC_MASTER, 73, 73, 255, 0 };

        private Byte[] _picaddressclear = new byte[6] { 5, CDC_BROADCAST, 67, 67, 255, 0 };
        private Byte[] _picaddressnew = new byte[7] { 6, 202, 78, 78, 255, 0, 0 };

        private Byte[] _picledoff = new byte[7] { 6, CDC_MASTER, 76, 76, 255, 0x07, 0 };
        private Byte[] _picblinkred = new byte[7] { 6, CDC_MASTER, 76, 76, 255, 0x81, 0 };
        private Byte[] _picledblue = new byte[7] { 6, CDC_MASTER, 76, 76, 255, 0x04, 0 };
        private Byte[] _picledblinkblue = new byte[7] { 6, CDC_MASTER, 76, 76, 255, 0x84, 0 };
        private Byte[] _picledred = new byte[7] { 6, CDC_MASTER, 76, 76, 255, 0x01, 0 };
        private Byte[] _picledgreen = new byte[7] { 6, CDC_MASTER, 76, 76, 255, 0x02, 0 };

        private Byte[] _pictemperature = new byte[6] { 5, CDC_MASTER, (Byte)'T', (Byte)'T', 255, 0 };
        private Byte[] _picgetstate = new byte[6] { 5, CDC_MASTER, (Byte)'A', (Byte)'A', 255, 0 };

        private Byte[] _getnextmessagestring = new byte[9] { 8, CDC_MASTER, (Byte)'P', (Byte)'P', 255, (Byte)'g', (Byte)'e', (Byte)'t', 0 };
        private Byte[] _abortmessagestring = new byte[11] { 10, CDC_MASTER, (Byte)'P', (Byte)'P', 255, (Byte)'a', (Byte)'b', (Byte)'o', (Byte)'r', (Byte)'t', 0 };
        private Byte[] _readystring = new byte[6] { 5, CDC_MASTER, (Byte)'A', (Byte)'A', 255, 0 };
        private Byte[] _resetquitstring = new byte[6] { 5, CDC_MASTER, (Byte)'Q', (Byte)'Q', 255, 0 };

        /// <summary>
        /// iBuffer receives each reply from index 0, so bytes beyond a shorter reply keep values
        /// from earlier messages.
        /// </summary>
        private Byte[] oBuffer = new Byte[64];
        private Byte[] iBuffer = new Byte[64];

        private string _serial = "";
        private string _errortext = "";
        private Byte[] _sensoraddresses = new Byte[16];
        private bool _lostsensor = true;
        /// <summary>
        /// Holds a count and a float array of that size, both private, so nothing outside the
        /// struct can read them.
        /// </summary>
        public struct sSensor
        {
            private uint Count;
            private float[] Temperature;

            public sSensor(uint count)
            {
                Count = count;
                Temperature = new float[Count];
            }
        }
        /// <summary>
        /// ExtractTemperature writes one text per reported sensor, either the whole number or "--";
        /// entries past the reported count keep earlier text.
        /// </summary>
        private string[] _sensorvalues = new string[16];
        public string[] SensorValues
        {
            get { return _sensorvalues; }
            private set { _sensorvalues = value; }
        }

        /// <summary>
        /// Handlers are attached before Open so the first reply is not missed. Info is read before
        /// temperature because ExtractTemperature picks the record layout from FirmwareVersion.
        /// Count takes byte 5 of the temperature reply. Any failure, including a failed info
        /// request, is caught and kept in Error and ErrorText, so a constructed object may have no
        /// open port.
        /// </summary>
        public CA1900_0060(string comport)
        {
            try
            {
                Comport = new SerialPort(comport);
                Comport.DataReceived += new SerialDataReceivedEventHandler(Comport_DataReceived);
                Comport.ErrorReceived += new SerialErrorReceivedEventHandler(Comport_ErrorReceived);
                Comport.Open();
                CA19xx0060_SetLed(0x83);
                CA19xx0060_GetInfo();
                // Without the adapter's info the record layout is unknown, so connecting fails.
                if (Error) throw new Exception("ERROR: no adapter info");

                CA19xx0060_GetTemperature();

                Count = iBuffer[5];
                // Error is cleared here even when CA19xx0060_GetTemperature reported no reply or a
                // lost sensor, so a constructor that gets this far always leaves Error false.
                Error = false;
                ErrorText = "";
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorText = ex.Message;

                Logger.Log(LogTyp.Error, $"{ex.Message}");
                Logger.Log(LogTyp.Error, $"{ex.TargetSite?.Name}() {ex}");
            }
        }
        /// <summary>
        /// Calls Destroy, so the port is closed at garbage collection when no caller has closed it
        /// already.
        /// </summary>
        ~CA1900_0060()
        {
            Destroy();
        }
        /// <summary>
        /// Sends the LED frame with value 0x07, pauses 100 ms, then closes and disposes the port.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public void Destroy()
        {
            try
            {
                if (Comport != null)
                {
                    CA19xx0060_SetLed(0x07);
                    Thread.Sleep(100);
                    Comport.Close();
                    Comport.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogTyp.Error, $"Exception in {ex.TargetSite?.Name}() {ex}");
            }
        }
        /// <summary>
        /// Waits for a reply for at most 300 sleeps of 1 ms. Sleep(1) usually lasts a whole timer
        /// tick, so the real wait can be several seconds. The buffer is parsed even after a
        /// timeout, but the info counts only when a reply arrived.
        /// </summary>
        public string CA19xx0060_GetInfo()
        {
            // SendMessage clears _newmessage before writing, so the loop waits only for a reply
            // that arrives after this request.
            SendMessage(this._connectingstring);
            string info;
            for (int i = 0; i < 300; i++)
            {
                Thread.Sleep(1);
                if (this._newmessage == true)
                    break;
            }
            // ExtractInfo sets Error itself, and the check below relies on that value.
            info = ExtractInfo(iBuffer);
            // Success needs a reply that ExtractInfo accepted; without one the buffer is stale.
            if (this._newmessage && !this.Error)
            {
                Error = false;
                ErrorText = "";
                // Subscribers get the firmware and serial text on success, or an empty string on
                // failure.
                if (this.OnSensorInfo != null) this.OnSensorInfo(this, info);
            }
            else
            {
                Error = true;
                ErrorText = info;
                if (this.OnSensorInfo != null) this.OnSensorInfo(this, "");
            }
            return info;
        }

        /// <summary>
        /// Accepts a reply only when byte 1 is CDC_MASTER and byte 2 matches byte 2 of the
        /// connecting frame. Byte 4 must be 0, and then byte 5 is the firmware. Bytes from index 6
        /// up to, but not including, the value in byte 0 form the serial in hex. Example: byte 0 =
        /// 9, byte 5 = 30 and bytes 6 to 8 = 0A 1B 2C give "firmware=30;serial=0A 1B 2C " with a
        /// trailing space.
        /// </summary>
        public string ExtractInfo(Byte[] b)
        {
            // This local bool is separate from the CommError byte; it becomes Error at the end.
            bool _commerror = false;
            string result = "";
            if (b[1] == CDC_MASTER && b[2] == _connectingstring[2])
            {
                this.CommError = b[4];
                if (this.CommError == 0) //Identify and connect response
                {
                    string serial = "";
                    for (int i = 6; i < b[0]; i++)
                    {
                        serial += String.Format("{0:X2} ", b[i]);
                    }
                    this.FirmwareVersion = b[5];
                    this.Serial = serial;
                    result = String.Format("firmware={0};serial={1}", this.FirmwareVersion, this.Serial);
                }
                else
                {
                    _commerror = true;
                    this.ErrorText = String.Format("Sensor has an error {0}", b[4]);
                }
            }
            else
            {
                _commerror = true;
                this.ErrorText = "broken message";
            }
            this.Error = _commerror;
            return result;
        }

        public string CA19xx0060_GetTemperature()
        {

            SendMessage(_pictemperature);
            for (int i = 0; i < 300; i++)
            {
                Thread.Sleep(1);
                if (_newmessage == true)
                    break;
            }

            // Only a timeout takes this branch; a reply with a non-zero status is still handed to
            // ExtractTemperature.
            if (_newmessage == false)
            {
                // No reply: the buffer still holds the previous one, which is not a reading.
                _newmessage = false;
                this.Error = true;
                this.ErrorText = "ERROR: no reply";
                return "";
            }
            return ExtractTemperature(iBuffer);
        }
        /// <summary>
        /// Byte 4 is the status and byte 5 the number of sensor records, which start at index 6.
        /// Each record gives one result line: "n;value" under the 3-byte layout, or
        /// "n;address;value" with a two-digit address under the 4-byte layout. Each line ends with
        /// AppendLine's newline.
        /// </summary>
        public string ExtractTemperature(Byte[] b)
        {
            StringBuilder result = new StringBuilder();
            bool _commerror = false;
            bool _stopchecksensors = false;

            this.CommError = b[4];
            if (this.CommError == 0)
            {
                if (b[5] > 0)
                {
                    int offset = 0;
                    int i = 6;
                    Int32 temperatur = 0;
                    for (int j = 0; j < b[5]; j++)
                    {
                        string tempString = "";
                        // 3-byte records hold the low value byte at i + 1 and the high byte at i +
                        // 2. 4-byte records hold a configuration byte at i + 1, then low and high
                        // at i + 2 and i + 3.
                        if (this.FirmwareVersion <= 28)
                        {
                            SensorAddresses[j] = 0xff;
                            if (b[i + 2] == 0xff && b[i + 1] == 0xff)
                            {
                                // Both value bytes 0xff mark a lost sensor. The loop still goes on
                                // through the remaining records; the stop flag only affects the
                                // block after the loop.
                                tempString = "--";
                                result.AppendLine(String.Format("{0};--", j + 1));
                                _commerror = true;
                                this.ErrorText = String.Format("WARNING: sensor lost");
                                _stopchecksensors = true;
                            }
                            else
                            {
                                ushort rawValue = b[i + 2];
                                rawValue <<= 8;
                                rawValue += b[i + 1];
                                // Raw values of 0xf000 and above are taken as negative. Example:
                                // 0x0191 = 401 gives 401 / 16 = 25 with integer division. 0xFF5E =
                                // 65374 gives 65536 - 65374 = 162, then 162 / 16 = 10, so -10.
                                if (rawValue < 0xf000)
                                {
                                    temperatur = rawValue / 16;
                                }
                                else
                                {
                                    temperatur = (65536 - rawValue) / 16 * -1;
                                }
                                // offset is 0 and never changed, so this leaves the value as
                                // computed.
                                temperatur = temperatur + offset;

                                result.AppendLine(String.Format("{0};{1}", j + 1, temperatur));
                                tempString = String.Format("{0}", temperatur);
                            }
                            i = i + 3;

                        }
                        else
                        {
                            _sensorconfiguration = b[i + 1];
                            if (b[i + 3] == 0xff && b[i + 2] == 0xff)
                            {
                                tempString = "--";
                                result.AppendLine(String.Format("{0};{1:00};--", j + 1, SensorAddresses[j]));
                                _commerror = true;
                                System.Console.WriteLine(String.Format("WARNING: sensor lost"));
                                this.ErrorText = String.Format("WARNING: sensor lost");
                                _stopchecksensors = true;
                            }
                            else
                            {
                                // The address is the low four bits of the configuration byte; 0x23
                                // gives 3, printed as 03.
                                SensorAddresses[j] = Convert.ToByte(_sensorconfiguration & 0x0F);
                                ushort rawValue = b[i + 3];
                                rawValue <<= 8;
                                rawValue += b[i + 2];
                                if (rawValue < 0xf000)
                                {
                                    temperatur = rawValue / 16;
                                }
                                else
                                {
                                    temperatur = (65536 - rawValue) / 16 * -1;
                                }
                                temperatur = temperatur + offset;

                                result.AppendLine(String.Format("{0};{1:00};{2}", j + 1, SensorAddresses[j], temperatur));
                                tempString = String.Format("{0}", temperatur);
                            }
                            i = i + 4;
                        }
                        // Stored per sensor index, so SensorValues[j] matches record j of the
                        // reply.
                        SensorValues[j] = tempString;
                    }
                }
                else
                {
                    _commerror = true;
                    this.ErrorText = String.Format("ERROR: no sensor found");

                    System.Console.WriteLine(String.Format("ERROR: no sensor found"));
                }
            }
            else
            {
                _commerror = true;
                System.Console.WriteLine(String.Format("ERROR: communication error: {0:X2}", this.CommError));
                this.ErrorText = String.Format("ERROR: communication error: {0:X2}", this.CommError);
            }

            this.Error = _commerror;

            // _lostsensor starts true and is only ever set here, to false. This block therefore
            // runs at most once, on the first reply without a lost sensor.
            if (this._lostsensor == true && _stopchecksensors != true)
            {
                try
                {
                    // Remove keeps only the last character of result. After AppendLine that
                    // character is the newline, so this single call returns that newline. An empty
                    // result makes Length - 1 equal -1, Remove throws, and the catch returns "not
                    // available".
                    result.Remove(0, result.Length - 1);
                    // _stopchecksensors is false inside this block, so this always sets
                    // _lostsensor to false.
                    _lostsensor = _stopchecksensors;
                    this.Error = _commerror;
                    result.Replace("\r", "");
                }
                catch
                {
                    System.Console.WriteLine("not available");
                    return "not available";
                }
            }
            return result.ToString();
        }
        /// <summary>
        /// Returns true only when a reply arrives within the wait that has CDC_MASTER in byte 1,
        /// the request's byte 2, and the requested value echoed in byte 5. Any other reply ends the
        /// wait with false. The constructor and Destroy ignore the result.
        /// </summary>
        public bool CA19xx0060_SetLed(byte color)
        {
            bool _ledset = false;
            Byte[] b = new byte[this._picledoff.Length];
            Array.Copy(this._picledoff, b, this._picledoff.Length);
            b[5] = color;
            SendMessage(b);
            for (int i = 0; i < 300; i++)
            {
                Thread.Sleep(1);
                if (_newmessage == true)
                {
                    if (iBuffer[1] != CDC_MASTER || iBuffer[2] != b[2] || iBuffer[5] != color)
                    {
                        break;
                    }
                    else
                    {
                        _ledset = true;
                    }
                    break;
                }
            }
            return _ledset;
        }
        private bool SendMessage(Byte[] ba)
        {
            // Clearing iBuffer[0] and the reply flag happens before the port checks, so a failed
            // send also discards the previous reply's flag.
            this.iBuffer[0] = 0;
            this._newmessage = false;
            if (this.Comport == null)
            {
                this.Error = true;
                this.ErrorText = String.Format("ERROR: Comport is not initialized");
                return false;
            }
            try
            {
                if (this.Comport.IsOpen == false)
                {
                    this.Error = true;
                    this.ErrorText = String.Format("ERROR: Comport {0} is closed", this.Comport.PortName);
                    return false;
                }
                this.Comport.Write(ba, 0, ba.Length);
                // A successful write clears Error and ErrorText, overwriting any earlier failure
                // state before the reply is parsed.
                this.Error = false;
                this.ErrorText = String.Format("");
            }
            catch (Exception ex)
            {
                ErrorCounter++;
                this.Error = true;
                System.Console.WriteLine("ERROR: {0}", ex.Message);
                ErrorText = String.Format("ERROR: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on the serial port's event thread; sets Error and raises OnError with the event
        /// arguments as text.
        /// </summary>
        private void Comport_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            this.Error = true;

            this.ErrorText = String.Format("ERROR: receive message failed");
            System.Console.WriteLine("ERROR: SerialPort recive error. Receive message failed");
            if (this.OnError != null) this.OnError(this, true, e.ToString());

        }

        private void Comport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // The 5 ms pause lets more of the reply arrive, so that one Read takes it in a
                // single piece into iBuffer from index 0.
                Thread.Sleep(5);
                if (this.Comport.BytesToRead > 0)
                    this.Comport.Read(iBuffer, 0, Comport.BytesToRead);
                // Set even when no bytes were available; when Read throws, the flag stays false
                // and the waiting method times out.
                _newmessage = true;

            }
            catch (Exception ex)
            {
                Logger.Log(LogTyp.Error, $"{ex.Message}");
                Logger.Log(LogTyp.Error, $"{ex.Message} {ex.TargetSite?.Name}() {ex}");

                System.Console.WriteLine($"{ex.Message} {ex.TargetSite?.Name}() {ex}");
            }
        }


    }
}
