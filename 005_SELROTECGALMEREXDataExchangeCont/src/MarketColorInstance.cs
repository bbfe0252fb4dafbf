using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// Class that represents an MarketColorInstance object in memory
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class MarketColorInstance
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MarketColorInstance" /> class
        /// </summary>
        public MarketColorInstance(string fenbelixCode, System.Guid marketColorInstanceID, int instanceNr, MarketColorInstanceType instanceType, Owner owner, Color color)
        {
            // Measurement is not assigned here; it is read through Color.
            FenbelixCode = fenbelixCode;
            MarketColorInstanceID = marketColorInstanceID;
            InstanceNr = instanceNr;
            Owner = owner;
            InstanceType = instanceType;
            Color = color;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MarketColorInstance" /> class
        /// </summary>
        [Obsolete("Measurement is deprecated, please use Color instead.")]
        public MarketColorInstance(string fenbelixCode, System.Guid marketColorInstanceID, int instanceNr, MarketColorInstanceType instanceType, Owner owner, Measurement measurement)
        {
            // Routes the measurement through the Measurement setter, which creates Color when it
            // is missing. Owner and InstanceType are set first, which has no effect on the
            // outcome.
            FenbelixCode = fenbelixCode;
            MarketColorInstanceID = marketColorInstanceID;
            InstanceNr = instanceNr;
            Owner = owner;
            InstanceType = instanceType;
            Measurement = measurement;
        }


        /// <summary>
        /// Leaves Color null, so the obsolete Measurement getter returns null until Color is set.
        /// </summary>
        public MarketColorInstance()
        {
        }

        /// <summary>
        /// The MarketColorInstance we're referring to in this object
        /// </summary>
        [DataMember]
        public System.Guid MarketColorInstanceID { get; set; }

        /// <summary>
        /// The color code that represents this MarketColorInstance
        /// </summary>
        [DataMember]
        public string FenbelixCode { get; set; }

        /// <summary>
        /// The instance nr that represents this MarketColorInstance
        /// </summary>
        [DataMember]
        public int InstanceNr { get; set; }

        /// <summary>
        /// The brand in combination with the product that represents this MarketColorInstance
        /// </summary>
        [DataMember]
        public Owner Owner { get; set; }

        /// <summary>
        /// The measurement of this MarketColorInstance
        /// </summary>
        [Obsolete("Measurement is deprecated, please use Color instead.")]
        public Measurement Measurement
        {
            // Not a DataMember, so on the wire only Color carries the data. This getter returns
            // the first measurement, or null when Color or its list is null or empty.
            get
            {
                if (Color != null && Color.Measurements != null && Color.Measurements.Any())
                {
                    return Color.Measurements.First();
                }
                return null;
            }
            set
            {
                // A null value is not guarded and throws when Color is null, because
                // measurement.Name is read.
                Measurement measurement = value;
                if (Color == null)
                {
                    // When Color is missing, it is created with the measurement's name and
                    // Guid.Empty as its ID.
                    Color = new Color(measurement.Name, Guid.Empty, null);
                }
                // Replaces the whole list, so any other measurements already on Color are dropped.
                Color.Measurements = new List<Measurement>() { measurement };
            }
        }

        /// <summary>
        /// The type of this MarketColorInstance
        /// </summary>
        [DataMember]
        public MarketColorInstanceType InstanceType { get; set; }
        
        /// <summary>
        /// The Color associated with this MarketColorInstance.
        /// </summary>
        [DataMember]
        public Color Color { get; set; }

    }
}
