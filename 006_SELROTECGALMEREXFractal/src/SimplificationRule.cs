using System;
using System.ComponentModel.Composition;


namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a simplification rule where ingredient concentrations below
	/// <see cref="Epsilon"/> are removed from the mixture.
	/// </summary>
	public class SimplificationRule : IRule
	{
		/// <summary>
		/// Gets the limit used to cut off low concentrations.
		/// </summary>
		public double Epsilon
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SimplificationRule"/> class.
		/// </summary>
		/// <param name="epsilon">The lower limit for concentrations.</param>
		public SimplificationRule(double epsilon)
		{
			Epsilon = epsilon;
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
				// Simplify writes its result back into mix through the out parameter, and its
				// return value reports whether anything was removed.
				return mix.Simplify(Epsilon, out mix);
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
