using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Optimizers;
using Xunit;
using Range = SELROTEC.GALMEREX.Fractal.Range;

namespace Fractal.Tests.Recipe
{
    [Collection("Recipe")]
    public class RecipeJobTests
    {
        static readonly Geometry Geo = DF100InFactory.Geo;

        static GeometriesBase<R> Plain(double r)
        {
            return DF100InFactory.Create(new R(0, Paints.Range, Enumerable.Repeat(r, Paints.Range.Count).ToArray()));
        }

        static double MaxDiff(GeometriesBase<R> a, GeometriesBase<R> b)
        {
            return a.Max(p => p.Value.Select((v, i) => Math.Abs(v - b[p.Key][i])).Max());
        }

        /// <summary>A mix the model cannot make (a toner it has no coefficients for) clears the caller's result and leaves the background alone.</summary>
        static void FailedMixClearsOnlyTheResult(Model model, Product product)
        {
            product.AddIngredient("Black", new IngredientInfo(IngredientType.Solid, 1.8, ColorGroup.Black, Availability.Alive, 4, false, 0));
            var background = Plain(0.5);
            var result = new Geometries<R> { { Geo, Plain(0.3)[Geo] } };
            Func<Geometries<Spectrum>> zero = () => new Geometries<Spectrum> { { Geo, new Spectrum(Paints.Range) } };
            model.Predict(result, zero(), zero(), new Mixture(product, new[] { "White", "Black" }, new[] { 0.5, 0.5 }), background);
            Assert.Equal(0.5, background[Geo][0]);
            Assert.Equal(0, result[Geo][0]);
        }

        /// <summary>
        /// KMA: a thin film shows its background (darker over black than over white) and turns
        /// into the KM prediction when thick; the hiding thickness found by Brent is where the
        /// black/white difference reaches the target.
        /// </summary>
        [Fact]
        public void KmaPredictsThinFilmsAndHidingThickness()
        {
            var product = Paints.Product();
            var kma = Paints.Fill(new KMA(new DF100InFactory(), Paints.Saunderson(), product));
            var km = Paints.Km(product);
            var mix = Paints.Mix(product, 0.5, 0.3, 0.2);
            var overBlack = kma.Predict(mix, Plain(0), 2f)[Geo];
            var overWhite = kma.Predict(mix, Plain(1), 2f)[Geo];
            for (int i = 0; i < Paints.Range.Count; i++)
                Assert.True(overBlack[i] < overWhite[i] - 1e-3);
            Assert.True(MaxDiff(kma.Predict(mix, Plain(0), 1e4f), km.Predict(mix)) < 1e-9);

            Func<GeometriesBase<R>, GeometriesBase<R>, double> error = (a, b) => 100 * MaxDiff(a, b);
            var h = kma.PredictHidingThickness(mix, error, Limit.Positive, Model.HidingCriterion.BlackAndWhite, 1);
            Assert.Equal(1, error(kma.Predict(mix, Plain(0), (float)h), kma.Predict(mix, Plain(1), (float)h)), 3);
            FailedMixClearsOnlyTheResult(kma, product);
        }

        /// <summary>SSM turns Duncan's mixed S/K straight into paint-side reflectance.</summary>
        [Fact]
        public void SsmPredictsScatterOverAbsorption()
        {
            var product = Paints.Product();
            var ssm = Paints.Fill(new SSM(new DF100InFactory(), Paints.Saunderson(), product));
            var r = ssm.Predict(Paints.Mix(product, 0.9, 0.1, 0))[Geo];
            for (int i = 0; i < Paints.Range.Count; i++)
            {
                var k = 0.9 * 0.01 + 0.1 * (0.05 + 2.0 * Paints.T(i) * Paints.T(i));
                Assert.Equal(ssm.Saunderson[Geo].ApplyToAir((0.9 * 1.0 + 0.1 * 0.1) / k, i), r[i], 12);
            }
            FailedMixClearsOnlyTheResult(ssm, product);
        }

