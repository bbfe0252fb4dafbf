using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a Cell
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Cell
    {
        /// <summary>
        /// The cell name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The production site
        /// </summary>
        [DataMember]
        public ProductionSite Site { get; set; }

        /// <summary>
        /// The production year
        /// </summary>
        [DataMember]
        public int ProductionYear { get; set; }

        /// <summary>
        /// The model
        /// </summary>
        [DataMember]
        public Model Model { get; set; }

        /// <summary>
        /// The production category
        /// </summary>
        [DataMember]
        public ProductionCategory Category { get; set; }

        /// <summary>
        /// External ID of the cell
        /// </summary>
        [DataMember]
        public Guid ExternalId { get; set; }
    }
}
