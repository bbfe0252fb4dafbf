using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a Owner of a MarketColorInstance
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Owner
    {
        /// <summary>
        /// brandType defaults to an empty string rather than null. OwnerID stays Guid.Empty with
        /// this constructor.
        /// </summary>
        public Owner(string ownerType, string ownerName, string brandType = "")
        {
            OwnerType = ownerType;
            OwnerName = ownerName;
            BrandType = brandType;
        }

        /// <summary>
        /// Same as the constructor above, but also sets OwnerID.
        /// </summary>
        public Owner(string ownerType, string ownerName, Guid ownerId, string brandType = "")
        {
            OwnerType = ownerType;
            OwnerName = ownerName;
            OwnerID = ownerId;
            BrandType = brandType;
        }

        /// <summary>
        /// Parameterless constructor leaves every member at its default, with OwnerID as Guid.Empty
        /// and the strings null.
        /// </summary>
        public Owner()
        {
        }

        /// <summary>
        /// The ownerID of the owner
        /// </summary>
        [DataMember]
        public Guid OwnerID { get; set; }

        /// <summary>
        /// The ownerType as a string
        /// </summary>
        [DataMember]
        public string OwnerType { get; set; }

        /// <summary>
        /// The ownerName as a string
        /// </summary>
        [DataMember]
        public string OwnerName { get; set; }

        /// <summary>
        /// The Brandtype that this owner's brand covers
        /// </summary>
        [DataMember]
        public string BrandType { get; set; }
    }
}
