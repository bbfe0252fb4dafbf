namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Hunter lab UV setting.
	/// </summary>
	public enum HunterLabUVSetting
	{
		/// <summary>
		/// UV handling mode; Unknown is for an unset mode.
		/// </summary>
		Nominal,
		Excluded,
		Calibrated,
		Custom,
		Unknown
	}
}
