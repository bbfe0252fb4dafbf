using System;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Range = SELROTEC.GALMEREX.Fractal.Range;

namespace Fractal.Tests.Recipe
{
    /// <summary>
    /// Test inputs: a product of three toners with chosen K and S curves on a DF100 In (d/8,
    /// 400-700 nm in 10 nm steps): a white scatterer, a blue that absorbs the long and a yellow
    /// that absorbs the short wavelengths.
    /// </summary>
    static class Paints
    {
        public static readonly Range Range = DF100InFactory.Range;

        public static Product Product()
        {
            var product = new Product(7, "Test paints", "TP");
            product.AddIngredient("White", new IngredientInfo(IngredientType.Solid, 4.0, ColorGroup.White, Availability.Alive, 1, false, 0));
            product.AddIngredient("Blue", new IngredientInfo(IngredientType.Solid, 1.5, ColorGroup.Blue, Availability.Alive, 2, false, 0));
            product.AddIngredient("Yellow", new IngredientInfo(IngredientType.Solid, 2.0, ColorGroup.Yellow, Availability.Alive, 3, false, 0));
            return product;
        }

        public static double T(int i) { return i / 30.0; }

        public static Coefficients Coefficients(Func<int, double> k, Func<int, double> s)
        {
            var K = new double[Range.Count];
            var S = new double[Range.Count];
            for (int i = 0; i < K.Length; i++) { K[i] = k(i); S[i] = s(i); }
            return new Coefficients(DF100InFactory.Create(new Spectrum(Range, K)), DF100InFactory.Create(new Spectrum(Range, S)));
        }

        public static GeometriesBase<Saunderson> Saunderson()
        {
            return DF100InFactory.Create(new Saunderson(DF100InFactory.Geo, Range, 1.5, R.DefaultGlossCorrection));
        }

        /// <summary>Fills a model with the three toners.</summary>
        public static TModel Fill<TModel>(TModel model) where TModel : Model
        {
            model.Add("White", Coefficients(i => 0.01, i => 1.0));
            model.Add("Blue", Coefficients(i => 0.05 + 2.0 * T(i) * T(i), i => 0.1));
            model.Add("Yellow", Coefficients(i => 0.02 + 2.0 * (1 - T(i)) * (1 - T(i)) * (1 - T(i)), i => 0.15));
            return model;
        }

        public static KM Km(Product product)
        {
            return Fill(new KM(new DF100InFactory(), Saunderson(), product));
        }

        public static Mixture Mix(Product product, double white, double blue, double yellow)
        {
            return new Mixture(product, new[] { "White", "Blue", "Yellow" }, new[] { white, blue, yellow });
        }
    }
}
