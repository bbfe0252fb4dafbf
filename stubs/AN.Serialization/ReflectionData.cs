// Stand-in for the maker's serialization library (AN.Serialization.Measurement): one reflectance
// spectrum at one measuring angle, and one gloss reading. Only the members the Variable driver and
// web client use.
namespace AN.Serialization.Measurement
{
    public class ReflectionData
    {
        /// <summary>Measuring angle in degrees.</summary>
        public int Angle { get; set; }

        /// <summary>Reflectance values, one per wavelength point.</summary>
        public double[] Values { get; set; }
    }

    public class GlossInfo
    {
        public int Angle { get; set; }
        public double Value { get; set; }
    }
}
