using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a productionSite entity in the database
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class ProductionSite
    {
        /// <summary>
        /// Name is the only member, so it alone identifies the site on the wire.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}
