namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	/// <summary>
	/// Match criteria for automatic ingredient matching. 
	/// </summary>
	public enum MatchOption
	{
		/// <summary>
		/// First accepts a match with positive margins.
		/// </summary>
		First, //positive margins
		Best,
		BestOfFirsts
	}
}
