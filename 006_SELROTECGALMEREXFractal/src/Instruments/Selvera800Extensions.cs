using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Gloss-correction helpers for the Selvera 800 In part; each call builds a new
	/// NonGlossyMeasurement and leaves the input measurement unchanged.
	/// </summary>
	public static class Selvera800Extensions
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
		public static NonGlossyMeasurement GlossCorrectedMeasurement(this Selvera800InMeasurement includedMeasurement, Selvera800ExMeasurement excludedMeasurement, GlossCalculationMethod glossCalculationMethod)
		{
			// The included and excluded parts are expected to come from the same sample and
			// optics; this method does not check that they match.
			return new NonGlossyMeasurement(includedMeasurement, excludedMeasurement, glossCalculationMethod);
		}

		/// <summary>
		/// resturns the gloss-corrected measurement based on an absolute 60° Gloss value (0-100 percent-span)
		/// (typically from the answer to a glossy-matte-question since absolut, separated gloss-calculation is not available)
		/// </summary>
		/// <param name="includedMeasurement">The actual measurement</param>
		/// <param name="gloss60">The absolute 60° not transmission-dependant gloss of the sample (0-100 percent span)</param>
		/// <returns>New <see cref="NonGlossyMeasurement"/> of this measurement with gloss correction applied</returns>
		public static NonGlossyMeasurement GlossCorrectedMeasurement(this Selvera800InMeasurement includedMeasurement, double gloss60)
		{
			// gloss60 is taken on a 0 to 100 scale; this method does not check its range.
			return new NonGlossyMeasurement(includedMeasurement, gloss60);
		}
		#endregion
	}
}
