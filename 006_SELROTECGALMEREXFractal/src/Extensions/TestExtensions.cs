/*
 * Provides extension methods that fill a spectrophotometer type with random reflectance data. For
 * each geometry the instrument enumerates, one random R curve is generated within a value range
 * and wildness, and all curves are passed to the instrument's CreateMeasurement as a single
 * measurement.
 */
namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    using SELROTEC.GALMEREX.Fractal.Data;

    public static class TestExtensions
    {
        public static Measurement CreateRandomMeasurement(this SpectrophotometerType instrument)
        {
            // Defaults to values from 0.0 to 2.0 with wildness 5.
            return CreateRandomMeasurement(instrument, 0.0, 2.0, 5);
        }

        public static Measurement CreateRandomMeasurement(this SpectrophotometerType instrument, double min, double max, int wildness)
        {
            if (instrument == null)
            {
                throw new System.ArgumentNullException("instrument", "Instrumnet should not be null");
            }

            var data = new Geometries<R>();
            foreach (var geometry in instrument)
            {
                // Each random curve is built for that geometry's value and uses
                // R.DefaultGlossCorrection, and it is stored under the geometry's key.
                data.Add(geometry.Key, R.CreateRandom(R.DefaultGlossCorrection, geometry.Value, min, max, wildness));
            }

            return instrument.CreateMeasurement("Random", "Random", true, data, null, null);
        }
    }
}
