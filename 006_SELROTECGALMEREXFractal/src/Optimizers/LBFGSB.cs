using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	/// <summary>
	/// Bound-constrained quasi-Newton minimization. The numeric work is done by MathNet.Numerics'
	/// BfgsBMinimizer (BFGS with box constraints); it keeps the full inverse Hessian estimate, so
	/// the memory size m of a limited-memory method has no effect on it.
	/// </summary>
	public static class LBFGSB
	{
		/// <summary>
		/// Minimizes <paramref name="function"/> inside <paramref name="limits"/>, starting at <paramref name="x"/>.
		/// </summary>
		/// <param name="steps">Maximum iterations.</param>
		/// <param name="step">Optional callback with each point at which the gradient is taken.</param>
		/// <param name="function">Objective function.</param>
		/// <param name="epsF">Function progress tolerance.</param>
		/// <param name="gradient">Gradient of the objective, called with (x, f(x), epsG).</param>
		/// <param name="epsG">Gradient tolerance.</param>
		/// <param name="limits">Bounds per parameter.</param>
		/// <param name="x">Start point (clamped into the limits; the caller's array is not changed).</param>
		/// <param name="epsX">Parameter tolerance.</param>
		/// <param name="m">Memory size of a limited-memory method (not used, see the class remarks).</param>
		/// <returns>The best point met, its value and why the search stopped.</returns>
		public static Minimum<double[], double> Minimize(int steps, Step<double[]> step, Function<double[], double> function, double epsF, FunctionGradient<double[], double> gradient, double epsG, Limit[] limits, double[] x, double epsX, int m)
		{
			if (function == null || gradient == null)
				return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectDelegate);
			if (x == null) throw new ArgumentNullException("x");
			if (limits == null) throw new ArgumentNullException("limits");
			if (limits.Length != x.Length) throw new ArgumentException("limits and x must have the same length.");
			if (steps <= 0)
				return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter);
			if (epsF < 0 || double.IsNaN(epsF))
				return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter | MinimizationInfo.IncorrectEpsF);
			if (epsG < 0 || double.IsNaN(epsG))
				return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter | MinimizationInfo.IncorrectEpsG);
			if (epsX < 0 || double.IsNaN(epsX))
				return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter | MinimizationInfo.IncorrectEpsX);

			var lower = Vector<double>.Build.Dense(x.Length, i => limits[i].Lower);
			var upper = Vector<double>.Build.Dense(x.Length, i => limits[i].Upper);
			var start = Vector<double>.Build.Dense(x.Length, i => Math.Min(limits[i].Upper, Math.Max(limits[i].Lower, x[i])));

			// The best point met is kept, so a failing line search still returns something usable.
			double[] best = start.ToArray();
			double bestY = double.PositiveInfinity;
			Func<Vector<double>, double> value = v =>
			{
				var p = v.ToArray();
				var y = function(p);
				if (y < bestY) { bestY = y; best = p; }
				return y;
			};
			Func<Vector<double>, Vector<double>> slope = v =>
			{
				var p = v.ToArray();
				var y = function(p);
				if (y < bestY) { bestY = y; best = (double[])p.Clone(); }
				var g = gradient(p, y, epsG);
				if (step != null) step(p);
				return Vector<double>.Build.DenseOfArray(g);
			};

			MinimizationInfo info;
			try
			{
				var minimizer = new BfgsBMinimizer(epsG, epsX, epsF, steps);
				var result = minimizer.FindMinimum(ObjectiveFunction.Gradient(value, slope), lower, upper, start);
				info = map(result.ReasonForExit);
				var y = result.FunctionInfoAtMinimum.Value;
				if (y <= bestY) { bestY = y; best = result.MinimizingPoint.ToArray(); }
			}
			catch (MaximumIterationsException)
			{
				info = MinimizationInfo.MaximumIterations;
			}
			catch (InnerOptimizationException)
			{
				// No step along the search direction lowered the function.
				info = MinimizationInfo.MaximumBisections;
			}
			catch (EvaluationException)
			{
				info = MinimizationInfo.IncorrectInput;
			}
			return new Minimum<double[], double>(best, bestY, info);
		}

		static MinimizationInfo map(ExitCondition reason)
		{
			switch (reason)
			{
				case ExitCondition.RelativePoints: return MinimizationInfo.ConvergenceOnParameter;
				case ExitCondition.LackOfProgress: return MinimizationInfo.ConvergenceOnFunction;
				case ExitCondition.BoundTolerance: return MinimizationInfo.ConvergenceOnGradient | MinimizationInfo.ConvergenceConstraintActive;
				case ExitCondition.Converged:
				case ExitCondition.AbsoluteGradient:
				case ExitCondition.RelativeGradient:
				case ExitCondition.WeakWolfeCriteria:
				case ExitCondition.StrongWolfeCriteria: return MinimizationInfo.ConvergenceOnGradient;
				case ExitCondition.ExceedIterations: return MinimizationInfo.MaximumIterations;
				case ExitCondition.ManuallyStopped: return MinimizationInfo.UserIntervention;
				case ExitCondition.InvalidValues: return MinimizationInfo.IncorrectInput;
				default: return MinimizationInfo.Spooky;
			}
		}
	}
}
