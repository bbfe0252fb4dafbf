namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Type of OccSolidFd versions.
	/// </summary>
	public enum OccSolidFdVersion
	{
		/// <summary>
		/// 2011 version of OccSolidFd.
		/// </summary>
		OccSolidFd2011,

		/// <summary>
		/// Versions are declared in chronological order.
		/// </summary>
		OccSolidFd2014,

		OccSolidFd2015,

		OccSolidFd2021
	}
}