        /// <summary>
        /// A model without the yellow toner builds a pseudo ingredient from white/yellow samples:
        /// it gets yellow's K and S back and predicts the samples.
        /// </summary>
        [Fact]
        public void PseudoSubsetStandsInForAnUnmodelledToner()
        {
            var product = Paints.Product();
            var full = Paints.Km(product);
            var partial = new KM(new DF100InFactory(), Paints.Saunderson(), product);
            partial.Add("White", full["White"]);
            partial.Add("Blue", full["Blue"]);
            var samples = new[] { 0.9, 0.7, 0.4 }.Select(w => Paints.Mix(product, w, 0, 1 - w))
                .Select(m => new KeyValuePair<Mixture, GeometriesBase<R>>(m, full.Predict(m))).ToList();

            var pseudo = partial.CreatePseudoSubset("Formula", samples);
            Assert.Equal(3, pseudo.Count);
            for (int i = 0; i < Paints.Range.Count; i++)
            {
                Assert.Equal(full["Yellow"].K[Geo][i], pseudo["Formula"].K[Geo][i], 6);
                Assert.Equal(full["Yellow"].S[Geo][i], pseudo["Formula"].S[Geo][i], 6);
            }
            var again = new Mixture(product, new[] { "White", "Formula", "Blue" }, new[] { 0.5, 0.3, 0.2 });
            Assert.True(MaxDiff(pseudo.Predict(again), full.Predict(Paints.Mix(product, 0.5, 0.2, 0.3))) < 1e-6);
        }

        static Mixture Start(Product product)
        {
            return new Mixture(product.Create("White", "Blue", "Yellow"), new double[3]);
        }

        /// <summary>Paglis with the MatchPaglis adapter and its gradient, each amount between 0 and 1.</summary>
        static Minimum<double[], double[]> MatchByPaglis(Model model, Mixture start, GeometriesBase<R> target, params double[] from)
        {
            var limits = Enumerable.Repeat(Limit.RatioLimited, from.Length).ToArray();
            return Paglis.Minimize(100, null, Adapters.MatchPaglis(start, 1, model, target), 1e-14, Paints.Range.Count,
                Adapters.MatchPaglisGradient(start, 1, model), 1e-14, limits, from, 1e-12);
        }

        /// <summary>Paglis with the MatchPaglis adapter and its gradient recovers a recipe from its predicted reflectance.</summary>
        [Fact]
        public void PaglisMatchRecoversTheRecipe()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var target = km.Predict(Paints.Mix(product, 0.6, 0.3, 0.1));
            var start = Start(product);
            var min = MatchByPaglis(km, start, target, 0.2, 0.4, 0.4);
            Assert.True(min.Info.Okay(), min.Info.ToString());
            // Order of start.Ingredients: Blue, White, Yellow.
            Assert.Equal(0.3, min.X[0], 4);
            Assert.Equal(0.6, min.X[1], 4);
            Assert.Equal(0.1, min.X[2], 4);
        }

        /// <summary>Toner names differing in case: Paglis still pairs each gradient row with its own toner.</summary>
        [Fact]
        public void PaglisMatchWithMixedCaseTonerNames()
        {
            var product = Paints.Product();
            product.AddIngredient("black", new IngredientInfo(IngredientType.Solid, 1.8, ColorGroup.Black, Availability.Alive, 4, false, 0));
            var km = Paints.Km(product);
            km.Add("black", Paints.Coefficients(i => 2.0, i => 0.05));
            var target = km.Predict(new Mixture(product, new[] { "White", "Yellow", "black" }, new[] { 0.8, 0.17, 0.03 }));
            var start = new Mixture(product.Create("White", "Yellow", "black"), new double[3]);
            var min = MatchByPaglis(km, start, target, 0.3, 0.3, 0.4);
            // Ordinal order of start.Ingredients: White, Yellow, black.
            Assert.Equal(0.8, min.X[0], 4);
            Assert.Equal(0.17, min.X[1], 4);
            Assert.Equal(0.03, min.X[2], 4);
        }

