using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// Summary data of a measurement
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class MeasurementData
    {
        /// <summary>
        /// The name of the measurement
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The id of the measurement
        /// </summary>
        [DataMember]
        public Guid MeasurementId { get; set; }

        /// <summary>
        /// The id of the instrument
        /// </summary>
        [DataMember]
        public string InstrumentId { get; set; }

        /// <summary>
        /// the type of the instrument
        /// </summary>
        [DataMember]
        public string InstrumentType { get; set; }
    }
}
