/*
 * Declares Prism event types nested by feature area, so publishers and subscribers reach each one
 * through the aggregator by its type, e.g. GetEvent<Events.CsvExportEvents.SUPSMonitoringOnOff>().
 * The outer class has no access modifier, so it is internal to this assembly.
 */
using Prism.Events;

namespace elvoTor.Events
{
    class Events
    {
        #region Bootstrapper Events
        public class BootstrapperEvents
        {
            /// <summary>
            /// A PubSubEvent with no payload: subscribers receive only the signal itself.
            /// </summary>
            public class ShutdownApplicationEvent : PubSubEvent { }
        }
        #endregion

        #region Board info Events
        public class BoardInfoEvents
        {
            public class UpdateInfoEvent : PubSubEvent { }
           
        }
        #endregion

        #region HardwareMonitor Events
        public class HardwareMonitorEvents
        {
        }
        #endregion

        #region TemperatureSensorsEvents Events
        public class TemperatureSensorsEvents
        {
        }
        #endregion

        #region Csv Export Event
        public class CsvExportEvents
        {
            /// <summary>
            /// Each of these carries a single bool in EventMessage&lt;bool&gt;.Msg1.
            /// </summary>
            public class TemperatureSensorsMonitoringOnOff : PubSubEvent<EventMessage<bool>> { }
            public class HardwareSensorsMonitoringOnOff : PubSubEvent<EventMessage<bool>> { }
            public class SUPSMonitoringOnOff : PubSubEvent<EventMessage<bool>> { }
            public class PowerSupplyMonitoringOnOff : PubSubEvent<EventMessage<bool>> { }
        }
        #endregion Csv Export Event
    }
}
