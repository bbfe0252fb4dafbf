using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents ReflectionValues within the colormeter/instrumentation
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class ReflectionValues
    {
        /// <summary>
        /// a constructor
        /// </summary>
        public ReflectionValues()
        {
        }

        /// <summary>
        /// The illuminantAngle
        /// </summary>
        [DataMember]
        public int IlluminantAngle { get; set; }

        /// <summary>
        /// The observerAngle
        /// </summary>
        [DataMember]
        public int ObserverAngle { get; set; }

        /// <summary>
        /// The azimuthAngle
        /// </summary>
        [DataMember]
        public int AzimuthAngle { get; set; }

        /// <summary>
        /// The resultingAngle
        /// </summary>
        [IgnoreDataMember]
        public int ResultingAngle
        {
            // A sum of the three angles, for example 45 + 15 + 0 = 60. Different geometries can
            // therefore give the same value. It is not serialized.
            get { return this.IlluminantAngle + this.ObserverAngle + this.AzimuthAngle; }
        }

        /// <summary>
        /// The list of Reflection values
        /// </summary>
        [DataMember]
        public List<Reflection> Values { get; set; }

        /// <summary>
        /// a constructor
        /// </summary>
        public ReflectionValues(List<Reflection> values, int illuminantAngle, int observerAngle, int azimuthAngle)
        {
            // The list is stored by reference and may be null.
            Values = values;
            IlluminantAngle = illuminantAngle;
            ObserverAngle = observerAngle;
            AzimuthAngle = azimuthAngle;
        }
    }
}
