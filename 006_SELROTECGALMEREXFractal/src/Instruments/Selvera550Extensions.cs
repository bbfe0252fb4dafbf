namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Helper extension methods for Selvera 550 Ex and Selvera 550 In.
    /// </summary>
    public static class Selvera550Extensions
    {
        /// <summary>
        /// Create a new non glossy reflectance factor measurement from gloss included and
        /// gloss excluded measurement.
        /// </summary>
        /// <param name="includedMeasurement">A Selvera 550 In measurement or gloss included color.</param>
        /// <param name="excludedMeasurement">A Selvera 550 Ex measurement or gloss excluded color</param>
        /// <param name="glossCalculationMethod">The glossy reflectance constant calculation method.</param>
        /// <returns>A new non glossy Selvera 550 In reflectance factor measurement.</returns>
        public static NonGlossyMeasurement GlossCorrectedMeasurement (
            this Selvera550InMeasurement includedMeasurement,
            Selvera550ExMeasurement excludedMeasurement,
            GlossCalculationMethod glossCalculationMethod)
        {
            return new NonGlossyMeasurement(includedMeasurement, excludedMeasurement, glossCalculationMethod);
        }

        /// <summary>
        /// Create a new non glossy Selvera 550 In reflectance factor
        /// measurement from a gloss included measurement and a gloss measurement.
        /// </summary>
        /// <param name="includedMeasurement">A Selvera 550 In measurement or gloss included color.</param>
        /// <param name="gloss60">A gloss measurement in gloss units for a 60° angle.</param>
        /// <returns>A new non glossy Selvera 550 In reflectance factor measurement.</returns>
        public static NonGlossyMeasurement GlossCorrectedMeasurement (
            this Selvera550InMeasurement includedMeasurement,
            double gloss60)
        {
            return new NonGlossyMeasurement(includedMeasurement, gloss60);
        }
    }
}
