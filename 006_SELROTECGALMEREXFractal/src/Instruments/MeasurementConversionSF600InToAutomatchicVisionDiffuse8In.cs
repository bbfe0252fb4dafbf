/*
 * Turns an SF600InMeasurement into an Automatchic Vision diffuse/8 in measurement. Conversions
 * computes the target geometries from the typed SF600 In geometries and the gloss value, then the
 * target factory builds the result. Any other input, including null, throws ArgumentException.
 */
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionSF600InToAutomatchicVisionDiffuse8In : IMeasurementConversion
    {
        public Measurement Convert(Measurement sourceMeasurement, double gloss)
        {
            if (sourceMeasurement is not SF600InMeasurement SF600InMeasurement)
                throw new System.ArgumentException("Source measurement is not a SF600InMeasurement");

            var geometries = Conversions.ToAutomatchicVisionDiffuse8In(new SF600In<R>(SF600InMeasurement.Geometries), gloss);

            // The result comes from the factory's CreateMeasurement. Only name, instrument id and
            // calibrated flag are taken from the source.
            return (new AutomatchicVisionDiffuse8InFactory()).CreateMeasurement
                    (SF600InMeasurement.Name,
                     SF600InMeasurement.InstrumentId,
                     SF600InMeasurement.Calibrated,
                     geometries);
        }
    }
}
