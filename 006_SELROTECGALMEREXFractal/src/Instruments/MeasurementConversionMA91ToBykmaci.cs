/*
 * Converts a measurement whose runtime type is MA91Measurement into a plain Measurement with
 * BYK-mac i geometries, which Conversions computes from the typed MA91 geometries and the gloss
 * value. Any other input, including null, throws ArgumentException.
 */
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionMA91ToBykmaci : IMeasurementConversion
    {
        public Measurement Convert(Measurement sourceMeasurement, double gloss)
        {
            MA91Measurement? ma91Measurement = sourceMeasurement as MA91Measurement;
            if (!(sourceMeasurement is MA91Measurement))
                throw new System.ArgumentException("Source measurement is not MA91");

            var geometries = Conversions.ToBYKmaci(new MA91<R>(ma91Measurement.Geometries), gloss);

            // The instrument type is formatted to "BYK-mac i level". Name, instrument id and
            // calibrated flag carry over unchanged.
            return new Measurement(sourceMeasurement.Name, string.Format("{0} level", "BYK-mac i"), sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, geometries);

        }
    }
}
