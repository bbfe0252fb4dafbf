/*
 * Rewraps AM6i geometries as BYK-mac i and copies the coarseness and glint values; the gloss
 * argument is not used.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionAM6iToBykmaci : IMeasurementConversion
    {
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as AM6iMeasurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not AM6i", "sourceMeasurement");

            // The geometries are passed through without numeric conversion; all further optional
            // values of the BYK-mac i measurement are left null.
            return new BYKmaciMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new BYKmaci<R>(measurement.Geometries),
                measurement.DiffuseCoarseness, measurement.Coarseness, measurement.Glints25, measurement.Glints45, measurement.Glints75,
                null, null, null, null, null, null, null, null, null, null, null);
        }
    }
}
