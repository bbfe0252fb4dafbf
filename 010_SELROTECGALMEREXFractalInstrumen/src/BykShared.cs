namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// What the BYK instruments (AM6i, BYK-mac i) share: they talk through one driver library, so
	/// every instance locks the same object around its driver calls.
	/// </summary>
	public static class BykShared
	{
		public static readonly object Lock = new object();
	}
}
