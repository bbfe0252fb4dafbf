/*
 * Carries optional texture readings as nullable doubles, each marked for data-contract
 * serialization, so a reading that was never set stays null rather than zero.
 */
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class with Texture measurements that are results of a Texture Scan with an IPoint
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class ITextureInfo
    {
        /// <summary>
        /// Graininess and IntEmission have no angle suffix; null means no value was set.
        /// </summary>
        [DataMember]
        public double? Graininess { get; set; }
        
        [DataMember]
        public double? IntEmission { get; set; }
        
        /// <summary>
        /// Area, grade and intensity each come in three variants suffixed 15, 45 and 75, kept as
        /// separate members rather than a collection.
        /// </summary>
        [DataMember]
        public double? SparklingArea15 { get; set; }
        
        [DataMember]
        public double? SparklingArea45 { get; set; }
        
        [DataMember]
        public double? SparklingArea75 { get; set; }
        
        [DataMember]
        public double? SparklingGrade15 { get; set; }
        
        [DataMember]
        public double? SparklingGrade45 { get; set; }
        
        [DataMember]
        public double? SparklingGrade75 { get; set; }
        
        [DataMember]
        public double? SparklingIntensity15 { get; set; }

        [DataMember]
        public double? SparklingIntensity45 { get; set; }

        [DataMember]
        public double? SparklingIntensity75 { get; set; }
    }
}
