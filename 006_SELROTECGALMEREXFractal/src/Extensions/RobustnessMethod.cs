namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	/// <summary>
	/// Robustness method.
	/// </summary>
	public enum RobustnessMethod
	{
		/// <summary>
		/// Delta E CMC.
		/// </summary>
		dEcmc,

		/// <summary>
		/// Delta E 2000.
		/// </summary>
		dE2000,

		/// <summary>
		/// Delta E CIE Lab.
		/// </summary>
		dEab
	}
}
