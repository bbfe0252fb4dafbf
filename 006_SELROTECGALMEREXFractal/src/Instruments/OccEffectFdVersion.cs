namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Type of OccEffectFd versions.
	/// </summary>
	public enum OccEffectFdVersion
	{
		/// <summary>
		/// 2013 version of OccEffectFd.
		/// </summary>
		OccEffectFd2013,

		/// <summary>
		/// V2 marks a second revision of the same year.
		/// </summary>
		OccEffectFd2018,

		OccEffectFd2018V2,

		OccEffectFd2019
	}
}
