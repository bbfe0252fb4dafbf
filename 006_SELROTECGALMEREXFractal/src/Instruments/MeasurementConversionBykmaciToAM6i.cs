/*
 * Rewraps BYK-mac i geometries as AM6i and copies the coarseness and glint values, but refuses
 * sources whose IntEmission is above a limit. The gloss argument is not used.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class MeasurementConversionBykmaciToAM6i : IMeasurementConversion
    {
        /// <summary>
        /// Default limit, used when the constructor receives no value.
        /// </summary>
        public const float MaxIntEmission = 2.0f;
        private readonly float _maxIntEmission;

        public MeasurementConversionBykmaciToAM6i(float maxIntEmission = MaxIntEmission)
        {
            _maxIntEmission = maxIntEmission;
        }

        /// <summary>
        /// When IntEmission has no value the limit is not checked. With the default limit of 2.0,
        /// an IntEmission of 2.0 passes and 2.1 throws, because only values strictly above the
        /// limit are rejected.
        /// </summary>
        public Data.Measurement Convert(Data.Measurement sourceMeasurement, double gloss)
        {
            var measurement = sourceMeasurement as BYKmaciMeasurement;
            if (measurement == null)
                throw new ArgumentException("Source measurement is not BYKmaci", "sourceMeasurement");

            if (measurement.IntEmission.HasValue)
                if (measurement.IntEmission.Value > _maxIntEmission)
                    throw new ArgumentException(string.Format("Int emission > {0}, conversion BYK-mac i to AM6i not allowed",
                                                              _maxIntEmission), "sourceMeasurement");

            // Geometries are passed through without numeric conversion.
            return new AM6iMeasurement(measurement.Name, measurement.InstrumentId, measurement.Calibrated, new AM6i<R>(measurement.Geometries),
                measurement.DiffuseCoarseness, measurement.Coarseness, measurement.Glints25, measurement.Glints45, measurement.Glints75);
        }
    }
}
