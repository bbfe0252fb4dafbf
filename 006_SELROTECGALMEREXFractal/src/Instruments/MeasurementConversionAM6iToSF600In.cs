/*
 * Converts an AM6i measurement to SF600 geometry with the gloss value and always pairs it with the
 * factory's default aperture.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToSF600In : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            // Null and non-AM6i sources both throw here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i");

            var dc800 = Conversions.ToSF600In(new AM6i<R>(measurement.Geometries), gloss);
            return new SF600InMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new SF600In<R>(dc800), SF600InFactory.DefaultAperture);
        }
    }
}
