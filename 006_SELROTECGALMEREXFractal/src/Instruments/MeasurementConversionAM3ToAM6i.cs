/*
 * Turns an AM3 measurement into a plain measurement of instrument type "AM6i level" with converted
 * geometries; the gloss argument is not used.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM3ToAM6i : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM3Measurement;
            // A null source also fails the cast and throws here.
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM3", "sourceMeasurement");

            var am6iLevelGeometries = Conversions.ToAM6iLevel(new AM3<R>(measurement.Geometries));
            // The format call always yields the type string "AM6i level".
            return new Data.Measurement(sourceMeasurement.Name, string.Format("{0} level", "AM6i"), sourceMeasurement.InstrumentId, sourceMeasurement.Calibrated, am6iLevelGeometries);
        }
    }
}
