using System;
using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a Formula Layer
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class FormulaComponent
    {
        /// <summary>
        /// the MaterialCode of the Toner
        /// </summary>
        [DataMember]
        public string TonerName { get; set; }

        /// <summary>
        /// the concentration of the Toner in ppm
        /// </summary>
        [DataMember]
        public double Concentration { get; set; }

        /// <summary>
        /// the sequence number of the toner in the formula
        /// </summary>
        [DataMember]
        public int SequenceNumber { get; set; }
    }
}
