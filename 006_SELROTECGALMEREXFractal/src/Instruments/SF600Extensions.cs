/*
 * Offers two ways to build a gloss-corrected NonGlossyMeasurement from an SF600 In reading.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	using Data;

	public static class SF600Extensions
	{ public static Measurement GlossCorrectedMeasurement (this SF600InMeasurement includedMeasurement, SF600ExMeasurement excludedMeasurement, GlossCalculationMethod glossCalculationMethod) { return new NonGlossyMeasurement(includedMeasurement, excludedMeasurement, glossCalculationMethod); }
	  /// <summary>
	  /// Uses a single gloss60 value in place of an excluded SF600 Ex reading and a calculation
	  /// method.
	  /// </summary>
	  public static NonGlossyMeasurement GlossCorrectedMeasurement (this SF600InMeasurement includedMeasurement, double gloss60) { return new NonGlossyMeasurement(includedMeasurement, gloss60); } }
}
