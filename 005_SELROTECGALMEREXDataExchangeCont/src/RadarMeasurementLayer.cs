using System;
using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a measurement layer (NOT formulaLayer!)
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class RadarMeasurementLayer
    {
        /// <summary>
        /// RadarMeasurementLayerId
        /// </summary>
        [DataMember]
        public Guid RadarMeasurementLayerId { get; set; }

        /// <summary>
        /// Refers to a RadarMeasurementLayerType by its ID.
        /// </summary>
        [DataMember]
        public Guid RadarMeasurementLayerTypeId { get; set; }

        /// <summary>
        /// Layer Number
        /// </summary>
        [DataMember]
        public int LayerNr { get; set; }

        /// <summary>
        /// Layer Description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Thickness of the Layer
        /// </summary>
        [DataMember]
        public double Thickness { get; set; }

        /// <summary>
        /// Permittivity of the Layer
        /// </summary>
        [DataMember]
        public double Permittivity { get; set; }

        /// <summary>
        /// Plain double, unlike the nullable limits in RadarMethod.
        /// </summary>
        [DataMember]
        public double LossTangent { get; set; }

        /// <summary>
        /// Serialized together with the layer values.
        /// </summary>
        [DataMember]
        public RadarMeasurementLayerStatus Status { get; set; }

        // ReSharper disable once EmptyConstructor
        public RadarMeasurementLayer()
        {
        }

        /// <summary>
        /// RadarMeasurementLayerId is not set here and stays Guid.Empty until it is assigned.
        /// </summary>
        public RadarMeasurementLayer(Guid radarMeasurementLayerTypeId, string description, int layerNr,
                            double thickness, double permittivity, double lossTangent,
                            RadarMeasurementLayerStatus status)
        {
            RadarMeasurementLayerTypeId = radarMeasurementLayerTypeId;
            Description = description;
            LayerNr = layerNr;
            Thickness = thickness;
            Permittivity = permittivity;
            LossTangent = lossTangent;
            Status = status;
        }
    }
}
