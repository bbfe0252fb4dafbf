using System;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	/// <summary>
	/// Brent's one-dimensional minimization: parabolic interpolation, falling back to golden-section
	/// steps, inside a <see cref="Limit"/>. MathNet.Numerics has no Brent minimizer (only a golden
	/// section search that widens its interval beyond the bounds), so the method is written here.
	/// </summary>
	public static class Brent
	{
		const double Golden = 0.3819660112501051; // (3 - sqrt 5) / 2
		const double Tiny = 1e-3 * 2.220446049250313e-16;

		/// <summary>
		/// Finds the minimum of <paramref name="minimizee"/> inside <paramref name="limit"/>.
		/// </summary>
		/// <param name="steps">Maximum iterations.</param>
		/// <param name="step">Optional callback with the best point after each iteration.</param>
		/// <param name="minimizee">Function to minimize.</param>
		/// <param name="precision">Relative precision of the abscissa.</param>
		/// <param name="limit">Interval searched; an open side is first bracketed by doubling steps.</param>
		/// <param name="duration">Optional time limit.</param>
		/// <param name="stop">Optional callback; returning true stops the search.</param>
		/// <returns>The best point, its value and why the search stopped.</returns>
		public static Minimum<double, double> Minimize(int steps, Step<double> step, Function<double, double> minimizee, double precision, Limit limit, TimeSpan? duration = null, Stop<double, double> stop = null)
		{
			if (minimizee == null)
				return new Minimum<double, double>(double.NaN, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectDelegate);
			if (steps <= 0)
				return new Minimum<double, double>(double.NaN, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter);
			if (precision < 0 || double.IsNaN(precision) || double.IsInfinity(precision))
				return new Minimum<double, double>(double.NaN, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter | MinimizationInfo.IncorrectEpsX);

			var watch = Stopwatch.StartNew();
			double a = limit.Lower, b = limit.Upper;
			if (limit.IsOpen)
				bracket(minimizee, limit, ref a, ref b);

			// x: best so far, w: second best, v: previous w; u: latest trial.
			double x = a + Golden * (b - a), w = x, v = x;
			double fx = minimizee(x), fw = fx, fv = fx;
			double d = 0, e = 0;
			var info = MinimizationInfo.MaximumIterations;
			for (int iter = 0; iter < steps; iter++)
			{
				double xm = 0.5 * (a + b);
				double tol1 = precision * Math.Abs(x) + Tiny, tol2 = 2 * tol1;
				if (Math.Abs(x - xm) <= tol2 - 0.5 * (b - a))
				{
					info = MinimizationInfo.ConvergenceOnParameter;
					break;
				}
				if (iter > 0)
				{
					if (stop != null && stop(iter, x, fx)) { info = MinimizationInfo.UserIntervention; break; }
					if (duration.HasValue && watch.Elapsed >= duration.Value) { info = MinimizationInfo.MaximumTime; break; }
				}

				bool golden = true;
				if (Math.Abs(e) > tol1)
				{
					// Parabola through x, w and v.
					double r = (x - w) * (fx - fv), q = (x - v) * (fx - fw), p = (x - v) * q - (x - w) * r;
					q = 2 * (q - r);
					if (q > 0) p = -p; else q = -q;
					double etemp = e;
					e = d;
					if (Math.Abs(p) < Math.Abs(0.5 * q * etemp) && p > q * (a - x) && p < q * (b - x))
					{
						d = p / q;
						double t = x + d;
						if (t - a < tol2 || b - t < tol2)
							d = xm - x >= 0 ? tol1 : -tol1;
						golden = false;
					}
				}
				if (golden)
				{
					e = x >= xm ? a - x : b - x;
					d = Golden * e;
				}
				double u = Math.Abs(d) >= tol1 ? x + d : x + (d >= 0 ? tol1 : -tol1);
				u = Math.Min(b, Math.Max(a, u));
				double fu = minimizee(u);
				if (double.IsNaN(fu)) fu = double.PositiveInfinity;
				if (fu <= fx)
				{
					if (u >= x) a = x; else b = x;
					v = w; fv = fw;
					w = x; fw = fx;
					x = u; fx = fu;
				}
				else
				{
					if (u < x) a = u; else b = u;
					if (fu <= fw || w == x) { v = w; fv = fw; w = u; fw = fu; }
					else if (fu <= fv || v == x || v == w) { v = u; fv = fu; }
				}
				if (step != null) step(x);
			}
			return new Minimum<double, double>(x, fx, info);
		}

		/// <summary>
		/// Replaces an open side of the limit: walks away from the finite side (or downhill from 0)
		/// in doubling steps until the function rises, which brackets the minimum.
		/// </summary>
		static void bracket(Function<double, double> f, Limit limit, ref double a, ref double b)
		{
			bool up;
			double start;
			if (limit.IsLowerLimited) { start = limit.Lower; up = true; }
			else if (limit.IsUpperLimited) { start = limit.Upper; up = false; }
			else { start = 0; up = !(f(1) > f(0)); }
			double dir = up ? 1 : -1, h = 1;
			double pp = limit.IsLowerLimited || limit.IsUpperLimited ? start : start - dir;
			double p = start, fp = f(p), c = start + dir * h, fc = f(c);
			for (int i = 0; i < 64 && !(fc > fp); i++)
			{
				pp = p; p = c; fp = fc;
				h *= 2;
				c = p + dir * h;
				fc = f(c);
			}
			a = Math.Min(pp, c);
			b = Math.Max(pp, c);
		}
	}
}
