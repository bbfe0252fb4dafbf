using System;
using System.Collections.Generic;
namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Groups the ingredient resolver contract to provide interfaces which provide methods of selecting ingredients from containers by tonal film/plastics, 
  /// effect/opaque colors, and through various color group specifications.  More importantly, the provider is charged with providing access to container 
  /// state describing the characteristics of tonal/effect/opaque composition.
	/// </summary>
	public partial interface IIngredientProvider
	{
		/// <summary>
		/// Gets the ingredient names which an appropriately trained model is capable of operating with.
		/// </summary>
		/// <returns>An enumeration of concentrations names.</returns>
		IEnumerable<string> GetIngredients();
		/// <summary>
		/// Gets ingredients matching or not matching (inverted) the specified types.
		/// </summary>
		/// <param name="match">Whether to return matching types (otherwise, don't match)</param>
		/// <param name="types">Types to match</param>
		/// <returns>Array of ingredient names.</returns>
		IEnumerable<string> GetIngredients(bool match, IngredientType types);
		/// <summary>
		/// Gets ingredients matching or not matching (inverted) the specified group(s).
		/// </summary>
		/// <param name="match">Whether to return matching names (otherwise, don't match)</param>
		/// <param name="groups">Any single or multiple group matches results.</param>
		/// <returns>An enumeration of ingredient names.</returns>
		IEnumerable<string> GetIngredients(bool match, params ColorGroup[] groups);
		/// <summary>
		/// Gets ingredients matching or not matching (inverted) the specified types && specified group(s).
		/// </summary>
		/// <param name="matchTypes">Whether to return matching types (otherwise, don't match)</param>
		/// <param name="types">Types to match</param>
		/// <param name="matchGroups">Whether to match groups (otherwise, don't match)</param>
		/// <param name="groups">Any single or multiple group matches results.</param>
		/// <returns>Array of ingredient names.</returns>
		IEnumerable<string> GetIngredients(bool matchTypes, IngredientType types, bool matchGroups, params ColorGroup[] groups);
		/// <summary>
		/// Gets ingredients matching or not matching (inverted) the specified types && specified group(s).
		/// </summary>
		/// <param name="typesIncluded">The ingredient types which may be included in the results.</param>
		/// <param name="typesExcluded">The ingredient types which must be excluded from the results.</param>
    /// <param name="groupsIncluded">Color groups to include.  Special condition for empty and null: including no color groups which exist in the Product matches any name regardless.</param>
    /// <param name="groupsExcluded">Color groups to exclude.  Exclusion of groups always wins over inclusions of types or groups.</param>
		/// <returns>An enumeration of ingredient names.</returns>
    IEnumerable<string> GetIngredients(IngredientType typesIncluded, IngredientType typesExcluded, 
      IEnumerable<ColorGroup> groupsIncluded = null, IEnumerable<ColorGroup> groupsExcluded = null);
	}
}
