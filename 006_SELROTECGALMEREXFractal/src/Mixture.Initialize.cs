namespace SELROTEC.GALMEREX.Fractal
{
    using System;

    public partial class Mixture
    {
        /// <summary>
        /// Sets the concentrations inside the limits of <paramref name="space"/> so that they add up
        /// to <paramref name="sumBound"/>, either by range width or at random.
        /// </summary>
        /// <returns>False when the limits cannot hold that sum; the mixture is then unchanged.</returns>
        public bool Initialize(double sumBound, Limits space, bool randomized)
        {
            return this.initialize(sumBound, space, randomized);
        }

        /// <summary>
        /// Maps <paramref name="x"/> to concentrations of <paramref name="ingredients"/> inside the
        /// limits of <paramref name="space"/> adding up to <paramref name="sumBound"/>, and stores
        /// them, converted to gravimetric units, in <paramref name="concs"/>.
        /// </summary>
        /// <returns>False when the limits cannot hold that sum; <paramref name="concs"/> is then unchanged.</returns>
        public static bool Initialize(Ingredients ingredients, double sumBound, Limits space, double[] x, double[] concs, double eps)
        {
            if (ingredients == null) throw new ArgumentNullException("ingredients");
            if (space == null) throw new ArgumentNullException("space");
            if (concs == null) throw new ArgumentNullException("concs");
            if (concs.Length != ingredients.Count) throw new ArgumentException("Length of concs and ingredients must match.", "concs");

            var limits = new Limit[ingredients.Count];
            for (int i = 0; i < limits.Length; i++)
                limits[i] = space[ingredients[i]];

            var a = new double[limits.Length];
            if (!Initialize(sumBound, limits, x, a, eps))
                return false;

            ConvertToGravimetric(ingredients, a, space.Unit);
            Array.Copy(a, concs, a.Length);
            return true;
        }

        /// <summary>
        /// Maps x to n values inside the limits that add up to <paramref name="sumBound"/>. Value i
        /// (for i &lt; n-1) lies at fraction x[i] (clamped to [0, 1]) of the interval still open to
        /// it, given the sum and the limits of the values after it; the last value takes the
        /// remainder. x needs n-1 entries (an n-th is ignored) and may be the same array as a.
        /// </summary>
        /// <returns>False when the limits cannot hold the sum within eps; a is then unchanged.</returns>
        internal static unsafe bool Initialize(double sumBound, int n, Limit* space, double* x, double[] a, double eps)
        {
            if (a == null) throw new ArgumentNullException("a");
            if (a.Length < n) throw new ArgumentException("a is shorter than the limits.", "a");
            if (n == 0) return Math.Abs(sumBound) <= eps;

            double lowerSum = 0, upperSum = 0;
            for (int i = 0; i < n; i++)
            {
                lowerSum += space[i].Lower;
                upperSum += space[i].Upper;
            }
            if (double.IsNaN(lowerSum) || double.IsNaN(upperSum) || lowerSum > sumBound + eps || upperSum < sumBound - eps)
                return false;

            // Bounds of the values not yet placed.
            double restLower = lowerSum, restUpper = upperSum, remaining = sumBound;
            var values = new double[n];
            for (int i = 0; i < n - 1; i++)
            {
                restLower -= space[i].Lower;
                restUpper -= space[i].Upper;
                var lo = Math.Max(space[i].Lower, remaining - restUpper);
                var hi = Math.Min(space[i].Upper, remaining - restLower);
                if (hi < lo) hi = lo;
                var f = double.IsNaN(x[i]) ? 0.5 : Math.Min(1, Math.Max(0, x[i]));
                // An open interval has no width to take a fraction of: take its finite end or 0.
                values[i] = double.IsInfinity(hi - lo)
                    ? (double.IsInfinity(lo) ? (double.IsInfinity(hi) ? 0 : hi) : lo)
                    : lo + f * (hi - lo);
                remaining -= values[i];
            }
            values[n - 1] = remaining;
            if (!space[n - 1].IsEnclosed(remaining, eps))
                return false;

            Array.Copy(values, a, n);
            return true;
        }
    }
}
