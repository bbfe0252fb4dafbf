namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Instrumental status.
	/// </summary>
	public enum InstrumentalStatus
	{
		/// <summary>
		/// GreyArea has the implicit value 2.
		/// </summary>
		OK = 0,
		NOK = 1,
		GreyArea //If you need to make a decision, the color can be in grey area.
	}
}
