using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Optimizers;
using Xunit;

namespace Fractal.Tests.Recipe
{
    [Collection("Recipe")]
    public class RecipeRuleTests
    {
        /// <summary>A mixture over a toner's limit is reported, and enforcing brings it inside at the same sum.</summary>
        [Fact]
        public void MixtureOutsideItsLimits()
        {
            var product = Paints.Product();
            var limits = new Limits(Limit.RatioLimited, Model.Units.Gravimetric) { { "Blue", new Limit(0, 0.2) } };
            var mix = Paints.Mix(product, 0.5, 0.3, 0.2);
            Assert.False(limits.IsConforming(mix, 1e-9));
            Assert.Equal(new[] { "Blue" }, limits.GetNonConformings(mix, 1e-9));
            var enforced = mix.GetEnforced(new List<Limits> { limits });
            Assert.True(limits.IsConforming(enforced, 1e-9));
            Assert.Equal(1, enforced.Sum(), 12);
        }

        /// <summary>
        /// Rules transform a recipe in order: a specific rule swaps its pattern for a replacement
        /// as often as the mix holds it, a factor rule scales a type, a normalization rule the sum.
        /// </summary>
        [Fact]
        public void RulesTransformARecipe()
        {
            var product = Paints.Product();
            var rules = new IRule[]
            {
                new SpecificRule(new Mixture(product, new[] { "Blue", "Yellow" }, new[] { 0.1, 0.1 }), new Mixture(product["Blue", 0.2])),
                new FactorRule(IngredientType.Solid, 2),
                new NormalizationRule(1),
            };
            var result = Paints.Mix(product, 0.6, 0.3, 0.1).Transform(rules);
            Assert.Equal(0.4, result["Blue"], 12);
            Assert.Equal(0.6, result["White"], 12);
            Assert.Equal(0, result["Yellow"], 12);
        }

        /// <summary>
        /// Limits that cannot reach the sum give no mixture; otherwise x picks, member by member,
        /// a fraction of what the sum and the later limits leave open.
        /// </summary>
        [Fact]
        public void InitializeWithinLimits()
        {
            var ingredients = Paints.Product().Create("White", "Blue", "Yellow");
            var tight = new Limits(new Limit(0, 0.3), Model.Units.Gravimetric);
            Assert.Null(Mixture.CreateFrom(ingredients, 1, tight, false));
            Assert.Null(Mixture.CreateFrom(ingredients, 1, tight, new[] { 0.5, 0.5 }));
            var half = new Limits(new Limit(0, 0.5), Model.Units.Gravimetric);
            Assert.Equal(new[] { 0.25, 0.375, 0.375 }, Mixture.CreateFrom(ingredients, 1, half, new[] { 0.5, 0.5 }).Values);
            var even = Mixture.CreateFrom(ingredients, 1, half, false);
            Assert.All(even.Values, v => Assert.Equal(1 / 3.0, v, 12));
        }

        [Fact]
        public void OptimisersStopOnIterationsAndTime()
        {
            Assert.Equal(MinimizationInfo.MaximumIterations, Brent.Minimize(3, null, x => Math.Cos(x), 1e-12, new Limit(0, 6)).Info);
            Function<double[], double> rosenbrock = x => 100 * Math.Pow(x[1] - x[0] * x[0], 2) + Math.Pow(1 - x[0], 2);
            var limits = new[] { new Limit(-2, 2), new Limit(-2, 2) };
            Assert.Equal(MinimizationInfo.MaximumIterations, LBFGSB.Minimize(2, null, rosenbrock, 1e-15, NumericalDerivatives.GradientPrecise(rosenbrock, 1e-6, limits), 1e-15, limits, new[] { -1.5, 1.5 }, 1e-15, 5).Info);
            Function<double[], double[]> residuals = x => new[] { 10 * (x[1] - x[0] * x[0]), 1 - x[0] };
            Assert.Equal(MinimizationInfo.MaximumIterations, Paglis.Minimize(2, null, residuals, 1e-15, 2, 1e-7, 1e-15, limits, new[] { -1.5, 1.5 }, 1e-15).Info);
            Assert.Equal(MinimizationInfo.MaximumTime, Paglis.Minimize(100, null, residuals, 1e-15, 2, 1e-7, 1e-15, limits, new[] { -1.5, 1.5 }, 1e-15, TimeSpan.Zero).Info);
        }

