using System;
using System.ComponentModel.Composition;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a multiplicative rule where if an ingredient of a specified
	/// type is present, its multiplicative is applied.
	/// </summary>
	public class MultiplicativeRule : IRule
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
		/// Gets the multiplicative to apply.
		/// </summary>
		public Mixture Multiplicatives
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MultiplicativeRule"/> class.
		/// </summary>
		/// <param name="ingredientType">The ingredient type.</param>
		/// <param name="multiplicatives">The multiplicative to apply if the specified ingredient is present.</param>
		/// <exception cref="T:ArgumentNullException" accessor="set">
		/// <paramref name="multiplicatives"/> is <c>null</c>.
		/// </exception>
		public MultiplicativeRule(IngredientType ingredientType, Mixture multiplicatives)
		{
			if (multiplicatives == null)
				throw new ArgumentNullException("multiplicatives");

			IngredientType = ingredientType;
			Multiplicatives = multiplicatives;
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
			try
			{
				bool result = false;

				// Both mixtures must belong to the same product, or their amounts cannot be
				// combined.
				if (Multiplicatives != null &&
					mix.Ingredients.Product == Multiplicatives.Ingredients.Product &&
					mix.Count >= 0)
				{
					// The additions are gathered into a separate mixture first, so amounts read
					// inside the loop are the original ones and are not affected by earlier
					// additions.
					Mixture additive = new Mixture((IIngredientProvider)mix.Ingredients.Product);
					foreach (string ingredient in mix.Ingredients.GetIngredients(IngredientType))
					{
						if (ingredient != null)
						{
							// The assignment keeps the flag in step with the product check, so it
							// reflects the last matching ingredient, and it is false when none
							// match.
							if (result = (additive.Ingredients.Product == Multiplicatives.Ingredients.Product))
							{
								// Each matching ingredient adds the multiplicative scaled by its
								// own amount: an amount of 2 adds twice the multiplicative.
								additive += mix[ingredient] * Multiplicatives;
							}
						}
					}

					if (result)
					{
						if (result = (mix.Ingredients.Product == additive.Ingredients.Product))
						{
							mix += additive;
						}
					}
				}
				return result;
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
