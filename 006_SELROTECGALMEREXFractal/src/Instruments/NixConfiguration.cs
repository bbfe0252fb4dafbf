namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Specify the hardware configuration parameters to use.
	/// </summary>
	public enum NixConfiguration
	{
		/// <summary>
		/// Hardware configuration choice for the device.
		/// </summary>
		FactoryDefault,
		Gloss2014
	}
}
