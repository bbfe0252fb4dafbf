using System;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
    /// <summary>
    /// MPFit can accept numerical gradients. But it is better to implement
    /// analytical gradients. This class provides some tools to compute
    /// numerical gradients.
    /// </summary>
    public static class NumericalDerivatives
    {
        /// <summary>
        /// Returns weights to compute a numerical derivative M. This function uses the Fornberg algorithm 
        /// of [Fornberg 1988, in http://www.ams.org/journals/mcom/1988-51-184/S0025-5718-1988-0935077-0/S0025-5718-1988-0935077-0.pdf]. 
        /// As a result it is precise for derivatives of any order and for any set of grid points and it is well 
        /// suited to calculating weights near boundaries.
        /// </summary>
        private static double[,,] calculateWeights(int M, double x0, double[] a)
        {
            // Fornberg recurrence. c[m, n, k] is the weight of node a[k] in the m-th derivative at
            // x0 built from the first n+1 nodes. Only c[M, b-1, *] is read, but every lower order
            // is needed to build it.
            int b = a.Length;
            double[,,] c = new double[M + 1, b, b];
            c[0, 0, 0] = 1.0;
            // d carries the product of node distances from the previous outer pass. It rescales
            // the new diagonal weight c[*, e, e].
            double d = 1.0;
            for (int e = 1; e < b; e++)
            {
                double f = 1;
                for (int g = 0; g < e; g++)
                {
                    double h = a[e] - a[g];
                    f *= h;
                    // Derivative orders above e cannot be formed from e+1 nodes, so they stay
                    // zero.
                    for (int i = 0; i <= Math.Min(e, M); i++)
                    {
                        if (i == 0)
                        {
                            c[i, e, g] = (a[e] - x0) * c[i, e - 1, g] / h;
                        }
                        else
                        {
                            c[i, e, g] = ((a[e] - x0) * c[i, e - 1, g] - i * c[i - 1, e - 1, g]) / h;
                        }
                    } 
                }
                for (int j = 0; j <= Math.Min(e, M); j++)
                {
                    if (j == 0)
                    {
                        c[j, e, e] = -(a[e - 1] - x0) * c[j, e - 1, e - 1] * d / f;
                    }
                    else
                    {
                        c[j, e, e] = (j * c[j - 1, e - 1, e - 1] - (a[e - 1] - x0) * c[j, e - 1, e - 1]) * d / f;
                    }
                }
                // This must run after both inner loops, because the diagonal formula above still
                // needs the product from the previous pass.
                d = f;
            }
            return c;
        }

        /// <summary>
        /// Returns weights to compute a numerical derivative M of the zeroth order of a function 
        /// evaluating it in all points 'a'. The derivative is computed at point 'x0'.
        /// This function uses the Fornberg algorithm of [Fornberg 1988, in http://www.ams.org/journals/mcom/1988-51-184/S0025-5718-1988-0935077-0/S0025-5718-1988-0935077-0.pdf].
        /// As a result it is precise for derivatives of any order and for any set of grid points and it is well 
        /// suited to calculating weights near boundaries.
        /// </summary>
        public static double[] CalculateWeights(int M, double x0, params double[] a)
        {
            // Example: M = 1, x0 = 0, a = {-1, 0, 1} returns {-0.5, 0, 0.5}, the central
            // difference. M must not exceed a.Length - 1, and node values must be distinct or h
            // becomes zero.
            double[,,] c = calculateWeights(M, x0, a);
            double[] b = new double[a.Length];
            // Fetch M-th order derivative for the last calculated set of nested gradients.
            for (int d = 0; d < b.Length; d++)
                b[d] = c[M, b.Length - 1, d];
            return b;
        }

        /// <summary>
        /// Fast, nondifferential, quite imprecise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientFast(Function<double[], double> function, double eps)
        {
            // The closure changes x in place and then restores each component. The caller sees x
            // unchanged afterwards, but the same array must not be evaluated by another thread
            // during the call. y must be function(x) at the unshifted point, because it is reused
            // as the base value.
            return (double[] x, double y, double precision) =>
            {
                var gradient = new double[x.Length];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    var value = x[i];
                    x[i] += eps;                                        
                    // Forward difference, first-order accurate, with one function call per
                    // parameter.
                    gradient[i] = (function(x) - y) / eps;
                    x[i] = value;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Slow, normal, quite precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientNormal(Function<double[], double> function, double eps)
        {
            // Central difference (f(x+h) - f(x-h)) / 2h. It is second-order accurate and needs two
            // calls per parameter. y is not used.
            var eps2 = 2 * eps;
            return (double[] x, double y, double precision) =>
            {
                var gradient = new double[x.Length];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    var value = x[i];
                    x[i] -= eps;
                    var xm = function(x);
                    x[i] = value + eps;
                    var xp = function(x);
                    // Example: f = x², x = 1, eps = 0.1 gives (1.21 - 0.81) / 0.2 = 2, which is
                    // exact for a quadratic.
                    gradient[i] = (xp - xm) / eps2;
                    x[i] = value;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Very slow, but very precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientPrecise(Function<double[], double> function, double eps)
        {
            var eps2 = 2 * eps;
            var eps12 = 12 * eps;
            return (double[] x, double y, double precision) =>
            {
                var gradient = new double[x.Length];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    var value = x[i];
                    x[i] -= eps2;
                    var xM2 = function(x);
                    x[i] = value - eps;
                    var xM1 = function(x);
                    x[i] = value + eps;
                    var xP1 = function(x);
                    x[i] = value + eps2;
                    var xP2 = function(x);
                    // Five-point stencil (f(x-2h) - 8f(x-h) + 8f(x+h) - f(x+2h)) / 12h. It is
                    // fourth-order accurate, exact for cubics, and needs four calls per parameter.
                    gradient[i] = (xM2 - 8 * xM1 + 8 * xP1 - xP2) / eps12;
                    x[i] = value;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Depending on desired precision returns an approperiate implementation of the gradient function.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientAdaptive(Function<double[], double> function, double eps)
        {
            var fast = GradientFast(function, eps);
            var normal = GradientNormal(function, eps);
            var precise = GradientPrecise(function, eps);
            return (double[] x, double y, double precision) =>
            {
                // The precision value chooses the stencil: above 1e-4 uses forward, from above
                // 1e-6 up to 1e-4 uses central, and 1e-6 or lower uses the five-point stencil. All
                // three closures are built once, outside the returned delegate.
                if (precision > 0.0001)
                {
                    return fast(x, y, precision);
                }
                else if (precision > 0.000001)
                {
                    return normal(x, y, precision);
                }
                return precise(x, y, precision);
            };
        }

        /// <summary>
        /// Fast, nondifferential, quite imprecise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <param name="limits">Limits of the individual parameters.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientFast(Function<double[], double> function, double eps, Limit[] limits)
        {
            // A parameter whose range is narrower than |eps| cannot be stepped inside its limits,
            // so its gradient component is fixed to 0. limits must be at least as long as x.
            var inLimits = new bool[limits.Length];
            for (int i = 0; i < limits.Length; i++)
                inLimits[i] = limits[i].Lower + Math.Abs(eps) <= limits[i].Upper;

            return (double[] x, double y, double precision) =>
            {
                var gradient = new double[x.Length];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    if (inLimits[i])
                    {
                        // Flips the step direction so the probe stays within the limits. eps is
                        // captured by the closure, so a flip carries over to later components and
                        // later calls.
                        if (x[i] + eps > limits[i].Upper) eps = -eps;
                        if (x[i] + eps < limits[i].Lower) eps = -eps;
                        var value = x[i];
                        x[i] += eps;
                        gradient[i] = (function(x) - y) / eps;
                        x[i] = value;
                    }
                    else gradient[i] = 0;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Slow, normal, quite precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <param name="limits">Limits of the individual parameters.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientNormal(Function<double[], double> function, double eps, Limit[] limits)
        {
            var eps2 = 2 * eps;
            var inLimits = new bool[limits.Length];
            for (int i = 0; i < limits.Length; i++)
                inLimits[i] = limits[i].Lower + Math.Abs(eps) <= limits[i].Upper;

            return (double[] x, double y, double precision) =>
            {
                var gradient = new double[x.Length];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    if (inLimits[i])
                    {
                        var value = x[i];
                        // Each side is used only if its probe stays within the limits. If one side
                        // leaves the range, the method falls back to a one-sided difference
                        // against y. Then y must be function(x) at the unshifted point.
                        var mLimit = (x[i] = value - eps) >= limits[i].Lower;
                        var xm = mLimit ? function(x) : 0;
                        var pLimit = (x[i] = value + eps) <= limits[i].Upper;
                        var xp = pLimit ? function(x) : 0;
                        // When both probes are out of range, the method still takes the forward
                        // branch, but xp is then 0 and not a function value.
                        gradient[i] = mLimit && pLimit ? (xp - xm) / eps2 : mLimit ? (y - xm) / eps : (xp - y) / eps;
                        x[i] = value;
                    }
                    else gradient[i] = 0;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Very slow, but very precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <param name="limits">Limits of the individual parameters.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientPrecise(Function<double[], double> function, double eps, Limit[] limits)
        {
            var eps2 = 2 * eps;
            var eps6 = 6 * eps;
            var eps12 = 12 * eps;

            var inLimits = new bool[limits.Length];
            for (int i = 0; i < limits.Length; i++)
                inLimits[i] = limits[i].Lower + Math.Abs(eps) <= limits[i].Upper;

            return (double[] x, double y, double precision) =>
            {
                var gradient = new double[x.Length];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    if (inLimits[i])
                    {
                        var value = x[i];

                        // In this method and in GradientPreciseQ, xM2/xP2 hold the probes at ±eps
                        // and xM1/xP1 hold the probes at ±2eps. This is the reverse of the names
                        // in the unbounded versions. Keep the formulas below consistent with this.
                        var mLimit1 = false;
                        var mLimit2 = (x[i] = value - eps) >= limits[i].Lower;
                        var xM1 = 0.0;
                        var xM2 = mLimit2 ? function(x) : 0;
                        // The ±2eps probe is tried only if the ±eps probe on the same side is
                        // within the limits.
                        if (mLimit2) xM1 = (mLimit1 = (x[i] = value - eps2) >= limits[i].Lower) ? function(x) : 0;

                        var pLimit1 = false;
                        var pLimit2 = (x[i] = value + eps) <= limits[i].Upper;
                        var xP1 = 0.0;
                        var xP2 = pLimit2 ? function(x) : 0;
                        if (pLimit2) xP1 = (pLimit1 = (x[i] = value + eps2) <= limits[i].Upper) ? function(x) : 0;

                        // The branches pick the most accurate stencil that the available probes
                        // allow. With all four probes it uses the five-point formula. With three
                        // on one side it uses a second-order one-sided formula, such as (3f(x) -
                        // 4f(x-h) + f(x-2h)) / 2h. With a single probe it falls back to a plain
                        // difference with y.
                        if (mLimit2)
                        {
                            if (pLimit2)
                            {
                                if (mLimit1)
                                {
                                    if (pLimit1)
                                        gradient[i] = (xM1 - 8 * xM2 + 8 * xP2 - xP1) / eps12;
                                    else
                                        gradient[i] = (xM1 - 6 * xM2 + 3 * y + 2 * xP2) / eps6;
                                }
                                else
                                    if (pLimit1)
                                        gradient[i] = (-2 * xM2 - 3 * y + 6 * xP2 - xP1) / eps6;
                                    else
                                        gradient[i] = (xP2 - xM2) / eps2;
                            }
                            else
                                if (mLimit1)
                                    gradient[i] = (3 * y - 4 * xM2 + xM1) / eps2;
                                else
                                    gradient[i] = (y - xM2) / eps;
                        }
                        else
                            if (pLimit1)
                                gradient[i] = (-3 * y + 4 * xP2 - xP1) / eps2;
                            else
                                gradient[i] = (xP2 - y) / eps;

                        // The unshifted value must be restored before the next component.
                        // Otherwise later probes would be taken from a displaced point.
                        x[i] = value;
                    }
                    else gradient[i] = 0;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Depending on desired precision returns an approperiate implementation of the gradient function.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <param name="limits">Limits of the individual parameters.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double> GradientAdaptive(Function<double[], double> function, double eps, Limit[] limits)
        {
            // This works the same as the unbounded adaptive version, but each stencil respects the
            // limits.
            var fast = GradientFast(function, eps, limits);
            var normal = GradientNormal(function, eps, limits);
            var precise = GradientPrecise(function, eps, limits);
            return (double[] x, double y, double precision) =>
            {
                if (precision > 0.0001)
                {
                    return fast(x, y, precision);
                }
                else if (precision > 0.000001)
                {
                    return normal(x, y, precision);
                }
                return precise(x, y, precision);
            };
        }

        /// <summary>
        /// Fast, nondifferential, quite imprecise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientFastQ(Function<double[], double[]> function, double eps)
        {
            // These are the vector-valued variants. gradient[i][j] is d output j / d parameter i,
            // so rows are indexed by parameter and not by output. y.Length sets the row length,
            // and function(x) must return at least that many values.
            return (double[] x, double[] y, double precision) =>
            {
                var gradient = new double[x.Length][];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    gradient[i] = new double[y.Length];
                    var value = x[i];
                    x[i] += eps;
                    var xx = function(x);
                    // y must equal function(x) at the unshifted point. Here it is the only base
                    // value used.
                    for (var j = 0; j < y.Length; j++) gradient[i][j] = (xx[j] - y[j]) / eps;
                    x[i] = value;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Slow, normal, quite precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientNormalQ(Function<double[], double[]> function, double eps)
        {
            var eps2 = 2 * eps;
            return (double[] x, double[] y, double precision) =>
            {
                var gradient = new double[x.Length][];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    gradient[i] = new double[y.Length];
                    var value = x[i];
                    x[i] -= eps;
                    var xm = function(x);
                    x[i] = value + eps;
                    var xp = function(x);
                    // y is used only for its length.
                    for (var j = 0; j < y.Length; j++) gradient[i][j] = (xp[j] - xm[j]) / eps2;
                    x[i] = value;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Very slow, but very precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientPreciseQ(Function<double[], double[]> function, double eps)
        {
            var eps2 = 2 * eps;
            var eps12 = 12 * eps;
            return (double[] x, double[] y, double precision) =>
            {
                var gradient = new double[x.Length][];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    gradient[i] = new double[y.Length];
                    var value = x[i];
                    x[i] -= eps2;
                    var xM2 = function(x);
                    x[i] = value - eps;
                    var xM1 = function(x);
                    x[i] = value + eps;
                    var xP1 = function(x);
                    x[i] = value + eps2;
                    var xP2 = function(x);
                    // Same five-point stencil, applied to each output separately. It needs four
                    // evaluations of the whole vector per parameter.
                    for (var j = 0; j < y.Length; j++) gradient[i][j] = (xM2[j] - 8 * xM1[j] + 8 * xP1[j] - xP2[j]) / eps12;
                    x[i] = value;
                }
                return gradient;
            };
        }

        /// <summary>
        /// Depending on desired precision returns an approperiate implementation of the gradient function.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientAdaptiveQ(Function<double[], double[]> function, double eps)
        {
            var fast = GradientFastQ(function, eps);
            var normal = GradientNormalQ(function, eps);
            var precise = GradientPreciseQ(function, eps);
            return (double[] x, double[] y, double precision) =>
            {
                if (precision > 0.0001)
                {
                    return fast(x, y, precision);
                }
                else if (precision > 0.000001)
                {
                    return normal(x, y, precision);
                }
                return precise(x, y, precision);
            };
        }

        /// <summary>
        /// Fast, nondifferential, quite imprecise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientFastQ(Function<double[], double[]> function, double eps, Limit[] limits)
        {
            // Parameters with too narrow a range keep an all-zero row, because the row is
            // allocated before this check.
            var inLimits = new bool[limits.Length];
            for (int i = 0; i < limits.Length; i++)
                inLimits[i] = limits[i].Lower + Math.Abs(eps) <= limits[i].Upper;

            return (double[] x, double[] y, double precision) =>
            {
                var gradient = new double[x.Length][];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    gradient[i] = new double[y.Length];
                    if (inLimits[i])
                    {
                        // As in the scalar version, the flipped sign of eps persists across
                        // components and calls.
                        if (x[i] + eps > limits[i].Upper) eps = -eps;
                        if (x[i] + eps < limits[i].Lower) eps = -eps;
                        var value = x[i];
                        x[i] += eps;
                        var xx = function(x);
                        for (var j = 0; j < y.Length; j++) gradient[i][j] = (xx[j] - y[j]) / eps;
                        x[i] = value;
                    }
                }
                return gradient;
            };
        }

        /// <summary>
        /// Slow, normal, quite precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientNormalQ(Function<double[], double[]> function, double eps, Limit[] limits)
        {
            var eps2 = 2 * eps;
            var inLimits = new bool[limits.Length];
            for (int i = 0; i < limits.Length; i++)
                inLimits[i] = limits[i].Lower + Math.Abs(eps) <= limits[i].Upper;

            return (double[] x, double[] y, double precision) =>
            {
                var gradient = new double[x.Length][];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    gradient[i] = new double[y.Length];
                    if (inLimits[i])
                    {
                        // gi is the row still filled with zeros. It stands in for any probe that
                        // was not evaluated, so no extra array is allocated.
                        var gi = gradient[i];
                        var value = x[i];
                        var mLimit = (x[i] = value - eps) >= limits[i].Lower;
                        var xm = mLimit ? function(x) : gi;
                        var pLimit = (x[i] = value + eps) <= limits[i].Upper;
                        var xp = pLimit ? function(x) : gi;

                        // If both probes are out of range, the last branch runs, and xp is then
                        // the zero row.
                        if (mLimit && pLimit)
                            for (var j = 0; j < y.Length; j++) gradient[i][j] = (xp[j] - xm[j]) / eps2;
                        else if (mLimit)
                            for (var j = 0; j < y.Length; j++) gradient[i][j] = (y[j] - xm[j]) / eps;
                        else 
                            for (var j = 0; j < y.Length; j++) gradient[i][j] = (xp[j] - y[j]) / eps;

                        x[i] = value;
                    }
                }
                return gradient;
            };
        }

        /// <summary>
        /// Very slow, but very precise gradient.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientPreciseQ(Function<double[], double[]> function, double eps, Limit[] limits)
        {
            var eps2 = 2 * eps;
            var eps6 = 6 * eps;
            var eps12 = 12 * eps;

            var inLimits = new bool[limits.Length];
            for (int i = 0; i < limits.Length; i++)
                inLimits[i] = limits[i].Lower + Math.Abs(eps) <= limits[i].Upper;

            return (double[] x, double[] y, double precision) =>
            {
                var gradient = new double[x.Length][];
                var count = x.Length;
                for (var i = 0; i < count; i++)
                {
                    gradient[i] = new double[y.Length];
                    if (inLimits[i])
                    {
                        // The zero row gi fills in for any probe outside the limits. It is read
                        // only in branches that exclude it, except for the final fallback.
                        var gi = gradient[i];

                        var value = x[i];

                        var mLimit1 = false;
                        var mLimit2 = (x[i] = value - eps) >= limits[i].Lower;
                        var xM1 = gi;
                        var xM2 = mLimit2 ? function(x) : gi;
                        // As in the scalar version, the second-step probe is attempted only when
                        // the first-step probe on that side is valid.
                        if (mLimit2) xM1 = (mLimit1 = (x[i] = value - eps2) >= limits[i].Lower) ? function(x) : gi;

                        var pLimit1 = false;
                        var pLimit2 = (x[i] = value + eps) <= limits[i].Upper;
                        var xP1 = gi;
                        var xP2 = pLimit2 ? function(x) : gi;
                        if (pLimit2) xP1 = (pLimit1 = (x[i] = value + eps2) <= limits[i].Upper) ? function(x) : gi;

                        if (mLimit2)
                        {
                            if (pLimit2)
                            {
                                if (mLimit1)
                                {
                                    if (pLimit1)
                                        for (var j = 0; j < y.Length; j++) gradient[i][j] = (xM1[j] - 8 * xM2[j] + 8 * xP2[j] - xP1[j]) / eps12;
                                    else
                                        for (var j = 0; j < y.Length; j++) gradient[i][j] = (xM1[j] - 6 * xM2[j] + 3 * y[j] + 2 * xP2[j]) / eps6;
                                }
                                else
                                    if (pLimit1)
                                        for (var j = 0; j < y.Length; j++) gradient[i][j] = (-2 * xM2[j] - 3 * y[j] + 6 * xP2[j] - xP1[j]) / eps6;
                                    else
                                        for (var j = 0; j < y.Length; j++) gradient[i][j] = (xP2[j] - xM2[j]) / eps2;
                            }
                            else
                                if (mLimit1)
                                    for (var j = 0; j < y.Length; j++) gradient[i][j] = (3 * y[j] - 4 * xM2[j] + xM1[j]) / eps2;
                                else
                                    for (var j = 0; j < y.Length; j++) gradient[i][j] = (y[j] - xM2[j]) / eps;
                        }
                        else
                            if (pLimit1)
                                for (var j = 0; j < y.Length; j++) gradient[i][j] = (-3 * y[j] + 4 * xP2[j] - xP1[j]) / eps2;
                            else
                                for (var j = 0; j < y.Length; j++) gradient[i][j] = (xP2[j] - y[j]) / eps;

                        // Restore the parameter before moving to the next one, so each row is
                        // measured around the same point.
                        x[i] = value;
                    }
                }
                return gradient;
            };
        }

        /// <summary>
        /// Depending on desired precision returns an approperiate implementation of the gradient function.
        /// </summary>
        /// <param name="function">An objective function.</param>
        /// <param name="eps">A weight of a gradient component.</param>
        /// <returns>A gradient function.</returns>
        public static FunctionGradient<double[], double[]> GradientAdaptiveQ(Function<double[], double[]> function, double eps, Limit[] limits)
        {
            // These follow the same precision thresholds as the other adaptive builders.
            var fast = GradientFastQ(function, eps, limits);
            var normal = GradientNormalQ(function, eps, limits);
            var precise = GradientPreciseQ(function, eps, limits);
            return (double[] x, double[] y, double precision) =>
            {
                if (precision > 0.0001)
                {
                    return fast(x, y, precision);
                }
                else if (precision > 0.000001)
                {
                    return normal(x, y, precision);
                }
                return precise(x, y, precision);
            };
        }
    }
}
