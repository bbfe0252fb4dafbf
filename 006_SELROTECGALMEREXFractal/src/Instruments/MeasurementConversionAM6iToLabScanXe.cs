/*
 * Converts an AM6i measurement to LabScan XE with the gloss value, keeping name, instrument ID and
 * calibration flag.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToLabScanXe : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            // A null source also fails the cast and throws here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i", "sourceMeasurement");
            
            return new LabScanXeMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, Conversions.ToLabScanXe(new AM6i<R>(sourceMeasurement.Geometries), gloss));
        }
    }
}
