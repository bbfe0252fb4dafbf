/*
 * Describes a radar layer type through its identifier, name, description object, optional layer
 * number, thickness, permittivity, loss tangent and a calculated flag. Every member is a
 * serialized data member. The full constructor sets all eight members in one step, while the empty
 * constructor leaves each member at its default value.
 */
using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a measurement layerType
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class RadarMeasurementLayerType
    {
        [DataMember]
        public Guid RadarMeasurementLayerTypeId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public RadarMeasurementLayerDescription Description { get; set; }

        /// <summary>
        /// This is nullable, unlike the int layer number on RadarMeasurementLayer, so a layer type
        /// can exist without a fixed position.
        /// </summary>
        [DataMember]
        public int? LayerNr { get; set; }

        [DataMember]
        public double Thickness { get; set; }

        [DataMember]
        public double Permittivity { get; set; }

        [DataMember]
        public double LossTangent { get; set; }

        [DataMember]
        public bool IsCalculated { get; set; }

        // ReSharper disable once EmptyConstructor
        public RadarMeasurementLayerType()
        {
        }

        public RadarMeasurementLayerType(Guid radarMeasurementLayerTypeId, string name,
                            RadarMeasurementLayerDescription description, int? layerNr,
                            double thickness, double permittivity, double lossTangent,
                            bool isCalculated)
        {
            RadarMeasurementLayerTypeId = radarMeasurementLayerTypeId;
            Name = name;
            Description = description;
            LayerNr = layerNr;
            Thickness = thickness;
            Permittivity = permittivity;
            LossTangent = lossTangent;
            IsCalculated = isCalculated;
        }
    }
}