        /// <summary>A product stream of a version the decoder does not know is rejected as such.</summary>
        [Fact]
        public void UnknownStreamVersionIsRejected()
        {
            var path = Path.Combine(Path.GetTempPath(), "recipe-" + Guid.NewGuid().ToString("N") + ".product");
            try
            {
                Product.Store(Paints.Product(), path);
                var bytes = File.ReadAllBytes(path);
                // Stream header (2 bytes), type key (Int16), back-reference (Int32), then the version (Int32).
                Assert.Equal(3, BitConverter.ToInt32(bytes, 8));
                BitConverter.GetBytes(9).CopyTo(bytes, 8);
                File.WriteAllBytes(path, bytes);
                var x = Assert.Throws<StreamableException>(() => Product.Load(path));
                Assert.Contains("Version 9", x.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }

        static readonly Type Core = typeof(Paglis).Assembly.GetType("SELROTEC.GALMEREX.Fractal.Optimizers.PPOptimizer");

        /// <summary>Missing target values are reported as such, not as a null dereference.</summary>
        [Fact]
        public void OptimizerWithoutTargetValues()
        {
            var core = Activator.CreateInstance(Core, true);
            Core.GetField("Parameters").SetValue(core, new[] { 0.5 });
            Core.GetField("Limits").SetValue(core, new[] { Limit.RatioLimited });
            Core.GetField("EPS").SetValue(core, new[] { 1e-7 });
            var x = Assert.Throws<TargetInvocationException>(() => Core.GetMethod("ExecutePaglis").Invoke(core, null));
            Assert.Equal("YValues", Assert.IsType<ArgumentNullException>(x.InnerException).ParamName);
        }

        /// <summary>With logging on, the PAGLIS log lands in a file that can be written here.</summary>
        [Fact]
        public void PaglisLogsToAWritableFile()
        {
            var logging = Core.GetField("Logging");
            var file = (string)Core.GetField("LogFilename").GetValue(Activator.CreateInstance(Core, true));
            Assert.True(Path.IsPathRooted(file), file);
            var before = File.Exists(file) ? new FileInfo(file).Length : 0;
            logging.SetValue(null, true);
            try
            {
                Paglis.Minimize(20, null, x => new[] { x[0] - 0.4, x[1] - 0.6 }, 1e-12, 2, 1e-7, 1e-12, new[] { Limit.RatioLimited, Limit.RatioLimited }, new[] { 0.5, 0.5 }, 1e-12);
            }
            finally
            {
                logging.SetValue(null, false);
            }
            var text = File.ReadAllText(file);
            Assert.Contains("PAGLIS", text.Substring((int)Math.Min(before, text.Length)));
        }

        /// <summary>Shuffling a list of one item gives that item.</summary>
        [Fact]
        public void ShuffledSingleItem()
        {
            Assert.Equal(new[] { "White" }, new Randomizer(7u).Shuffled(new[] { "White" }));
        }

        static Spitfire<int>.Context Forbidding(params int[][] forbidden)
        {
            return new Spitfire<int>.Context(Enumerable.Repeat(Limit.RatioLimited, 4).ToArray(), new bool[4], new int[4], new[] { "all" }, forbidden);
        }

        static Spitfire<int>.State[] Including(params int[] members)
        {
            var states = new Spitfire<int>.State[4];
            foreach (var m in members)
                states[m] = Spitfire<int>.State.In;
            return states;
        }

        /// <summary>A forbidden set of two members is forbidden however many sets there are.</summary>
        [Fact]
        public void ForbiddenPairAmongFewerOrMoreSets()
        {
            Assert.True(Forbidding(new[] { 0, 1 }).IsForbidden(Including(1), 0));
            Assert.True(Forbidding(new[] { 0, 1 }, new[] { 2, 3 }, new[] { 1, 3 }).IsForbidden(Including(1), 0));
        }

        /// <summary>A forbidden set is found wherever its ordering sits in the sorted table.</summary>
        [Fact]
        public void ForbiddenSetPastTheFirstEntry()
        {
            Assert.True(Forbidding(new[] { 0, 1 }, new[] { 2, 3 }, new[] { 1, 3 }).IsForbidden(Including(3), 2));
            Assert.True(Forbidding(new[] { 0, 1 }).IsForbidden(Including(0), 1));
            Assert.False(Forbidding(new[] { 0, 1 }).IsForbidden(Including(0), 2));
        }
    }
}
