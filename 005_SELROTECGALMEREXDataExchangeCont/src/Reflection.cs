using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents Reflection within the colormeter/instrumentation
    /// </summary>
    [DataContract]
    [DebuggerDisplay("{Value}", Name = "[{WaveLength} nm]")]
    public class Reflection
    {
        /// <summary>
        /// The Wavelength
        /// </summary>
        [DataMember(Order = 1)]
        [XmlAttribute]
        public int wl;

        /// <summary>
        /// The Reflectionvalue
        /// </summary>
        [DataMember(Order = 2)]
        [XmlAttribute]
        public double rv;

        /// <summary>
        /// Initializes a new instance of the <see cref="Reflection" /> class
        /// </summary>
        public Reflection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Reflection" /> class
        /// </summary>
        /// <param name="waveLength">The wavelength</param>
        /// <param name="reflectionValue">The reflection value</param>
        public Reflection(int waveLength, double reflectionValue)
        {
            // The fields wl and rv are what get serialized: DataMember Order 1 then 2, and XML
            // attributes. The properties only wrap them.
            this.wl = waveLength;
            this.rv = reflectionValue;
        }

        /// <summary>
        ///Wavelength
        /// </summary>
        [XmlIgnore]
        public int WaveLength
        {
            // XmlIgnore keeps XmlSerializer from writing the wavelength twice, once from the field
            // and once from this property.
            get { return this.wl; }
            set { this.wl = value; }
        }

        /// <summary>
        /// The Reflectionvalue
        /// </summary>
        [XmlIgnore]
        public double Value
        {
            get { return this.rv; }
            set { this.rv = value; }
        }
    }
}
