using System;
using System.ComponentModel.Composition;


namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a rule where all concentrations of a specified type are
	/// multiplied by a given factor.
	/// </summary>
	public class FactorRule : IRule
	{
		/// <summary>
		/// Gets the type of ingredient to which the factor applies.
		/// </summary>
		public IngredientType IngredientType
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the factor.
		/// </summary>
		public double Factor
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:FactorRule"/> class.
		/// </summary>
		/// <param name="ingredientType">Type of the ingredient to which the factor applies.</param>
		/// <param name="factor">The factor to by which the matching ingredients are multiplied.</param>
		public FactorRule(IngredientType ingredientType, double factor)
		{
			IngredientType = ingredientType;
			Factor = factor;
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
				bool changed = false;

				// A factor of exactly 1.0 is skipped, so it reports no change.
				if (mix.Count >= 0 && Factor != 1.0)
				{
					foreach (string ingredient in mix.Ingredients.GetIngredients(IngredientType))
					{
						if (ingredient != null)
						{
							// The mix is copied at scale 1 before the first write, so the caller's
							// original instance is not altered and the ref parameter receives the
							// copy.
							if (!changed)
								mix = Mixture.Copy(mix, 1);

							mix[ingredient] *= Factor;
							// Stays false when no non-null ingredient of the type is found.
							changed = true;
						}
					}
				}
				return changed;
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
