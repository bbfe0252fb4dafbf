using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
    public static partial class Pamres
    {
        /// <summary>
        /// Runs the Levenberg-Marquardt fit of <see cref="Paglis"/> with only the parameter limits
        /// as constraints (no sum constraint): x ≥ Lower and x ≤ Upper where finite, x = Lower
        /// where both are equal.
        /// </summary>
        internal static MinimizationInfo Execute(PPOptimizer core)
        {
            int n = core.Parameters.Length;
            var rows = new List<double[]>();
            var gt = new List<bool>();
            for (int i = 0; i < n; i++)
            {
                var limit = core.Limits[i];
                if (limit.IsLowerLimited && limit.Lower == limit.Upper)
                {
                    rows.Add(row(n, i, 1, limit.Lower));
                    gt.Add(false);
                    continue;
                }
                if (limit.IsLowerLimited)
                {
                    rows.Add(row(n, i, 1, limit.Lower));
                    gt.Add(true);
                }
                if (limit.IsUpperLimited)
                {
                    rows.Add(row(n, i, -1, -limit.Upper));
                    gt.Add(true);
                }
            }
            return Paglis.Solve(core, rows.ToArray(), gt.ToArray(), "PAMRES");
        }

        static double[] row(int n, int i, double a, double b)
        {
            var r = new double[n + 1];
            r[i] = a;
            r[n] = b;
            return r;
        }
    }
}
