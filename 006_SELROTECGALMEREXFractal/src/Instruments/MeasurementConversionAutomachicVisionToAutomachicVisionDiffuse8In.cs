/*
 * Converts a measurement of the non-diffuse AutomatchicVision type into the
 * AutomatchicVisionDiffuse8In type. It checks the input type, converts the geometries using the
 * given gloss, and builds a new measurement that keeps the source's name, instrument id and
 * calibration flag.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Converter of measurements taken on AutomatchicVision instruments,
    /// into AutomatchicVisionDiffuse8In.
    /// </summary>
    public class MeasurementConversionAutomachicVisionToAutomachicVisionDiffuse8In : IMeasurementConversion
    {
        #region Methods

        public Measurement Convert(Measurement sourceMeasurement, double gloss)
        {
            // Data check.
            if (!(sourceMeasurement is AutomatchicVisionMeasurement))
            {
                // Any other measurement type, and also null, is rejected here before any
                // conversion runs.
                throw new ArgumentException("Source measurement is not AutomatchicVision");
            }
            // This cast cannot give null, because the type check above has already passed.
            var sourceData = sourceMeasurement as AutomatchicVisionMeasurement;

            // Conversion.
            var sourceGeometries = sourceData.Geometries;
            // The source geometries are wrapped before conversion, and gloss is passed through
            // unchanged.
            var svdGeos = Conversions.ToAutomatchicVisionDiffuse8In(new AutomatchicVision<R>(sourceGeometries), gloss);

            // Reporting back measurement.
            Measurement target = new Measurement(
                    sourceMeasurement.Name,
                    new AutomatchicVisionDiffuse8InFactory().ToString(),
                    sourceMeasurement.InstrumentId,
                    sourceMeasurement.Calibrated,
                    svdGeos);
            return target;
        }

        #endregion
    }
}
