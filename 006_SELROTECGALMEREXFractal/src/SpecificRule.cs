using System;
using System.ComponentModel.Composition;
using System.Linq;


namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a specific rule where a given mixture pattern is substituted
	/// by another pattern when applied.
	/// </summary>
	public class SpecificRule : IRule
	{
		/// <summary>
		/// Gets the mixture to match.
		/// </summary>
		public Mixture Match
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the replacement mixture.
		/// </summary>
		public Mixture Replacement
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SpecificRule"/> class.
		/// </summary>
		/// <param name="match">The mixture to match.</param>
		/// <param name="replacement">The replacement mixture.</param>
		/// <exception cref="T:ArgumentNullException" accessor="set">
		/// <paramref name="match"/> is <c>null</c>.
		/// -or-
		/// <paramref name="replacement"/> is <c>null</c>.
		/// </exception>
		/// <exception cref="T:ArgumentException" accessor="set">
		/// <paramref name="match"/> contains 0 concentrations.
		/// </exception>
		public SpecificRule(Mixture match, Mixture replacement)
		{
			try
			{
				// A zero amount in the match would make the scale ratio in Apply divide by zero.
				if (match.CanSimplify(0))
					throw new ArgumentException("Match should not contain zero concentrations.", "match");

				Match = match;
				// The difference is stored, so Apply adds it to turn each matched portion into the
				// replacement in one step.
				Replacement = replacement - Match;
			}
			catch (Exception exception)
			{
				if (match == null)
					throw new ArgumentNullException("match", exception);
				if (replacement == null)
					throw new ArgumentNullException("replacement", exception);
				throw;
			}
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
				if (Replacement != null &&
					Match != null &&
					mix.Ingredients.Product == Replacement.Ingredients.Product &&
					mix.Ingredients.Product == Match.Ingredients.Product &&
					mix.Count >= Match.Count)
				{
					// Every ingredient of the match must be present in the mix, or the pattern
					// cannot be found.
					if (!mix.Ingredients.Contains(Match.Ingredients))
						return false;

					double minScale = double.PositiveInfinity;
					foreach (Toner ing in Match)
					{
						// The scale is limited by the scarcest matched ingredient: match {A:2,
						// B:1} against mix {A:6, B:1} gives min(3, 1) = 1.
						minScale = Math.Min(minScale, mix[ing.Name] / ing.Concentration);
					}
					// A zero or negative ratio means there is nothing to replace.
					if (minScale > 0)
					{
						// Adding the scaled difference removes minScale times the match and puts
						// the same multiple of the replacement in its place.
						mix += minScale * Replacement;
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
