using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts AutomatchicVision readings to Selvera 800 and always uses the factory's default
    /// aperture. Any other source type throws.
    /// </summary>
    public class MeasurementConversionAutomatchicVisionToSelvera800In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AutomatchicVisionMeasurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AutomatchicVision");

            var dc800 = Conversions.ToSelvera800In(new AutomatchicVision<R>(measurement.Geometries), gloss);
            return new Selvera800InMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new Selvera800In<R>(dc800), Selvera800InFactory.DefaultAperture);
        }
    }
}
