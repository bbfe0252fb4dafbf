using System;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
    /// <summary>
    /// Class Paglis implements Marquardt-Levenberg optimizer with geodesic acceleration under constraints in 
    /// exactly the same way as C++ program PaglisAccel performs it. As a result its behavior is very similar.
    /// It can be used in quite the same ways as C# class MPFit could be used if one is interested only
    /// in the Marquardt-Levenberg&apos;s computations. MPFit and Paglis perform quite the same if no
    /// constraints are present.
    /// </summary>
    /// <remarks>
    /// The Levenberg-Marquardt algorithm captures how a model behaves in a neighbourhood of the
    /// current point, by fitting a plane there. This typically allows it to move on the surface
    /// more cleverly than if we only used the gradients at individual points. Geodesic acceleration
    /// uses the second order derivatives to get the same insight.
    /// </remarks>
    public static partial class Paglis
    {
        /// <summary>
        /// Minimizes a parameter vector in order to fit an objective function. 
        /// </summary>
        /// <param name="steps">Steps of a Levenberg-Marquardt algorithm.</param>
        /// <param name="step">An optional callback called after each invocation of the objective function.</param>
        /// <param name="function">A multidimensional, single valued, parameter driven objective function that can be optimized.</param>
        /// <param name="epsF">Desired precision of the function. 0 &lt; epsF &lt; 1.</param>
        /// <param name="length">Length of the vector returned by the objective function.</param>
        /// <param name="gradient">The objective function&apos;s gradient computing analytically.</param>
        /// <param name="epsG">Desired gradient precision. An optimization stops if a modulo of a squared
        ///             gradient vector drops to this epsG or lower.</param>
        /// <param name="limits">Limits for the individual parameters.</param>
        /// <param name="x">Initial parameter values.</param>
        /// <param name="epsX">Tentative parameter precision.</param>
        /// <param name="timeout">Optional timeout for the whole minimization or null if there is no timeout.</param>
        /// <param name="stop">Optional callback to stop the algorithm.</param>
        /// <returns>Minimal value.</returns>
        public static Minimum<double[], double[]> Minimize(int steps, Step<double[]> step, Function<double[], double[]> function, double epsF, int length, FunctionGradient<double[], double[]> gradient, double epsG, Limit[] limits, double[] x, double epsX, TimeSpan? timeout = null, Stop<double[], double[]> stop = null)
        {
            // The target is a zero vector of the given length, so the outputs of function are
            // driven toward zero. eps is NaN because the analytical gradient is used in its place.
            return Minimize(steps, step, function, epsF, gradient, double.NaN, epsG, limits, x, epsX, new double[length], timeout, stop);
        }
        
        /// <summary>
        /// Minimizes a parameter vector in order to fit an objective function. 
        /// </summary>
        /// <param name="steps">Steps of a Levenberg-Marquardt algorithm.</param>
        /// <param name="step">An optional callback called after each invocation of the objective function.</param>
        /// <param name="function">A multidimensional, single valued, parameter driven objective function that can be optimized.</param>
        /// <param name="epsF">Desired precision of the function. 0 &lt; epsF &lt; 1.</param>
        /// <param name="length">Required vector length.</param>
        /// <param name="eps">Optimization accuracy of the individual parameters.</param>
        /// <param name="epsG">Desired gradient precision. An optimization stops if a modulo of a squared
        ///             gradient vector drops to this epsG or lower.</param>
        /// <param name="limits">Limits for the individual parameters.</param>
        /// <param name="x">Initial parameter values.</param>
        /// <param name="epsX">Tentative parameter precision.</param>
        /// <param name="timeout">Optional timeout for the whole minimization or null if there is no timeout.</param>
        /// <param name="stop">Optional callback to stop the algorithm.</param>
        /// <returns>Minimal value.</returns>
        public static Minimum<double[], double[]> Minimize(int steps, Step<double[]> step, Function<double[], double[]> function, double epsF, int length, double eps, double epsG, Limit[] limits, double[] x, double epsX, TimeSpan? timeout = null, Stop<double[], double[]> stop = null)
        {
            // Passing a null gradient makes the optimizer use numerical derivatives with step eps
            // for every parameter.
            return Minimize(steps, step, function, epsF, null, eps, epsG, limits, x, epsX, new double[length], timeout, stop);
        }

        static Minimum<double[], double[]> Minimize(int steps, Step<double[]> step, Function<double[], double[]> function, double epsF, FunctionGradient<double[], double[]> gradient, double eps, double epsG, Limit[] limits, double[] x, double epsX, double[] target, TimeSpan? timeout = null, Stop<double[], double[]> stop = null)
        {
            var core = new PPOptimizer();
            if (step != null)
            {
                // The callback is installed only when step is given. Without step, the stop
                // callback is never consulted, and only the timeout or iteration count ends the
                // run.
                core.OnNextIteration = (ref bool proceed, double[] yValues, double[] Parameters) =>
                {
                    step(Parameters);
                    // The iteration count is narrowed to int for the stop callback.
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
            // The input array is cloned, so the caller's x is not modified. The result comes back
            // in the returned Minimum.
            core.Parameters = (double[])x.Clone();
            core.Limits = limits;
            core.SumParamsIncluded = new bool[x.Length];
            for (var i = 0; i < x.Length; i++)
                core.SumParamsIncluded[i] = true;
            // The sum of the starting parameters becomes a fixed-sum equality constraint that
            // covers every parameter. If the sum is exactly 0, no sum constraint is generated.
            var sum = 0.0;
            for (var i = 0; i < x.Length; i++)
                sum += x[i];
            core.SumParams = sum;
            core.EPS = new double[x.Length];
            for (var i = 0; i < x.Length; i++)
                core.EPS[i] = eps;
            core.YValues = target;
            // ExecutePaglis validates the setup and throws if limits or EPS do not match x.Length.
            // Afterwards it re-evaluates function at the final parameters into YValues.
            var g = core.ExecutePaglis();
            return new Minimum<double[], double[]>(core.Parameters, core.YValues, g);
        }
    }
}
