/*
 * Adds lookups to the ingredient provider: creating Ingredients from selected names, testing
 * whether a mixture, names or toner specifications are present, fetching ingredient info or names
 * by number, and mapping color groups to integers.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	public partial interface IIngredientProvider : IBaseIngredientProvider
	{
		Ingredients Create (params string[] selection);

		Product Product { get; }

		bool Contains(Mixture reference);

		bool Any (params string[] ingredients);
		
		bool Any (System.Collections.Generic.IEnumerable<string> ingredients);

		bool Contains (System.Collections.Generic.IEnumerable<Toner> specifications);

		bool Contains (System.Collections.Generic.IEnumerable<string> specifications);

		IngredientInfo GetIngredient (string ingredient);

		string GetIngredientName (int ingredientNumber);
		
		System.Collections.Generic.IDictionary<ColorGroup, int> GetColorGroups();
	}
}
