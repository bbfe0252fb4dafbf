namespace SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8
{
	/// <summary>
	/// Aperture Types for D8 Instruments.
	/// </summary>
	public enum Aperture
	{
		/// <summary>
		/// Aperture sizes; Variable and Undefined are not fixed sizes.
		/// </summary>
		XLAV,
		LAV,
		MAV,
		SAV,
		USAV,
		XUSAV,
		Variable,
		Undefined
	}
}
