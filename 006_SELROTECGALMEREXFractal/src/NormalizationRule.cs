using System;


namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a normalization rule, where the sum of concentrations is
	/// constrained to a give value <see cref="Sum"/>.
	/// </summary>
	public class NormalizationRule : IRule
	{
		/// <summary>
		/// Gets the common sum of the concentrations.
		/// </summary>
		public double Sum
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:NormalizationRule"/> class.
		/// </summary>
		/// <param name="sum">The sum.</param>
		public NormalizationRule(double sum)
		{
			Sum = sum;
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
				// An empty mix, or one already at the target, is left unchanged, which also avoids
				// dividing by a zero sum when the mix is empty.
				if (mix.Count == 0 || mix.Sum() == Sum)
					return false;

				// Every amount is scaled by the same factor: a sum of 50 with a target of 100
				// doubles each amount.
				mix = Mixture.Copy(mix, Sum / mix.Sum());
				return true;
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
