using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converts AM6i readings to the Selvera 800 geometry and always uses the factory's default
    /// aperture.
    /// </summary>
    public class MeasurementConversionAM6iToSelvera800In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i");

            var dc800 = Conversions.ToSelvera800In(new AM6i<R>(measurement.Geometries), gloss);
            return new Selvera800InMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new Selvera800In<R>(dc800), Selvera800InFactory.DefaultAperture);
        }
    }
}
