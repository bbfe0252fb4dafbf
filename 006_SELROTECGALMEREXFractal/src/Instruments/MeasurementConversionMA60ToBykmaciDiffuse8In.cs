/*
 * Converts a measurement whose runtime type is MA60Measurement into a plain Measurement with
 * BYK-mac i diffuse/8 in geometries, which Conversions computes from the typed MA60 geometries and
 * the gloss value. Any other input, including null, throws ArgumentException.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionMA60ToBykmaciDiffuse8In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            MA60Measurement? ma60Measurement = sourceMeasurement as MA60Measurement;
            if (!(sourceMeasurement is MA60Measurement))
                throw new System.ArgumentException("Source measurement is not MA60");

            var geometries = Conversions.ToBYKmaciDiffuse8In(new MA60<R>(ma60Measurement.Geometries), gloss);

            // Name, instrument id and calibrated flag are copied from the source; only the
            // instrument type and geometries change.
            return new Data.Measurement(sourceMeasurement.Name, new BYKmaciDiffuse8InFactory().ToString(), sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, geometries);

        }
    }
}
