using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts CALLABEX readings to CALLABEX diffuse 8 with the gloss value. Any other source type throws.
    /// </summary>
    public class MeasurementConversionCALLABEXToCALLABEXDiffuse8In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as CALLABEXMeasurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not CALLABEX");

            var callabexDiffuse8In = Conversions.ToCALLABEXDiffuse8In(new CALLABEX<R>(measurement.Geometries), gloss);
            return new CALLABEXDiffuse8InFactory().CreateMeasurement(sourceMeasurement.Name, sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, callabexDiffuse8In, null, null);
        }
    }
}
