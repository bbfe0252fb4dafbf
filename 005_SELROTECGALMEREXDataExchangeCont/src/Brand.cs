using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a brand entity in the database
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Brand
    {
        /// <summary>
        /// The brand type
        /// </summary>
        [DataMember]
        public string BrandType { get; set; }

        /// <summary>
        /// The brand name
        /// </summary>
        [DataMember]
        public string BrandName { get; set; }
    }
}
