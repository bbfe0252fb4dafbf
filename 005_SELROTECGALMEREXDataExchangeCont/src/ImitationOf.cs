using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that describes a color an imitation is made for
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class ImitationOf
    {
        /// <summary>
        /// The imitation quality of this imitation
        /// </summary>
        [DataMember]
        public ImitationQuality ImitationQuality { get; set; }

        /// <summary>
        /// Color code for this imitation
        /// </summary>
        [DataMember]
        public string FenbelixCode { get; set; }

        /// <summary>
        /// Instance number of this imitation
        /// </summary>
        [DataMember]
        public string InstanceNumber { get; set; }

        /// <summary>
        /// Variant suffix of this imitation
        /// </summary>
        [DataMember]
        public string VariantSuffix { get; set; }

        /// <summary>
        /// Owner that owns this imitation
        /// </summary>
        [DataMember]
        public Owner Owner { get; set; }

        /// <summary>
        /// First used time of this imitation
        /// </summary>
        [DataMember]
        public DateTime FirstUsed { get; set; }

        /// <summary>
        /// Last used time of this imitation
        /// </summary>
        [DataMember]
        public DateTime LastUsed { get; set; }
    }
}
