/*
 * Wraps a Dallas18B25 object: it lists serial ports, connects to one, and on success adds the
 * device's table to the shared record DataSet. It then starts a one-second timer that calls Read.
 * The timer stops on the first Read that returns false. Disconnect removes the table, closes the
 * connection and stops the timer.
 */
using elvoTor.Constants;
using elvoTor.Models.TemperatureSensors;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Threading;

namespace elvoTor.Models
{
    public class TemperatureSensorsModel : BindableBase
    {
        /// <summary>
        /// Created in the constructor and used by every other method; when construction fails and
        /// is logged, it stays null.
        /// </summary>
        Dallas18B25 MyDallas18B25;
        private DispatcherTimer dispatcherTimerTemperatureSensors;

        private DataTable _DtTemperatureSensors;

        public DataTable DtTemperatureSensors
        {
            get { return _DtTemperatureSensors; }
            set { _DtTemperatureSensors = value; }
        }


        private List<string> _Ports;

        public List<string> Ports
        {
            // Each read of Ports rescans, so the list reflects the ports at the time of the call.
            get
            {
                GetPortlist();
                return _Ports;
            }
            set { _Ports = value; }
        }

        private string _Firmware;

        public string Firmware
        {
            get { return _Firmware; }
            set { _Firmware = value; }
        }

        private string _Serial;

        public string Serial
        {
            get { return _Serial; }
            set { _Serial = value; }
        }


        public TemperatureSensorsModel()
        {
            try
            {
                MyDallas18B25 = new Dallas18B25();
                dispatcherTimerTemperatureSensors = new DispatcherTimer();
                dispatcherTimerTemperatureSensors.Tick += new EventHandler(dispatcherTimerTemperatureSensors_Tick);
                // The interval is one second; the timer only starts when Connect succeeds.
                dispatcherTimerTemperatureSensors.Interval = new TimeSpan(0, 0, 0, 1);
            }
            catch (Exception ex)
            {
                Logger.Log(LogTyp.Error, $"Exception in {ex.TargetSite?.Name}() {ex}");
            }
        }

        /// <summary>
        /// A failed Read stops the timer, and only a later successful Connect starts it again.
        /// </summary>
        private void dispatcherTimerTemperatureSensors_Tick(object sender, EventArgs e)
        {
            if (!MyDallas18B25.Read())
            {
                dispatcherTimerTemperatureSensors.Stop();
                Logger.Log(LogTyp.Error, $"Communication error. USB-Stick not available");
            }
        }

        /// <summary>
        /// The list is never empty: when the scan finds nothing or throws, it holds "Not found",
        /// and when the scan throws partway it may hold found ports followed by "Not found".
        /// </summary>
        private void GetPortlist()
        {
            try
            {
                _Ports = new List<string>();
                MyDallas18B25.Scan();

                if (MyDallas18B25.ComPortList.Count > 0)
                {
                    foreach (string item in MyDallas18B25.ComPortList)
                    {
                        _Ports.Add(item);
                    }
                }
                else
                {
                    _Ports.Add("Not found");
                }
            }
            catch
            {
                _Ports.Add("Not found");
            }
        }

        /// <summary>
        /// Nothing changes when the device Connect returns false. On success, the device's table is
        /// added to DsDataForRecord, which Disconnect undoes.
        /// </summary>
        public void Connect(string port, bool connect)
        {
            if (MyDallas18B25.Connect(port, connect))
            {
                Serial = MyDallas18B25.Serial;
                Firmware = MyDallas18B25.Firmware;
                DtTemperatureSensors = MyDallas18B25.dt_1wire;
                GlobalVars.DsDataForRecord.Tables.Add(DtTemperatureSensors);
                dispatcherTimerTemperatureSensors.Start();
            }
        }

        public void Disconnect()
        {
            // The table leaves DsDataForRecord, so that the next Connect can add the new one.
            if (GlobalVars.DsDataForRecord.Tables.Contains(GlobalVars.TABLE_NAME.TemperatureSensors))
            {
                GlobalVars.DsDataForRecord.Tables.Remove(GlobalVars.TABLE_NAME.TemperatureSensors);
            }
            // An empty port name with false is the call used here to close the device connection.
            MyDallas18B25.Connect("", false);
            dispatcherTimerTemperatureSensors.Stop();
        }
    }
}
