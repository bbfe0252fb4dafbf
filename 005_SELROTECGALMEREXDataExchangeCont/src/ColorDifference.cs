using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// Holds the 3 calculated difference values to be used when a measurement is compared to an imitation
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class ColorDifference
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorDifference" /> class
        /// </summary>
        public ColorDifference(double colorDifferenceD65, double colorDifferenceA, double colorDifferenceF11)
        {
            // The three values are set only here; the private setters keep them fixed after
            // construction apart from deserialization.
            this.ColorDiff_D65 = colorDifferenceD65;
            this.ColorDiff_A = colorDifferenceA;
            this.ColorDiff_F11 = colorDifferenceF11;
        }

        /// <summary>
        /// Color Difference for D65 Illuminant
        /// </summary>
        [DataMember]
        public double ColorDiff_D65 { get; private set; }

        /// <summary>
        /// Color Difference for A Illuminant
        /// </summary>
        [DataMember]
        public double ColorDiff_A { get; private set; }

        /// <summary>
        /// Color Difference for F11 Illuminant
        /// </summary>
        [DataMember]
        public double ColorDiff_F11 { get; private set; }
    }
}
