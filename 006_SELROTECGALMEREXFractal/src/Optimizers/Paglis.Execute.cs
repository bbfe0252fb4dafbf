using System;
using System.Globalization;
using System.IO;
using System.Text;
using MathNet.Numerics.LinearAlgebra;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
    public static partial class Paglis
    {
        /// <summary>
        /// Runs the constrained Levenberg-Marquardt fit on the settings of <paramref name="core"/>
        /// under the linear constraints PreparePaglisConstraints built (row i: coefficients, then
        /// the right-hand side; <paramref name="constraintGt"/>[i] true means "≥", false "=").
        /// </summary>
        internal static unsafe MinimizationInfo Execute(PPOptimizer core, bool* constraintGt)
        {
            var rows = new double[core.nrConstraints][];
            var gt = new bool[core.nrConstraints];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = core.constraints[i];
                gt[i] = constraintGt[i];
            }
            return Solve(core, rows, gt, "PAGLIS");
        }

        /// <summary>
        /// Levenberg-Marquardt least squares of core.Func(Parameters) against core.YValues under
        /// linear equality and inequality constraints. Each damped step solves its quadratic model
        /// by an active-set method; the linear algebra is MathNet.Numerics'. Stops on a relative
        /// reduction of the sum of squares below Norm, a step below ParamNorm, MaxIterations,
        /// MaxDuration or NextIteration returning false. Fills Parameters, Iterations, StdDev,
        /// Covariances, AsymptoticCorrelations and ResVar.
        /// </summary>
        internal static MinimizationInfo Solve(PPOptimizer core, double[][] rows, bool[] gt, string name)
        {
            int n = core.Parameters.Length;
            var target = (double[])core.YValues.Clone();
            var x = (double[])core.Parameters.Clone();
            var log = PPOptimizer.Logging ? new StringBuilder(name).AppendLine() : null;

            // Start from the nearest point that meets the constraints.
            x = add(x, step(Matrix<double>.Build.DenseIdentity(n), new double[n], x, rows, gt));

            double[] y = core.Func(x);
            double cost = sumOfSquares(y, target);
            double mu = 1e-3;
            core.Iterations = 0;
            var info = MinimizationInfo.Working;
            while (info == MinimizationInfo.Working)
            {
                if (!core.NextIteration(y, x)) { info = MinimizationInfo.UserIntervention; break; }
                if (core.Iterations >= core.MaxIterations) { info = MinimizationInfo.MaximumIterations; break; }
                if (core.Duration >= core.MaxDuration) { info = MinimizationInfo.MaximumTime; break; }
                if (cost == 0) { info = MinimizationInfo.ConvergenceOnFunction; break; }

                var J = jacobian(core, x, y);
                var r = Vector<double>.Build.Dense(y.Length, j => y[j] - target[j]);
                var g = (J.TransposeThisAndMultiply(r)).ToArray();
                var H0 = J.TransposeThisAndMultiply(J);
                double floor = 0;
                for (int i = 0; i < n; i++) floor = Math.Max(floor, H0[i, i]);
                floor = floor > 0 ? floor * 1e-12 : 1;

                double[] xn = null, yn = null, delta = null;
                double costn = cost;
                while (true)
                {
                    var H = H0.Clone();
                    for (int i = 0; i < n; i++) H[i, i] += mu * Math.Max(H0[i, i], floor);
                    delta = step(H, g, x, rows, gt);
                    if (norm(delta) == 0) { info = MinimizationInfo.ConvergenceOnGradient; break; }
                    xn = add(x, delta);
                    yn = core.Func(xn);
                    costn = sumOfSquares(yn, target);
                    if (costn < cost) { mu = Math.Max(mu / 10, 1e-15); break; }
                    mu *= 10;
                    // No damped step lowers the sum any more: the point is as good as it gets.
                    if (mu > 1e16) { info = MinimizationInfo.ConvergenceOnFunction; break; }
                }
                if (info != MinimizationInfo.Working) break;

                core.Iterations++;
                if (log != null)
                {
                    log.AppendFormat(CultureInfo.InvariantCulture, "{0,6}", core.Iterations);
                    log.AppendFormat(CultureInfo.InvariantCulture, PPOptimizer.DOUBLEFORMATSPACED, costn);
                    foreach (var p in xn) log.AppendFormat(CultureInfo.InvariantCulture, PPOptimizer.DOUBLEFORMATSPACED, p);
                    log.AppendLine();
                }
                if (cost - costn <= core.Norm * cost) info |= MinimizationInfo.ConvergenceOnFunction;
                if (norm(delta) <= core.ParamNorm * (norm(x) + core.ParamNorm)) info |= MinimizationInfo.ConvergenceOnParameter;
                x = xn; y = yn; cost = costn;
            }

            Array.Copy(x, core.Parameters, n);
            statistics(core, x, y, target, cost);
            if (log != null)
                File.AppendAllText(core.LogFilename, log.AppendLine(info.ToString()).ToString());
            return info;
        }

        static double[] add(double[] x, double[] delta)
        {
            var r = new double[x.Length];
            for (int i = 0; i < r.Length; i++) r[i] = x[i] + delta[i];
            return r;
        }

        static double norm(double[] v)
        {
            double s = 0;
            foreach (var d in v) s += d * d;
            return Math.Sqrt(s);
        }

        static double sumOfSquares(double[] y, double[] target)
        {
            double s = 0;
            for (int j = 0; j < target.Length; j++) s += (y[j] - target[j]) * (y[j] - target[j]);
            return double.IsNaN(s) ? double.PositiveInfinity : s;
        }

        /// <summary>
        /// Jacobian (values × parameters): the analytic gradient when given (its row i holds the
        /// derivatives of all values by parameter i), else forward differences with step EPS[i],
        /// taken backwards where the forward step would leave the parameter's limits.
        /// </summary>
        static Matrix<double> jacobian(PPOptimizer core, double[] x, double[] y)
        {
            int n = x.Length, m = core.YValues.Length;
            var J = Matrix<double>.Build.Dense(m, n);
            if (core.FirstDerivate && core.DFunc != null)
            {
                var d = core.DFunc((double[])x.Clone(), y, core.Norm);
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < m; j++)
                        J[j, i] = d[i][j];
                return J;
            }
            var xh = (double[])x.Clone();
            for (int i = 0; i < n; i++)
            {
                var h = core.EPS[i];
                if (double.IsNaN(h) || h <= 0) h = 1.4901161193847656e-8 * Math.Max(1, Math.Abs(x[i]));
                if (x[i] + h > core.Limits[i].Upper) h = -h;
                xh[i] = x[i] + h;
                var yh = core.Func(xh);
                for (int j = 0; j < m; j++) J[j, i] = (yh[j] - y[j]) / h;
                xh[i] = x[i];
            }
            return J;
        }

        /// <summary>
        /// Active-set solution of min gᵀδ + ½δᵀHδ subject to the rows at x + δ. Equalities and the
        /// inequalities active (or violated) at x form the working set; a working inequality with
        /// a negative multiplier is released, a blocking inactive one is added. If the set does not
        /// settle, the last step is shortened to stay feasible.
        /// </summary>
        static double[] step(Matrix<double> H, double[] g, double[] x, double[][] rows, bool[] gt)
        {
            int n = x.Length, c = rows.Length;
            var slack = new double[c];
            var working = new bool[c];
            for (int j = 0; j < c; j++)
            {
                double ax = 0;
                for (int i = 0; i < n; i++) ax += rows[j][i] * x[i];
                slack[j] = ax - rows[j][n];
                working[j] = !gt[j] || slack[j] <= tolerance(rows[j][n]);
            }

            double[] delta = new double[n];
            for (int round = 0; round <= 2 * c + 2; round++)
            {
                int w = 0;
                for (int j = 0; j < c; j++) if (working[j]) w++;
                var K = Matrix<double>.Build.Dense(n + w, n + w);
                var rhs = Vector<double>.Build.Dense(n + w);
                K.SetSubMatrix(0, 0, H);
                for (int i = 0; i < n; i++) rhs[i] = -g[i];
                var index = new int[w];
                for (int j = 0, k = 0; j < c; j++)
                {
                    if (!working[j]) continue;
                    index[k] = j;
                    for (int i = 0; i < n; i++)
                    {
                        K[n + k, i] = rows[j][i];
                        K[i, n + k] = -rows[j][i];
                    }
                    rhs[n + k] = -slack[j];
                    k++;
                }
                var solution = K.Svd(true).Solve(rhs);
                for (int i = 0; i < n; i++) delta[i] = solution[i];

                // Release the working inequality (met at x) with the most negative multiplier.
                int release = -1;
                double most = -1e-12;
                for (int k = 0; k < w; k++)
                {
                    int j = index[k];
                    if (gt[j] && slack[j] >= -tolerance(rows[j][n]) && solution[n + k] < most)
                    {
                        most = solution[n + k];
                        release = j;
                    }
                }
                if (release >= 0) { working[release] = false; continue; }

                // Add the inactive inequality that blocks the step first.
                int block = -1;
                double alpha = 1;
                for (int j = 0; j < c; j++)
                {
                    if (working[j]) continue;
                    double ad = 0;
                    for (int i = 0; i < n; i++) ad += rows[j][i] * delta[i];
                    if (ad < 0 && slack[j] + ad < 0)
                    {
                        var t = slack[j] / -ad;
                        if (t < alpha) { alpha = t; block = j; }
                    }
                }
                if (block < 0) break;
                if (round == 2 * c + 2)
                {
                    for (int i = 0; i < n; i++) delta[i] *= alpha;
                    break;
                }
                working[block] = true;
            }
            return delta;
        }

        /// <summary>An open side (infinite right-hand side) is never met, so it never enters the working set.</summary>
        static double tolerance(double b)
        {
            return double.IsInfinity(b) ? 0 : 1e-10 * (1 + Math.Abs(b));
        }

        /// <summary>
        /// Residual variance s² = SSR / (values - parameters) and covariance s²·(JᵀJ)⁺ at the
        /// result; StdDev is the root of its diagonal. Covariances and AsymptoticCorrelations hold
        /// the lower triangle row by row.
        /// </summary>
        static void statistics(PPOptimizer core, double[] x, double[] y, double[] target, double cost)
        {
            int n = x.Length;
            var J = jacobian(core, x, y);
            var dof = Math.Max(1, target.Length - n);
            core.ResVar = cost / dof;
            var C = J.TransposeThisAndMultiply(J).PseudoInverse() * core.ResVar;
            for (int i = 0, k = 0; i < n; i++)
            {
                core.StdDev[i] = Math.Sqrt(Math.Max(0, C[i, i]));
                for (int j = 0; j <= i; j++, k++)
                {
                    core.Covariances[k] = C[i, j];
                    var d = Math.Sqrt(C[i, i] * C[j, j]);
                    core.AsymptoticCorrelations[k] = d > 0 ? C[i, j] / d : 0;
                }
            }
        }
    }
}
