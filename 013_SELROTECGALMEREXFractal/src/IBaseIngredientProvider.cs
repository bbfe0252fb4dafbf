using System.Collections.Generic;
namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Read-only view of the ingredient names encoded in a base.
	/// </summary>
	public interface IBaseIngredientProvider
	{
		/// <summary>
		/// Checks if the base collection contains any encoded ingredient
		/// </summary>
		/// <param name="ingredient">valid ingredient name</param>
		bool Contains(string ingredient);
		/// <summary>
		/// Returns the count of ingredients encoded in the base
		/// </summary>
		int Count { get; }
		/// <summary>
		/// Returns the list of ingredients encoded in the base
		/// </summary>
		/// <returns>list of encoded strings</returns>
		IEnumerable<string> GetIngredients();
	}
}
