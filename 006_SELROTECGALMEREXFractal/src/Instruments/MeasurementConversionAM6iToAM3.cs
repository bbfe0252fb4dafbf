/*
 * Builds an AM3 measurement from the AM6i geometries at aspecular angles 25, 45 and 110; the other
 * geometries and the gloss argument are not used.
 */
using System;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToAM3 : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i");

            // Single throws if an angle is missing or appears more than once; for example, an AM6i
            // with two 45° geometries fails here.
            var geos = new Geometries<R>
                {
                    {AM3Factory.Geo25, measurement.Geometries.Single(x => x.Key.AspecularAngle == 25).Value},
                    {AM3Factory.Geo45, measurement.Geometries.Single(x => x.Key.AspecularAngle == 45).Value},
                    {AM3Factory.Geo110, measurement.Geometries.Single(x => x.Key.AspecularAngle == 110).Value}
                };
            // Name, instrument ID and calibration flag come from the source measurement.
            return new AM3Measurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new AM3<R>(geos));
        }
    }
}
