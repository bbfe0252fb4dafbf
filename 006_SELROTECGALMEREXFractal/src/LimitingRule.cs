using System;
using System.ComponentModel.Composition;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a limiting rule where a given ingredient cannot exceed the
	/// the lower or the upper limit.
	/// </summary>
	public class LimitingRule : IRule
	{
		/// <summary>
		/// Gets the ingredient to apply the rule.
		/// </summary>
		public string Ingredient
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the limit.
		/// </summary>
		public Limit Limit
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:LimitingRule"/> class.
		/// </summary>
		/// <param name="ingredient">The ingredient.</param>
		/// <param name="limit">The limit.</param>
		/// <exception cref="T:ArgumentNullException" accessor="set">
		/// <paramref name="ingredient"/> is <c>null</c>.
		/// </exception>
		public LimitingRule(string ingredient, Limit limit)
		{
			if (ingredient == null)
				throw new ArgumentNullException("ingredient");

			Ingredient = ingredient;
			Limit = limit;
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
				// A mix that lacks the ingredient is left alone rather than having it added at a
				// limit.
				if (mix.Ingredients.Contains(Ingredient))
				{
					double x = mix[Ingredient];
					// Bracket clamps x in place and returns whether it moved; only then is the
					// value written back, so an in-range amount reports no change.
					if (Limit.Bracket(ref x, 0))
					{
						mix[Ingredient] = x;
						return true;
					}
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
