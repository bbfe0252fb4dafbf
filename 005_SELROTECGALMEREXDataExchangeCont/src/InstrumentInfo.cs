using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a Instrument that is used for a Measurement
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class InstrumentInfo
    {
        /// <summary>
        /// The serial number of the instrument
        /// </summary>
        [DataMember]
        public string SerialNo { get; set; }

        /// <summary>
        /// The type of the instrument
        /// </summary>
        [DataMember]
        public string InstrumentType { get; set; }

        /// <summary>
        /// the additional properties of the instrument
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<ContractsKeyValuePair<string, object>> Tags;

        /// <summary>
        /// the body temperature of the instrument
        /// </summary>
        [DataMember]
        public Nullable<float> BodyTemperature { get; set; }

        /// <summary>
        /// the Driver version of the instrument
        /// </summary>
        [DataMember]
        public string DriverVersions { get; set; }

        /// <summary>
        /// the DateTime the instrument was last calibrated
        /// </summary>
        [DataMember]
        public Nullable<DateTime> LastCalibrated { get; set; }

        /// <summary>
        /// A Boolean to see if the place where the panel is measured is okay
        /// </summary>
        [DataMember]
        public Nullable<bool> PanelContactOkay { get; set; }

        /// <summary>
        /// the temperature of the panel
        /// </summary>
        [DataMember]
        public Nullable<float> PanelTemperature { get; set; }
    }
}
