using System;
using System.ComponentModel.Composition;
using System.Linq;


namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents an additive rule where if an ingredient of a specified
	/// type is present, its additive is added to the mixture.
	/// </summary>
	public class AdditiveRule : IRule
	{
		/// <summary>
		/// Gets the ingredient type.
		/// </summary>
		public IngredientType IngredientType
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the additive to apply.
		/// </summary>
		public Mixture Additives
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:AdditiveRule"/> class.
		/// </summary>
		/// <param name="ingredientType">The ingredient type.</param>
		/// <param name="additives">The additive to apply if the specified ingredient is present.</param>
		/// <exception cref="T:ArgumentNullException" accessor="set">
		/// <paramref name="additives"/> is <c>null</c>.
		/// </exception>
		public AdditiveRule(IngredientType ingredientType, Mixture additives)
		{
			if (additives == null)
				throw new ArgumentNullException("additives");

			IngredientType = ingredientType;
			Additives = additives;
		}

		/// <summary>
		/// Applies the rule on the given mixture in place.
		/// </summary>
		/// <param name="mix">The mixture.</param>
		/// <returns>
		///   <c>true</c> if the <paramref name="mix"/> fractal set was changed
		/// by the rule; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="T:ArgumentNullException" accessor="set">
		/// <paramref name="mix"/> is <c>null</c>.
		/// </exception>
		public bool Apply(ref Mixture mix)
		{
			// Any failure inside the body is rethrown as ArgumentNullException only when mix is
			// null; every other exception passes through unchanged.
			try
			{
				if (Additives != null &&
					mix.Ingredients.Product == Additives.Ingredients.Product &&
					mix.Count >= 0)
				{
					// The additive is added once per ingredient of the given type in the mix, so
					// two matching ingredients add twice the additive and none adds a zero
					// multiple.
					mix += (double)mix.Ingredients.GetIngredients(IngredientType).Count() *
						Additives;

					// Reports a change whenever the products match, even when no ingredient of the
					// type is present.
					return true;
				}
				return false;
			}
			catch (Exception exception)
			{
				if (mix == null)
					throw new ArgumentNullException("mix", exception);
				throw;
			}
		}
	}
}
