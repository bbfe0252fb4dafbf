namespace SELROTEC.GALMEREX.Fractal.Helper
{
	/// <summary>
	/// Generic Stemmer interface.
	/// </summary>
	public interface IStemmer
	{
		/// <summary>
		/// Convert the specified word to word stem. Returns original value if no stemming process was done.
		/// </summary>
		/// <param name="word">Word.</param>
		string Stem (string word);
	}
}
