using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a Measurement that is used for a MarketColorInstance
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Measurement
    {
        /// <summary>
        /// the additional properties of the measurement
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<ContractsKeyValuePair<string, object>> Tags;

        /// <summary>
        /// The name of the measurement
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The ID of the measurement
        /// </summary>
        [DataMember]
        public Guid MeasurementID { get; set; }

        /// <summary>
        /// The cell of the measurement
        /// </summary>
        [DataMember]
        public Cell MarketColorProduction { get; set; }

        /// <summary>
        /// The Measurement's Datetime
        /// </summary>
        [DataMember]
        public DateTime MeasurementDate { get; set; }

        /// <summary>
        /// The measurements' instrument
        /// </summary>
        [DataMember]
        public InstrumentInfo InstrumentInfo { get; set; }

        /// <summary>
        /// ReflectionValues of the measuremnts geometry
        /// </summary>
        [DataMember]
        public List<ReflectionValues> Geometry { get; set; }

        /// <summary>
        /// TextureInfo of the measurements TextureInfo
        /// </summary>
        [DataMember]
        public TextureInfo Texture { get; set; }
        
        /// <summary>
        /// TextureInfo of the iMeasurements TextureInfo
        /// </summary>
        [DataMember]
        public ITextureInfo ITexture { get; set; }

        /// <summary>
        /// the Purpose of a measurement
        /// </summary>
        [DataMember]
        public string Purpose { get; set; }

        /// <summary>
        /// The colortype of the measurement
        /// </summary>
        [DataMember]
        public PhysicalModel ColorType { get; set; }

        /// <summary>
        /// The creator of the measurement
        /// </summary>
        [DataMember]
        public string Creator { get; set; }

        /// <summary>
        /// Id of the client. 
        /// </summary>
        [DataMember]
        public int ClientId { get; set; }
    }
}
