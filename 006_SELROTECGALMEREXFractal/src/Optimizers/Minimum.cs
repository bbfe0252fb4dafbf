namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	/// <summary>
	/// Result of a minimization: the best parameters found, the objective value there and the
	/// reason the optimiser stopped.
	/// </summary>
	/// <typeparam name="TX">Parameter type.</typeparam>
	/// <typeparam name="TY">Objective value type.</typeparam>
	public class Minimum<TX, TY>
	{
		/// <summary>Parameters at the minimum (null when no start could be made).</summary>
		public TX X { get; private set; }
		/// <summary>Objective value at <see cref="X"/>.</summary>
		public TY Y { get; private set; }
		/// <summary>Why the optimiser stopped.</summary>
		public MinimizationInfo Info { get; private set; }

		public Minimum(TX x, TY y, MinimizationInfo info)
		{
			X = x;
			Y = y;
			Info = info;
		}

		public override string ToString()
		{
			return string.Format("{0} at {1} ({2})", Y, X, Info);
		}
	}
}
