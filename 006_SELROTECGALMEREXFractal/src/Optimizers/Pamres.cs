using System;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
    /// <summary>
    /// Class Pamres implements Marquardt-Levenberg optimizer with geodesic acceleration under constraints in 
    /// exactly the same way as C++ program PaglisAccel performs it. As a result its behavior is very similar.
    /// It can be used in quite the same ways as C# class MPFit could be used if one is interested only
    /// in the Marquardt-Levenberg's computations. MPFit and Paglis perform quite the same if no constraints
    /// are present.
    /// </summary>
    [Obsolete("Instead, use: SELROTEC.GALMEREX.Fractal.Optimizers.LBFGSB")]
    public static partial class Pamres
    {
        public static Minimum<double[], double[]> Minimize(int steps, Step<double[]> step, Function<double[], double[]> function, double epsF, int length, FunctionGradient<double[], double[]> gradient, double epsG, Limit[] limits, double[] x, double epsX, TimeSpan? timeout = null, Stop<double[], double[]> stop = null)
        {
            // The target is a zero vector of the given length. eps is NaN because the supplied
            // gradient is used in its place.
            return Minimize(steps, step, function, epsF, gradient, double.NaN, epsG, limits, x, epsX, new double[length], timeout, stop);
        }
        
        public static Minimum<double[], double[]> Minimize(int steps, Step<double[]> step, Function<double[], double[]> function, double epsF, int length, double eps, double epsG, Limit[] limits, double[] x, double epsX, TimeSpan? timeout = null, Stop<double[], double[]> stop = null)
        {
            // A null gradient selects numerical derivatives with step eps.
            return Minimize(steps, step, function, epsF, null, eps, epsG, limits, x, epsX, new double[length], timeout, stop);
        }

        static Minimum<double[], double[]> Minimize(int steps, Step<double[]> step, Function<double[], double[]> function, double epsF, FunctionGradient<double[], double[]> gradient, double eps, double epsG, Limit[] limits, double[] x, double epsX, double[] target, TimeSpan? timeout = null, Stop<double[], double[]> stop = null)
        {
            var core = new PPOptimizer();
            if (step != null)
            {
                // Without step, the stop callback is never consulted.
                core.OnNextIteration = (ref bool proceed, double[] yValues, double[] Parameters) =>
                {
                    step(Parameters);
                    proceed = stop == null || !stop((int)core.Iterations, Parameters, yValues);
                };
            }

            // A null timeout means no time limit.
            core.MaxDuration = timeout ?? TimeSpan.MaxValue;
            if (steps <= 0) throw new ArgumentOutOfRangeException("steps", steps, "Count of steps must exceed zero.");
            if (epsF <= 0 || epsF >= 1) throw new ArgumentOutOfRangeException("epsF", epsF, "Requested function precision epsF must be between <0-1>.");
            if (epsX <= 0 || epsX >= 1) throw new ArgumentOutOfRangeException("epsX", epsX, "Requested parameter precision epsX must be between <0-1>.");
            core.MaxIterations = steps;
            core.Norm = epsF;
            core.ParamNorm = epsX;
            core.Func = function;
            core.DFunc = gradient;
            core.FirstDerivate = gradient != null;
            core.StdDev = new double[x.Length];
            core.Parameters = (double[])x.Clone();
            core.Limits = limits;
            // Unlike Paglis, no parameter takes part in a sum constraint, and SumParams is NaN.
            // Pamres never builds the Paglis constraint rows.
            core.SumParamsIncluded = new bool[x.Length];
            for (var i = 0; i < x.Length; i++)
                core.SumParamsIncluded[i] = false;
            core.SumParams = double.NaN;
            core.EPS = new double[x.Length];
            for (var i = 0; i < x.Length; i++)
                core.EPS[i] = eps;
            core.YValues = target;
            // Results are copied from core. Parameters is the cloned, optimized vector, and
            // YValues holds function evaluated at it.
            var g = core.ExecutePamres();
            return new Minimum<double[], double[]>(core.Parameters, core.YValues, g);
        }
    }
}
