using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents an Imitation
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Imitation
    {
        /// <summary>
        /// The ID of the imitation
        /// </summary>
        [DataMember]
        public Guid ImitationID { get; set; }

        /// <summary>
        /// The version of the imitation
        /// </summary>
        [DataMember]
        public string ColorImitationVersionNr { get; set; }

        /// <summary>
        /// the product number of the imitation
        /// </summary>
        [DataMember]
        public int ProductNumber { get; set; }

        /// <summary>
        /// dictionary of all formulas for all layers.
        /// </summary>
        [DataMember]
        public Dictionary<int, List<FormulaComponent>> FormulaLayer { get; set; }

        /// <summary>
        /// the measurement corresponding to the imitation
        /// </summary>
        [DataMember]
        public Measurement Measurement { get; set; }

        /// <summary>
        /// the colors this imitation is an imitation of
        /// </summary>
        [DataMember]
        public List<ImitationOf> ImitationOf { get; set; }

        /// <summary>
        /// the formula type of the imitation
        /// </summary>
        [DataMember]
        public PhysicalModel FormulaType { get; set; }

        /// <summary>
        /// visual coarseness
        /// </summary>
        [DataMember]
        public int? VisualCoarseness{ get; set; }

        /// <summary>
        /// the colorprimer which is used for this imitation
        /// </summary>
        [DataMember]
        public string ColorPrimer { get; set; }
    }
}
