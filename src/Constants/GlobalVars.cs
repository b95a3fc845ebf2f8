/*
 * Holds process-wide shared state as static properties, plus string constants for table names and
 * board image locations. Each property is a plain get and set over a static field, so an
 * assignment anywhere changes the value for every reader, with no locking or change notification.
 * TemperatureUnit starts as "°C" and TimeValue at zero; the other properties start null until some
 * caller assigns them.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Data;

namespace elvoTor.Constants
{
    public class GlobalVars
    {
        /// <summary>
        /// Groups table names as constants so every use shares one spelling; the struct holds no
        /// instance data.
        /// </summary>
        public struct TABLE_NAME
        {
            public const string HardwareMonitor = "HardwareMonitor";
            public const string Sups = "Sups";
            public const string TemperatureSensors = "TemperatureSensors";
            public const string PowerSupply = "PowerSupply";
            public const string BoardInfo = "BoardInfo";
        }

        /// <summary>
        /// The siteoforigin pack URI resolves against the application's launch folder on disk
        /// rather than embedded resources; the next two constants give that folder as a pack prefix
        /// and as a relative path.
        /// </summary>
        public const string NoNameBoardImage = @"pack://siteoforigin:,,,/Resources/BoardImages/NoNameBoard.jpg";
        public const string BoardImagesResourcesFullPath = @"pack://siteoforigin:,,,/Resources/BoardImages/";
        public const string BoardImagesResourcesPath = @"Resources/BoardImages/";
        //exceptions
        public const string CA1900_0060_Stick = "CA1900-0060.jpg";

        private static IEventAggregator _EventAggregator;
        public static IEventAggregator EventAggregator { get { return _EventAggregator; } set { _EventAggregator = value; } }

        private static DataSet _DsDataForRecord;
        public static DataSet DsDataForRecord { get { return _DsDataForRecord; } set { _DsDataForRecord = value; } }

        private static string _TemperatureUnit = "°C";
        public static string TemperatureUnit { get { return _TemperatureUnit; } set { _TemperatureUnit = value; } }

        /// <summary>
        /// Starts null, so a list must be assigned before anything is added.
        /// </summary>
        private static List<string> _Log;
        public static List<string> Log { get { return _Log; } set { _Log = value; } }

        private static string _TimeUnit;
        public static string TimeUnit { get { return _TimeUnit; } set { _TimeUnit = value; } }

        /// <summary>
        /// Backing field for TimeValue; the default is zero until a value is set.
        /// </summary>
        private static Int32 _Timevalue;
        public static int TimeValue { get { return _Timevalue; } set { _Timevalue = value; } }

        private static string _RecordPath;
        public static string RecordPath { get { return _RecordPath; } set { _RecordPath = value; } }

        private static string _RecordFileName;
        public static string RecordFileName { get { return _RecordFileName; } set { _RecordFileName = value; } }
    }
}
