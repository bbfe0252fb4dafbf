namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Version types of OAC.
	/// </summary>
	public enum OacVersion
	{
		/// <summary>
		/// Versions are declared in chronological order.
		/// </summary>
		OAC2019,

		OAC2020,

		OAC2020V2,

		OAC2021,

		OAC2021V2
	}
}
