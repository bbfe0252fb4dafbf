using System;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Optimizers;
using Xunit;

namespace Fractal.Tests.Recipe
{
    [Collection("Recipe")]
    public class RecipeSmokeTests
    {
        /// <summary>
        /// A 1:1 mix of blue and white (Ingredients, Duncan.Mix, KM) lies between the two toners
        /// at every wavelength, and Duncan's K/S is the concentration-weighted mean.
        /// </summary>
        [Fact]
        public void KmOneToOneMixLiesBetweenItsToners()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var geo = DF100InFactory.Geo;
            var white = km.Predict(new Mixture(product["White"]))[geo];
            var blue = km.Predict(new Mixture(product["Blue"]))[geo];
            var mix = km.Predict(Paints.Mix(product, 0.5, 0.5, 0))[geo];
            for (int i = 0; i < Paints.Range.Count; i++)
            {
                Assert.InRange(mix[i], blue[i] + 1e-6, white[i] - 1e-6);
                var q = (0.01 + 0.05 + 2.0 * Paints.T(i) * Paints.T(i)) / 1.1;
                Assert.Equal(KM.PredictReflectance(0, q, 1), km.Saunderson[geo].ApplyToPaint(mix[i], i), 9);
            }
        }

        [Fact]
        public void LbfgsbStaysInsideItsBounds()
        {
            Function<double[], double> f = x => (x[0] - 2) * (x[0] - 2) + (x[1] + 1) * (x[1] + 1) + x[0] * x[1];
            // The third parameter is pinned by its limits.
            var limits = new[] { new Limit(0, 1), new Limit(0, 1), new Limit(0.2, 0.2) };
            var min = LBFGSB.Minimize(100, null, f, 1e-12, NumericalDerivatives.GradientPrecise(f, 1e-6, limits), 1e-10, limits, new[] { 0.5, 0.5, 0.5 }, 1e-10, 5);
            Assert.Equal(new[] { 1, 0, 0.2 }, min.X, new Tolerance(1e-6));
            Assert.Equal(2, min.Y, 6);
            Assert.NotEqual(MinimizationInfo.MaximumIterations, min.Info);
        }

        /// <summary>
        /// Paglis fits x to (0.7, 0.7, 0.1) keeping the starting sum 1 and x ≥ 0: the sum
        /// constraint and one bound end active at (0.5, 0.5, 0); an open upper side takes no part.
        /// Pamres keeps only the bounds.
        /// </summary>
        [Fact]
        public void PaglisFitsUnderItsSumAndBounds()
        {
            var t = new[] { 0.7, 0.7, 0.1 };
            var limits = new[] { Limit.RatioLimited, Limit.RatioLimited, Limit.Positive };
            Function<double[], double[]> f = x => new[] { x[0] - t[0], x[1] - t[1], x[2] - t[2] };
            var paglis = Paglis.Minimize(50, null, f, 1e-12, 3, 1e-7, 1e-12, limits, new[] { 1 / 3.0, 1 / 3.0, 1 / 3.0 }, 1e-12);
            Assert.Equal(new[] { 0.5, 0.5, 0 }, paglis.X, new Tolerance(1e-6));
#pragma warning disable CS0618
            var pamres = Pamres.Minimize(50, null, f, 1e-12, 3, 1e-7, 1e-12, new[] { Limit.RatioLimited, new Limit(0, 0.5), Limit.Positive }, new[] { 0.2, 0.2, 0.2 }, 1e-12);
#pragma warning restore CS0618
            Assert.Equal(new[] { 0.7, 0.5, 0.1 }, pamres.X, new Tolerance(1e-6));
        }

        sealed class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            readonly double eps;
            public Tolerance(double eps) { this.eps = eps; }
            public bool Equals(double a, double b) { return Math.Abs(a - b) <= eps; }
            public int GetHashCode(double d) { return 0; }
        }
    }
}
