namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Converts a measurement using a gloss value.
	/// </summary>
	public interface IMeasurementConversion
	{
		/// <summary>
		/// Convert the specified sourceMeasurement and gloss.
		/// </summary>
		/// <param name="sourceMeasurement">Source measurement.</param>
		/// <param name="gloss">Gloss.</param>
		Data.Measurement Convert (Data.Measurement sourceMeasurement, double gloss);
	}
}
