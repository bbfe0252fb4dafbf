namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Provides access to a base ingredient inside a <cref see="SELROTEC.GALMEREX.Fractal.Model"/>.
	/// </summary>
	public interface IModelBaseIngredientProvider
	{
		/// <summary>
		/// Gets the name of the base ingredient.
		/// </summary>
		/// <value>The base ingredient's name.</value>
		string BaseIngredient { get; set; }
	}
}
