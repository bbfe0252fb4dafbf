using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a ProductionCategory object
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class ProductionCategory
    {
        /// <summary>
        /// The Name of the category
        /// </summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>
        /// The minimum count that the category represents
        /// </summary>
        [DataMember]
        public int Minimum { get; set; }

        /// <summary>
        /// The maximum count that the category represents
        /// </summary>
        [DataMember]
        public int Maximum { get; set; }

        /// <summary>
        /// The WeightFactor that the category represents
        /// </summary>
        [DataMember]
        public int WeightFactor { get; set; }
    }
}
