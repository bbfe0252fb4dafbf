namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Gloss calculation method.
	/// </summary>
	public enum GlossCalculationMethod 
	{
		/// <summary>
		/// Selvera old calculation.
		/// </summary>
		Selvera,

		/// <summary>
		/// Old JaltaVan calculation.
		/// </summary>
		JaltaVan,

		/// <summary>
		/// JaltaVan gloss 2014.
		/// </summary>
		Gloss2014
	}
}
