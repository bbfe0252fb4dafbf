namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public static class Selvera200Extensions
    {
        /// <summary>
        /// Get the gloss corrected measurement.
        /// </summary>
        public static Data.Measurement GlossCorrectedMeasurement(this Selvera200InMeasurement includedMeasurement, Selvera200ExMeasurement excludedMeasurement, GlossCalculationMethod glossCalculationMethod)
        {
            // Pairs the gloss-included and gloss-excluded readings; the chosen method decides how
            // the gloss is removed.
            return new NonGlossyMeasurement(includedMeasurement, excludedMeasurement, glossCalculationMethod);
        }

        /// <summary>
        /// Get gloss corrected measurement using an approximation
        /// </summary>
        /// <param name="gloss60">Approximation to the gloss</param>
        public static Data.Measurement GlossCorrectedMeasurement(this Selvera200InMeasurement includedMeasurement, double gloss60)
        {
            // Used when no gloss-excluded reading exists; the gloss value is only an
            // approximation.
            return new NonGlossyMeasurement(includedMeasurement, gloss60);
        }
    }


}
