/*
 * Converts an AM6i measurement to Teleflash with the gloss value, keeping name, instrument ID and
 * calibration flag.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToTeleflash : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            // A null source also fails the cast and throws here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i", "sourceMeasurement");
            
            return new TeleFlashMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, Conversions.ToTeleflash(new AM6i<R>(sourceMeasurement.Geometries), gloss));
        }
    }
}