        /// <summary>Paglis with the gradient adapter matches on a KMA model of opaque paint (no thickness given).</summary>
        [Fact]
        public void PaglisMatchOnOpaqueKma()
        {
            var product = Paints.Product();
            var kma = Paints.Fill(new KMA(new DF100InFactory(), Paints.Saunderson(), product));
            var target = kma.Predict(Paints.Mix(product, 0.6, 0.3, 0.1));
            var start = Start(product);
            var min = MatchByPaglis(kma, start, target, 0.2, 0.4, 0.4);
            Assert.Equal(0.3, min.X[0], 4);
            Assert.Equal(0.6, min.X[1], 4);
            Assert.Equal(0.1, min.X[2], 4);
            Assert.False(double.IsNaN(kma.PredictGradient(Paints.Mix(product, 0.6, 0.3, 0.1), Geo, 0)["Blue"]));
        }

        /// <summary>With start + 0.5·x the gradient adapters give the derivatives in x of their value adapters (central differences).</summary>
        [Fact]
        public void GradientAdaptersCarryTheFraction()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var target = km.Predict(Paints.Mix(product, 0.6, 0.3, 0.1));
            var start = Start(product);
            double[] x = { 0.2, 0.5, 0.3 };
            var f = Adapters.Match(start, 0.5, km, target);
            var residual = Adapters.MatchPaglis(start, 0.5, km, target);
            var g = Adapters.MatchGradient(start, 0.5, km, target)(x, f(x), 0);
            var jacobian = Adapters.MatchPaglisGradient(start, 0.5, km)(x, residual(x), 0);
            for (int i = 0; i < x.Length; i++)
            {
                double[] up = (double[])x.Clone(), down = (double[])x.Clone();
                up[i] += 1e-6;
                down[i] -= 1e-6;
                Assert.Equal((f(up) - f(down)) / 2e-6, g[i], 6);
                Assert.Equal((residual(up)[5] - residual(down)[5]) / 2e-6, jacobian[i][5], 6);
            }
        }

        /// <summary>
        /// The CMC residuals for Paglis take the hue step the short way round: a target 190° of
        /// hue ahead of the prediction lies 170° behind it, so the hue residual is positive.
        /// </summary>
        [Fact]
        public void WadeResidualTakesTheShortHueStep()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var lch = km.Predict(Paints.Mix(product, 0.6, 0.2, 0.2))[Geo].XYZ(Geo, CMF.D65_10).Lab.LCh;
            var target = DF100InFactory.Create(new LCh(lch.L, lch.C, (lch.h + 190) % 360, lch.CMF).Lab);
            var r = Adapters.MatchPaglis(Start(product), 1, km, new[] { target }, DF100InFactory.WadeDF100In, false)(new[] { 0.2, 0.6, 0.2 });
            Assert.True(r[2] > 0, r[2].ToString());
        }

        /// <summary>NelderMead under a sum bound (starting simplex from Mixture.Initialize) recovers the recipe.</summary>
        [Fact]
        public void NelderMeadMatchRecoversTheRecipe()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var target = km.Predict(Paints.Mix(product, 0.6, 0.3, 0.1));
            var limits = Enumerable.Repeat(Limit.RatioLimited, 3).ToArray();
            var min = NelderMead.Minimize(new Randomizer(7u), 4, 3000, null, Adapters.Match(Start(product), 1, km, target),
                1e-16, 1e-20, 1e-12, limits, 1.0);
            Assert.Equal(1, min.X.Sum(), 9);
            Assert.Equal(0.3, min.X[0], 3);
            Assert.Equal(0.6, min.X[1], 3);
            Assert.Equal(0.1, min.X[2], 3);
        }

        /// <summary>
        /// Spitfire searches which toners to include; the members are sum bounded, so the amounts
        /// it reports add up to SumBound (KM only sees ratios, so without the bound any multiple
        /// of the recipe fits as well).
        /// </summary>
        [Fact]
        public void SpitfireFindsTheTonersAndKeepsTheSumBound()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var search = new Search(km, km.Predict(Paints.Mix(product, 0.7, 0.3, 0)));
            search.Start();
            Assert.NotNull(search.Best);
            Assert.Equal(1, search.Best.Sum(), 6);
            Assert.Equal(0.3, search.Best[0], 3);
            Assert.Equal(0.7, search.Best[1], 3);
            Assert.Equal(0, search.Best[2], 3);
        }

        /// <summary>A member included before the search counts towards its group's MaxGroup.</summary>
        [Fact]
        public void SpitfireCountsPreselectedMembersInTheirGroup()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var states = new Search.State[3];
            states[1] = Search.State.In;
            // Blue and White share a group; White is In, so Blue stays out, however well it fits.
            var search = new Search(km, km.Predict(Paints.Mix(product, 0.7, 0.3, 0)), states, new[] { 0, 0, 1 }) { MaxGroup = 1, AllowSkips = new bool[3] };
            search.Start();
            Assert.Equal(0, search.Best[0]);
            Assert.True(search.Best[1] > 0);
        }

        sealed class Search : Spitfire<GeometriesBase<R>>
        {
            static readonly string[] Names = { "Blue", "White", "Yellow" };
            readonly Model model;
            public double[] Best;
            double bestError = double.PositiveInfinity;

            public Search(Model model, GeometriesBase<R> target, State[] states = null, int[] groups = null)
                : base(1, new Context(Enumerable.Repeat(Limit.RatioLimited, 3).ToArray(), new[] { true, true, true }, groups ?? new int[3], new[] { "all", "other" }, null),
                       target, new Recipe(states ?? new State[3], new[] { 0.2, 0.5, 0.3 }))
            {
                this.model = model;
            }

            protected override GeometriesBase<R> GetPrediction(Recipe recipe)
            {
                var values = recipe.Values.Select((v, i) => recipe.States[i] == State.Ex ? 0 : Math.Max(0, v)).ToArray();
                return model.Predict(new Mixture(model.Product, Names, values));
            }

            protected override double Error(GeometriesBase<R> candidate)
            {
                return candidate == null ? double.PositiveInfinity : 1e4 * candidate[Geo].Select((v, i) => (v - target[Geo][i]) * (v - target[Geo][i])).Sum();
            }

            public override bool FilterRecipe(Recipe recipe, GeometriesBase<R> candidate) { return true; }

            protected override void SolutionFound(int Class, Recipe recipe, GeometriesBase<R> candidate, bool filtersOK, bool bestOverall)
            {
                var e = Error(candidate);
                if (e < bestError)
                {
                    bestError = e;
                    Best = recipe.Values.Select((v, i) => recipe.States[i] == State.Ex ? 0 : v).ToArray();
                }
            }
        }

        /// <summary>
        /// Sensitivity: more white lightens, more blue darkens, and the overall sensitivity (the
        /// largest singular value) bounds the Lab slope of every single toner.
        /// </summary>
        [Fact]
        public void SensitivityOfARecipe()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var mix = Paints.Mix(product, 0.6, 0.3, 0.1);
            var ex = km.SensitivityEx(mix, CMF.D65_10);
            Assert.True(ex.PartialSensitivity[Geo]["White"].Value.d0 > 0);
            Assert.True(ex.PartialSensitivity[Geo]["Blue"].Value.d0 < 0);
            var s = km.Sensitivity(mix, CMF.D65_10);
            Assert.Equal(3, s.PartialSensitivity[Geo].Count);
            foreach (var p in ex.PartialSensitivity[Geo])
            {
                var lab = p.Value.Value;
                Assert.True(s.PartialSensitivity[Geo][p.Key] > 0);
                Assert.True(Math.Sqrt(lab.d0 * lab.d0 + lab.d1 * lab.d1 + lab.d2 * lab.d2) <= s.OverallSensitivity[Geo] * 1.01, p.Key);
            }
        }

        static KM Ma60Model(Product product)
        {
            var r = MA60Factory.Range;
            var sa = MA60Factory.Create(new Saunderson(MA60Factory.Geo15, r, 1.5, 0.04), new Saunderson(MA60Factory.Geo25, r, 1.5, 0.04),
                new Saunderson(MA60Factory.Geo45, r, 1.5, 0.04), new Saunderson(MA60Factory.Geo75, r, 1.5, 0.04));
            var km = new KM(new MA60Factory(), sa, product);
            Func<Func<int, double>, GeometriesBase<Spectrum>> spectra = f =>
            {
                var s = new Spectrum(r, Enumerable.Range(0, r.Count).Select(f).ToArray());
                return MA60Factory.Create(s, s, s, s);
            };
            km.Add("White", new Coefficients(spectra(i => 0.01), spectra(i => 1.0)));
            km.Add("Blue", new Coefficients(spectra(i => 0.05 + 2.0 * i * i / 34.0 / 34.0), spectra(i => 0.1)));
            km.Add("Yellow", new Coefficients(spectra(i => 0.02 + 2.0 * Math.Pow(1 - i / 34.0, 3)), spectra(i => 0.15)));
            return km;
        }

        /// <summary>
        /// The robustness of geometry g depends on g's own CMC weights: computing with one set of
        /// weights per geometry gives for g what uniform weights equal to g's give.
        /// </summary>
        [Fact]
        public void RobustnessUsesEachGeometrysWeights()
        {
            var product = Paints.Product();
            var km = Ma60Model(product);
            var toners = product.Create("White", "Blue", "Yellow");
            var concs = new[] { 0.3, 0.6, 0.1 };
            LCHweights w(double l) { return new LCHweights(1, l, 1, 1); }
            var mixed = new RobustnessCalculator(km, CMF.D65_10, toners, MA60Factory.Create(w(1), w(2), w(0.5), w(1.5))).Calculate(concs);
            var uniform = new RobustnessCalculator(km, CMF.D65_10, toners, MA60Factory.Create(w(2), w(2), w(2), w(2))).Calculate(concs);
            Assert.True(mixed[MA60Factory.Geo25] > 0);
            Assert.Equal(uniform[MA60Factory.Geo25], mixed[MA60Factory.Geo25], 12);
            Assert.NotEqual(uniform[MA60Factory.Geo15], mixed[MA60Factory.Geo15], 6);
            var byDosing = new RobustnessCalculator(km, CMF.D65_10, toners, MA60Factory.Wade2008).Calculate(concs, RobustnessMethod.dEab);
            Assert.True(byDosing > 0);
        }

        /// <summary>The strongest toner comes first, the rest by sequence number.</summary>
        [Fact]
        public void TonerSortingOfARecipe()
        {
            var product = new Product(8, "Sorted", "S");
            product.AddIngredient("A", new IngredientInfo(IngredientType.Solid, 1, ColorGroup.White, Availability.Alive, 1, false, 0, 3));
            product.AddIngredient("B", new IngredientInfo(IngredientType.Solid, 1, ColorGroup.Blue, Availability.Alive, 2, false, 0, 2));
            product.AddIngredient("C", new IngredientInfo(IngredientType.Solid, 1, ColorGroup.Yellow, Availability.Alive, 3, false, 0, 1));
            var sorted = new Mixture(product, new[] { "A", "B", "C" }, new[] { 0.2, 0.5, 0.3 }).SortToners().Select(t => t.Name);
            Assert.Equal(new[] { "B", "C", "A" }, sorted);
            Assert.Equal(new[] { 0.5 }, new Mixture(product, new[] { "A", null, "A" }, new[] { 0.2, 0.1, 0.3 }).Values);
        }

        /// <summary>A batch whose K/S is the standard's divided by 0.8 has colour strength 0.8 and no colour difference left.</summary>
        [Fact]
        public void ColourStrengthOfABatch()
        {
            var range = Paints.Range;
            var standardKs = new Spectrum(range, Enumerable.Range(0, range.Count).Select(i => 0.1 + 2 * Paints.T(i) * Paints.T(i)).ToArray());
            var template = new R(0.04, range, new double[range.Count]);
            var saunderson = ColorstrengthExtensions.DefaultDiffuseSaunderson(template);
            Func<Spectrum, R> toAir = ks => saunderson.Apply(new Spectrum(range, ks.Select(q => KM.PredictReflectance(0, q, 1)).ToArray()));
            var standard = toAir(standardKs);
            var batch = toAir(standardKs / 0.8);
            var strength = batch.ColorStrengthdECielab(standard, saunderson, CMF.D65_10);
            Assert.Equal(0.8, strength.Item1, 6);
            Assert.Equal(0, strength.Item2, 4);
        }

        /// <summary>Maximum absorption takes the standard's strongest wavelength: a yellow at 1.3 times its K/S is 130 % at 410 nm.</summary>
        [Fact]
        public void MaximumAbsorptionStrengthOfAYellow()
        {
            var range = Paints.Range;
            var standardKs = new Spectrum(range, Enumerable.Range(0, range.Count).Select(i => 0.1 + 2 * Math.Pow(1 - Paints.T(i), 3)).ToArray());
            var saunderson = ColorstrengthExtensions.DefaultDiffuseSaunderson(new R(0.04, range, new double[range.Count]));
            Func<Spectrum, R> toAir = ks => saunderson.Apply(new Spectrum(range, ks.Select(q => KM.PredictReflectance(0, q, 1)).ToArray()));
            var strength = toAir(standardKs * 1.3).ColorstrengthMaximumAbsorption(toAir(standardKs), saunderson, out int wavelength);
            Assert.Equal(410, wavelength);
            Assert.Equal(130, strength, 6);
        }

        /// <summary>A stored product loads back with its ingredients and models, which predict as before.</summary>
        [Fact]
        public void StoredProductLoadsBack()
        {
            var product = Paints.Product();
            var km = Paints.Km(product);
            var kma = Paints.Fill(new KMA(new DF100InFactory(), Paints.Saunderson(), product));
            var mix = Paints.Mix(product, 0.5, 0.3, 0.2);
            var path = Path.Combine(Path.GetTempPath(), "recipe-" + Guid.NewGuid().ToString("N") + ".product");
            try
            {
                Product.Store(product, path);
                var loaded = Product.Load(path);
                Assert.Equal(product.Name, loaded.Name);
                Assert.Equal(product.GetIngredients(), loaded.GetIngredients());
                Assert.Equal(2, loaded.Count());
                var lkm = loaded.GetCurrentModel<KM>();
                var lkma = loaded.GetCurrentModel<KMA>();
                Assert.Equal(km.Version, lkm.Version);
                var lmix = new Mixture(loaded, new[] { "White", "Blue", "Yellow" }, new[] { 0.5, 0.3, 0.2 });
                Assert.Equal(0, MaxDiff(km.Predict(mix), lkm.Predict(lmix)), 12);
                Assert.Equal(0, MaxDiff(kma.Predict(mix, Plain(0), 3f), lkma.Predict(lmix, Plain(0), 3f)), 12);

                // Version 1 of the format lacks name, number and forbidden combinations (a string
                // is a flag byte, an Int32 length and UTF-16); such a file stores again.
                var bytes = File.ReadAllBytes(path);
                var v1 = bytes.Take(12).Concat(bytes.Skip(12 + 1 + 4 + 2 * product.Name.Length + 4 + 4)).ToArray();
                BitConverter.GetBytes(1).CopyTo(v1, 8);
                File.WriteAllBytes(path, v1);
                Product.Store(Product.Load(path), path);
                Assert.Equal(2, Product.Load(path).Count());
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>A product stored next to the library is found by Load&lt;T&gt; and by DiscoverStored.</summary>
        [Fact]
        public void ProductNextToTheLibraryIsFound()
        {
            var product = Paints.Product();
            Paints.Km(product);
            var modification = Guid.NewGuid().ToString("N");
            var path = Path.Combine(Path.GetDirectoryName(typeof(Product).Assembly.Location), "Fractal." + modification + ".product");
            try
            {
                Product.Store(product, path);
                Assert.Equal(product.Name, Product.Load<Product>(modification).Name);
                Assert.Contains(Product.DiscoverStored(), p => p.Name == product.Name && p.GetCurrentModel<KM>() != null);
            }
            finally
            {
                File.Delete(path);
            }
        }

        static AM6i<T> Am6i<T>(Func<Geometry, T> f)
        {
            var g = AM6iFactory.Geometries;
            return AM6iFactory.Create(f(g[0]), f(g[1]), f(g[2]), f(g[3]), f(g[4]), f(g[5]));
        }

        /// <summary>
        /// SST (effect paints): glint and diffuse coarseness are the texture weights times the
        /// mixture's factors (metal and solid amounts here), and the coarseness combines them;
        /// a stored SST predicts the same after loading.
        /// </summary>
        [Fact]
        public void SstPredictsTextureOfEffectPaints()
        {
            var product = new Product(9, "Effects", "E");
            product.AddIngredient("Silver", new IngredientInfo(IngredientType.Metallic, 2.5, ColorGroup.Grey, Availability.Alive, 1, false, 0));
            product.AddIngredient("White", new IngredientInfo(IngredientType.Solid, 4.0, ColorGroup.White, Availability.Alive, 2, false, 0));
            var r = AM6iFactory.Range;
            Func<Func<Geometry, double>, AM6i<Spectrum>> spectra = f => Am6i(g => new Spectrum(r, Enumerable.Repeat(f(g), r.Count).ToArray()));
            var saunderson = Am6i(g => new Saunderson(g, r, 1.5, 0.04));
            var texture = new Geometries<SST.Parameters>
            {
                { SST.AM6iGeoCamera25, new SST.WritableParameters("25") { Offset = 0.5, SumMetals = 2 } },
                { SST.AM6iGeoCamera45, new SST.WritableParameters("45") { Offset = 0.1 } },
                { SST.AM6iGeoCamera75, new SST.WritableParameters("75") { Offset = 0.2 } },
                { SST.AM6iGeoCameraDiffuse, new SST.WritableParameters("diffuse") { SumNonEffects = 3 } },
            };
            var coarseness = new SST.WritableCoarsenessParameters { Offset = 1, FactorDiffuse = 1, FactorGeo25 = 1, FactorGeo45 = 1, FactorGeo75 = 1 };
            var sst = new SST(new AM6iFactory(), saunderson, product, texture, coarseness);
            sst.Add("Silver", new Coefficients(spectra(g => 0.2 + g.AngleOut / 100), spectra(g => 0.5)));
            sst.Add("White", new Coefficients(spectra(g => 0.01), spectra(g => 1.0)));
            var mix = new Mixture(product, new[] { "Silver", "White" }, new[] { 0.4, 0.6 });

            Assert.Equal(1.3, sst.PredictGlintImpressions(mix)[SST.AM6iGeoCamera25], 12);
            Assert.Equal(1.8, sst.PredictDiffuseCoarseness(mix)[SST.AM6iGeoCameraDiffuse], 12);
            Assert.Equal(4.4, sst.PredictCoarseness(mix), 12);

            var path = Path.Combine(Path.GetTempPath(), "recipe-" + Guid.NewGuid().ToString("N") + ".product");
            try
            {
                Product.Store(product, path);
                var loaded = Product.Load(path).GetCurrentModel<SST>();
                Assert.Equal(4.4, loaded.PredictCoarseness(new Mixture(loaded.Product, new[] { "Silver", "White" }, new[] { 0.4, 0.6 })), 12);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
