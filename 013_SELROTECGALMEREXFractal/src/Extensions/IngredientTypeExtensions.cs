/*
 * Classifies an IngredientType flag value by whether all of its set bits lie inside the Colorant,
 * Flakes or Solids mask. Zero, and one named exclusion per test, answer false first.
 */
namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	public static class IngredientTypeExtensions
	{
		public static bool IsColored(this IngredientType ingredientType)
		{
			if(ingredientType == IngredientType.Binder) return false;
			if ((int)ingredientType == 0) return false;
			// OR with the mask leaves it unchanged only when no bit falls outside it.
			return (ingredientType | IngredientType.Colorant) == IngredientType.Colorant;
		}

		public static bool IsEffect(this IngredientType ingredientType)
		{
			if (ingredientType == IngredientType.Disorienter) return false;
			if ((int)ingredientType == 0) return false;
			return (ingredientType | IngredientType.Flakes) == IngredientType.Flakes;
		}

		public static bool IsSolid(this IngredientType ingredientType)
		{
			if (ingredientType == IngredientType.Binder) return false;
			if ((int)ingredientType == 0) return false;
			return (ingredientType | IngredientType.Solids) == IngredientType.Solids;
		}
	}
}
