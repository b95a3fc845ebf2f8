/*
 * Exposes SUPS readings as plain get/set properties: capacitor values, serial, date, hardware
 * revision, an active counter, temperatures, capacitor data and a lifetime value. The constructor,
 * Read and ReadDynamicValues have empty bodies, and the BiosAPI.SUPSServiceGroup field is not
 * assigned in this class. Every property therefore keeps its default (0 for the doubles, null for
 * the strings) until a caller sets it.
 */
using elvoTor.Constants;
using System.Management;

namespace elvoTor.Models
{
    public class SupsModel
    {
        /// <summary>
        /// Not assigned anywhere in this class, so it stays null here.
        /// </summary>
        BiosAPI.SUPSServiceGroup mySups;

        /// <summary>
        /// The setter stores any double as given, with no range check against the four capacitor
        /// values.
        /// </summary>
        private double _PbCapacitorMaxValue;
        public double PbCapacitorMaxValue
        {
            get { return _PbCapacitorMaxValue; }
            set { _PbCapacitorMaxValue = value; }
        }

        private double _PbCapacitor1Value;
        public double PbCapacitor1Value
        {
            get { return _PbCapacitor1Value; }
            set { _PbCapacitor1Value = value; }
        }

        private double _PbCapacitor2Value;
        public double PbCapacitor2Value
        {
            get { return _PbCapacitor2Value; }
            set { _PbCapacitor2Value = value; }
        }

        private double _PbCapacitor3Value;
        public double PbCapacitor3Value
        {
            get { return _PbCapacitor3Value; }
            set { _PbCapacitor3Value = value; }
        }

        private double _PbCapacitor4Value;
        public double PbCapacitor4Value
        {
            get { return _PbCapacitor4Value; }
            set { _PbCapacitor4Value = value; }
        }

        /// <summary>
        /// Text properties hold whatever string a caller assigns; no parsing or formatting happens
        /// in this class.
        /// </summary>
        private string _Serial;
        public string Serial
        {
            get { return _Serial; }
            set { _Serial = value; }
        }

        private string _Date;
        public string Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        private string _HWRevision;
        public string HWRevision
        {
            get { return _HWRevision; }
            set { _HWRevision = value; }
        }

        private string _ActiveCounter;
        public string ActiveCounter
        {
            get { return _ActiveCounter; }
            set { _ActiveCounter = value; }
        }

        private string _MinTemp;
        public string MinTemp
        {
            get { return _MinTemp; }
            set { _MinTemp = value; }
        }

        private string _MaxTemp;
        public string MaxTemp
        {
            get { return _MaxTemp; }
            set { _MaxTemp = value; }
        }

        private string _Temperature;
        public string Temperature
        {
            get { return _Temperature; }
            set { _Temperature = value; }
        }

        private string _CapacitorManufacturer;
        public string CapacitorManufacturer
        {
            get { return _CapacitorManufacturer; }
            set { _CapacitorManufacturer = value; }
        }

        private string _NominalVoltage;
        public string NominalVoltage
        {
            get { return _NominalVoltage; }
            set { _NominalVoltage = value; }
        }

        private string _NominalCapacity;
        public string NominalCapacity
        {
            get { return _NominalCapacity; }
            set { _NominalCapacity = value; }
        }

        /// <summary>
        /// Defaults to 0 until set; no value here is derived from the capacitor properties.
        /// </summary>
        private double _CircularProgressLifeTimeValue;
        public double CircularProgressLifeTimeValue
        {
            get { return _CircularProgressLifeTimeValue; }
            set { _CircularProgressLifeTimeValue = value; }
        }

        public SupsModel()
        {

        }

        /// <summary>
        /// Empty body: calling it changes none of the properties.
        /// </summary>
        public void Read()
        {
        }

        /// <summary>
        /// Empty body, like Read, so it refreshes nothing.
        /// </summary>
        public void ReadDynamicValues()
        {
        }
    }
}
