/*
 * Groups a radar method's identifier and description with optional upper limits and a list of
 * layer types. Both constructors create an empty Layers list first, so a newly constructed method
 * can take layers at once without a null check. ToString returns the description, so the method
 * shows as that text wherever it is converted to a string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a radar method with its layer types
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class RadarMethod
    {
        [DataMember]
        public Guid RadarMethodId { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Each maximum is nullable, and null means no limit value was given.
        /// </summary>
        [DataMember]
        public double? MaxPermittivity { get; set; }

        [DataMember]
        public double? MaxTransmission { get; set; }

        [DataMember]
        public double? MaxLossTangent { get; set; }

        [DataMember]
        public double? MaxMetallicPvc { get; set; }

        [DataMember]
        public List<RadarMeasurementLayerType> Layers { get; set; } 

        public RadarMethod()
        {
            Layers = new List<RadarMeasurementLayerType>();
        }

        public RadarMethod(Guid radarMethodId, string description,
                            double? maxPermittivity, double? maxTransmission, double? maxlossTangent,
                            double? maxMetallicPvc)
        {
            Layers = new List<RadarMeasurementLayerType>();
            RadarMethodId = radarMethodId;
            Description = description;
            MaxPermittivity = maxPermittivity;
            MaxTransmission = maxTransmission;
            MaxLossTangent = maxlossTangent;
            MaxMetallicPvc = maxMetallicPvc;
        }

        public override string ToString()
        {
            // Returns null when Description was never set, because no fallback text is supplied.
            return Description;
        }
    }
}
