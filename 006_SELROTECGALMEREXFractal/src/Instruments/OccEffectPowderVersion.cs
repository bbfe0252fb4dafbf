namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Type of OccEffectPowder versions.
	/// </summary>
	public enum OccEffectPowderVersion
	{
		/// <summary>
		/// Only one version is defined.
		/// </summary>
		OccEffectPowder2019V1
	}
}
