using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Gloss-correction helpers for DF100 In; each returns a new NonGlossyMeasurement.
	/// </summary>
	public static class DF100Extensions
	{
		#region Conversion

		/// <summary>
		/// Calculates the gloss-corrected measurement from this uncorrected measurement and the associated excluded part
		/// (sharing transmission optics).
		/// </summary>
		/// <param name="includedMeasurement">The actual measurement</param>
		/// <param name="excludedMeasurement">The garanteed (co-)associated excluded measurement</param>
		/// <param name="glossCalculationMethod">The actual calculation from (d8/d0) to (d8/de) being the relative gloss that should be used</param>
		/// <returns>The gloss corrected measurement in a <see cref="NonGlossyMeasurement"/></returns>
		public static NonGlossyMeasurement GlossCorrectedMeasurement(this DF100InMeasurement includedMeasurement, DF100ExMeasurement excludedMeasurement, GlossCalculationMethod glossCalculationMethod)
		{
			// The pair should come from the same sample and optics; no matching is checked here.
			return new NonGlossyMeasurement(includedMeasurement, excludedMeasurement, glossCalculationMethod);
		}

		/// <summary>
		/// resturns the gloss-corrected measurement based on an absolute 60° Gloss value (0-100 percent-span)
		/// (typically from the answer to a glossy-matte-question since absolut, separated gloss-calculation is not available)
		/// </summary>
		/// <param name="includedMeasurement">The actual measurement</param>
		/// <param name="gloss60">The absolute 60° not transmission-dependant gloss of the sample (0-100 percent span)</param>
		/// <returns>New <see cref="NonGlossyMeasurement"/> of this measurement with gloss correction applied</returns>
		public static NonGlossyMeasurement GlossCorrectedMeasurement(this DF100InMeasurement includedMeasurement, double gloss60)
		{
			// gloss60 uses a 0 to 100 scale and its range is not checked here.
			return new NonGlossyMeasurement(includedMeasurement, gloss60);
		}
		#endregion
	}
}
