/*
 * Converts a measurement whose runtime type is MA91Measurement into a plain Measurement with
 * BYK-mac i diffuse/8 in geometries, which Conversions computes from the typed MA91 geometries and
 * the gloss value. Any other input, including null, throws ArgumentException.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionMA91ToBykmaciDiffuse8In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            MA91Measurement? ma91Measurement = sourceMeasurement as MA91Measurement;
            if (!(sourceMeasurement is MA91Measurement))
                throw new System.ArgumentException("Source measurement is not MA91");

            var geometries = Conversions.ToBYKmaciDiffuse8In(new MA91<R>(ma91Measurement.Geometries), gloss);
            
            // The instrument type is taken from a fresh BYKmaciDiffuse8InFactory's ToString. Name,
            // instrument id and calibrated flag are copied from the source.
            return new Data.Measurement(sourceMeasurement.Name, new BYKmaciDiffuse8InFactory().ToString(), sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, geometries);

        }
    }
}
