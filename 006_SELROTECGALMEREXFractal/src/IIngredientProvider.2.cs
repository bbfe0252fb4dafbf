namespace SELROTEC.GALMEREX.Fractal
{
	public interface IIngredientProvider : IBaseIngredientProvider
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
		
		/// <summary>
		/// Groups default to null, meaning no group filter.
		/// </summary>
		System.Collections.Generic.IEnumerable<string> GetIngredients (IngredientType typesIncluded, IngredientType typesExcluded, System.Collections.Generic.IEnumerable<ColorGroup> groupsIncluded = null, System.Collections.Generic.IEnumerable<ColorGroup> groupsExcluded = null);

		System.Collections.Generic.IEnumerable<string> GetIngredients (bool match, IngredientType types);

		System.Collections.Generic.IEnumerable<string> GetIngredients (bool match, params ColorGroup[] groups);

		/// <summary>
		/// Each flag switches on filtering by types or by groups.
		/// </summary>
		System.Collections.Generic.IEnumerable<string> GetIngredients (bool matchTypes, IngredientType types,
			bool matchGroups, params ColorGroup[] groups);

		/// <summary>
		/// Maps each colour group to a count.
		/// </summary>
		System.Collections.Generic.IDictionary<ColorGroup, int> GetColorGroups();
	}
}
