namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Ranged array of values for undertone chart computations in AutoMatch.
	/// </summary>
	public interface IRanged
	{
		/// <summary>
		/// Number of values in this array.
		/// </summary>
		int Count { get; }
		
		/// <summary>
		/// Range of values for charting.
		/// </summary>
		Range Range { get; }

		/// <summary>
		/// Value at a specified index.
		/// </summary>
		double this[int index] { get; }
	}
}
