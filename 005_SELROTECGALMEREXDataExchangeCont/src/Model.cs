using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a Model
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Model
    {
        /// <summary>
        /// The Brand
        /// </summary>
        [DataMember]
        public Brand Brand { get; set; }

        /// <summary>
        /// The model name
        /// </summary>
        [DataMember]
        public string ModelName { get; set; }
    }
}
