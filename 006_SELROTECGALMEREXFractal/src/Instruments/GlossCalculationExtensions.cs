using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Optimizers;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Calculation of gloss and gloss correction factors.
    /// </summary>
    public static class GlossCalculationExtensions
    {
        /// <summary>
        /// Correction factor per half JaltaVan gloss unit: entry i belongs to gloss i * 0.5, so 201
        /// entries cover 0.0 to 100.0. Both lookups below rely on this spacing and on the values
        /// never decreasing.
        /// </summary>
        private static readonly double[] JaltaVanGlossCorrectionTable = new double[] {0.000000, 0.004700, 0.008626, 0.011905, 0.014644, 0.016932, 0.018843, 0.020439, 0.021772, 0.022886, 0.023816, 0.024593,
                                                                                                                   0.025242, 0.025784, 0.026236, 0.026614, 0.026930, 0.027194, 0.027415, 0.027599, 0.027752, 0.027881, 0.027988, 0.028078,
                                                                                                                   0.028153, 0.028215, 0.028267, 0.028542, 0.028551, 0.028561, 0.028570, 0.028580, 0.028589, 0.028599, 0.028608, 0.028618,
                                                                                                                   0.028627, 0.028637, 0.028646, 0.028656, 0.028665, 0.028675, 0.028684, 0.028694, 0.028703, 0.028713, 0.028722, 0.028732,
                                                                                                                   0.028741, 0.028751, 0.028760, 0.028770, 0.028779, 0.028789, 0.028798, 0.028808, 0.028817, 0.028827, 0.028836, 0.028846,
                                                                                                                   0.028855, 0.028865, 0.028874, 0.028884, 0.028893, 0.028903, 0.028912, 0.028922, 0.028931, 0.028941, 0.028950, 0.028960,
                                                                                                                   0.028969, 0.028979, 0.028988, 0.028998, 0.029007, 0.029017, 0.029026, 0.029036, 0.029045, 0.029055, 0.029064, 0.029074,
                                                                                                                   0.029083, 0.029093, 0.029102, 0.029112, 0.029121, 0.029131, 0.029140, 0.029150, 0.029159, 0.029169, 0.029178, 0.029188,
                                                                                                                   0.029197, 0.029207, 0.029216, 0.029226, 0.029235, 0.029245, 0.029254, 0.029264, 0.029273, 0.029283, 0.029292, 0.029302,
                                                                                                                   0.029311, 0.029321, 0.029330, 0.029340, 0.029349, 0.029359, 0.029368, 0.029378, 0.029387, 0.029397, 0.029406, 0.029416,
                                                                                                                   0.029425, 0.029435, 0.029444, 0.029454, 0.029463, 0.029473, 0.029482, 0.029492, 0.029501, 0.029511, 0.029520, 0.029530,
                                                                                                                   0.029539, 0.029549, 0.029558, 0.029568, 0.029577, 0.029587, 0.029596, 0.029606, 0.029615, 0.029625, 0.029634, 0.029644,
                                                                                                                   0.029653, 0.029663, 0.029672, 0.029682, 0.029691, 0.029701, 0.029710, 0.029720, 0.029729, 0.029739, 0.029748, 0.029758,
                                                                                                                   0.029767, 0.029777, 0.029786, 0.029796, 0.029805, 0.029815, 0.029824, 0.029834, 0.029843, 0.029853, 0.029862, 0.029872,
                                                                                                                   0.029881, 0.029891, 0.029900, 0.029910, 0.029919, 0.029929, 0.029938, 0.029948, 0.029955, 0.030125, 0.030296, 0.030466,
                                                                                                                   0.030636, 0.030806, 0.030976, 0.031147, 0.031317, 0.031487, 0.031657, 0.031827, 0.031998, 0.032168, 0.032338, 0.032508,
                                                                                                                   0.032678, 0.032849, 0.033019, 0.033189, 0.033359, 0.033529, 0.033700, 0.033870, 0.034040 };

        /// <summary>
        /// Maximum gloss in the JaltaVan gloss units.
        /// </summary>
        public const double MaxJaltaVanGlossUnits = 100.0;
        /// <summary>
        /// Multiply a sphere gloss measurement with this factor to correct for a difference in the slope of the linear gloss relation.
        /// </summary>
        public const double SelveRaGlossUnits2JaltaVanGlossUnitsFactor = 1.33;
        /// <summary>
        /// Maximum gloss in the SelveRa gloss units.
        /// </summary>
        public const double MaxSelveRaGlossUnits = 75.0;
        // GLOSS2014_0000_1065
        private const double GLOSS2014_0000_1065_alpha = 0.12195121951219513;
        /// <summary>
        /// Linear inverse of the first Gloss2014 segment. alpha is 1 / 8.2, so dY = (gloss - 2.45)
        /// / 8.2; beta is -2.45 / 8.2.
        /// </summary>
        private const double GLOSS2014_0000_1065_beta = -0.29878048780487804;
        // GLOSS2014_1065_5970
        private const double GLOSS2014_1065_5970_alpha = 0.095602294455066920;
        /// <summary>
        /// The constants of this segment and the next feed a closed-form cube-root solution that
        /// inverts the cubic fitted in Gloss2014 over that gloss range.
        /// </summary>
        private const double GLOSS2014_1065_5970_beta = -1.7147572815533980;
        private const double GLOSS2014_1065_5970_gamma = 1.5844486934353093;
        private const double GLOSS2014_1065_5970_eta = 0.3154155495978552;
        private const double GLOSS2014_1065_5970_alphaalpha = 0.009139798705073318;
        private const double GLOSS2014_1065_5970_alphabeta2 = -0.3278694611000761;
        private const double GLOSS2014_1065_5970_betabeta = 2.9403925346403996;

        // GLOSS_5970_10000
        private const double GLOSS2014_5970_10000_alpha = 0.0072285672979615434;
        private const double GLOSS2014_5970_10000_beta = -0.6569669837716844;
        private const double GLOSS2014_5970_10000_gamma = 3.9704110645270108;
        private const double GLOSS2014_5970_10000_eta = 3.6572230154555246E-05;
        private const double GLOSS2014_5970_10000_alphaalpha = 0.00005225218518115905;
        private const double GLOSS2014_5970_10000_alphabeta2 = -0.0094978601094648600;
        private const double GLOSS2014_5970_10000_betabeta = 0.4316056177660646;

        /// <summary>
        /// Gloss2014 gives 0 at or below this dY, and GetdYFromGloss2014 returns it for zero or
        /// negative gloss.
        /// </summary>
        private const double GLOSS2014_0_dY = -0.30;
        /// <summary>
        /// dY returned above 100 gloss units. It sits just past the last cubic boundary (4.414),
        /// where Gloss2014 switches to its maximum.
        /// </summary>
        private const double GLOSS2014_100_dY = 4.415;

        /// <summary>
        /// Exponent for the real cube roots in CalculatedYtoGloss2014.
        /// </summary>
        private const double ONETHIRD = 1.0 / 3.0;

        /// <summary>
        /// Lookup the gloss correction factor from a gloss value.
        /// In the lookup table, the gloss unit is scaled to 0-100.
        /// The gloss correction factor is scaled to 0.0 - 1.0
        /// </summary>
        /// <param name="anGlossUnits">JaltaVan gloss unit (scaled from 0.0 until 100.0).</param>
        /// <returns>Lookup value for JaltaVan gloss correction factor.</returns>
        public static double GetAnGlossCorrection(double anGlossUnits)
        {
            // Out-of-range input is clamped, not rejected, so the table index always stays within
            // 0 to 200.
            if (anGlossUnits < 0.0)
            {
                anGlossUnits = 0.0;
            }

            if (anGlossUnits > MaxJaltaVanGlossUnits)
            {
                anGlossUnits = MaxJaltaVanGlossUnits;
            }

            // The value is rounded to one decimal, then rounded up to the next half unit. For
            // example, 12.3 becomes 12.5 and index 25, while 12.0 stays index 24. The small
            // tolerance stops an exact half step from being pushed up one slot by floating point
            // error.
            var gloss = Math.Round(anGlossUnits, 1);

            var modulo = gloss % 0.5;
            var t = gloss;
            if (modulo > 0.0000000001)
            {
                t = gloss - modulo + 0.5;
            }

            return JaltaVanGlossCorrectionTable[(int)(t * 2)];
        }

        /// <summary>
        /// Lookup the gloss value for an JaltaVan gloss correction factor. In the lookup table, the correction factor is given in percentages.
        /// </summary>
        /// <param name="anGlossCorrection">JaltaVan gloss correction factor (see GetAnGlossCorrectionFactor).</param>
        /// <returns>JaltaVan gloss unit (from 0.0 until 100.0).</returns>
        public static double GetAnGlossFromAnGlossCorrection(double anGlossCorrection)
        {
            // Zero or below maps to no gloss, and the last table entry or above maps to maximum
            // gloss. This means the loop only runs for values strictly inside the table.
            if (anGlossCorrection <= 0.0)
            {
                return 0.0;
            }

            if (anGlossCorrection >= JaltaVanGlossCorrectionTable[200])
            {
                return MaxJaltaVanGlossUnits;
            }

            // Linear interpolation between the two half-unit entries that bracket the factor. The
            // result is (index - 1) * 0.5 plus the fraction of the 0.5 step. Where neighbouring
            // entries are equal, difference is zero.
            for (var index = 1; index < JaltaVanGlossCorrectionTable.Length; ++index)
            {
                if (anGlossCorrection <= JaltaVanGlossCorrectionTable[index])
                {
                    var difference = JaltaVanGlossCorrectionTable[index] - JaltaVanGlossCorrectionTable[index - 1];
                    var relativeCorrection = anGlossCorrection - JaltaVanGlossCorrectionTable[index - 1];
                    return (index - 1) * 0.5 + relativeCorrection * (0.5 / difference);
                }
            }

            throw new ArgumentException(string.Format("GetAnGlossFromAnGlossCorrection could not process value {0}", anGlossCorrection), "anGlossCorrection");
        }

        /// <summary>
        /// Gloss by this given gloss calculation method.
        /// </summary>
        /// <param name="includedXYZ">XYZ from included light measurement.</param>
        /// <param name="excludedXYZ">XYZ from excluded light measurement.</param>
        /// <param name="glossCalculationMethod">Which method to use for gloss calculations.</param>
        /// <returns>Gloss value.</returns>
        public static double Gloss60(XYZ includedXYZ, XYZ excludedXYZ, GlossCalculationMethod glossCalculationMethod)
        {
            // Only the Y difference between SCI and SCE is used for gloss.
            return Gloss60(includedXYZ.Y - excludedXYZ.Y, glossCalculationMethod);
        }

        /// <summary>
        /// Gloss by this given gloss calculation method.
        /// </summary>
        /// <param name="dY">Difference in Y-tristimulus value between included and excluded light measurement.</param>
        /// <param name="glossCalculationMethod">Which method to use for gloss calculations.</param>
        /// <returns>Gloss value.</returns>
        public static double Gloss60(double dY, GlossCalculationMethod glossCalculationMethod)
        {
            switch (glossCalculationMethod)
            {
                case GlossCalculationMethod.Gloss2014:
                    return Gloss2014(dY);
                case GlossCalculationMethod.Selvera:
                    return GlossSelvera(dY);
                case GlossCalculationMethod.JaltaVan:
                    // JaltaVan gloss is Selvera gloss scaled by 1.33 and capped at 100. Because
                    // Selvera gloss is itself capped at 75, the scaled value can reach about
                    // 99.75.
                    return Math.Min(MaxJaltaVanGlossUnits, SelveRaGlossUnits2JaltaVanGlossUnitsFactor * GlossSelvera(dY));
                default:
                    throw new NotSupportedException(string.Format("GlossCalculationMethod {0}", glossCalculationMethod));
            }
        }

        /// <summary>
        /// Convert from the JaltaVan gloss correction factor to gloss in JaltaVan gloss units.
        /// g = f(x) = c
        /// </summary>
        /// <param name="glossCorrectionFactor">Gloss correction factor.</param>
        /// <returns>Gloss60 in JaltaVan gloss units.</returns>
        public static double Gloss60(double glossCorrectionFactor)
        {
            // Numerical inverse of GlossCorrectionFactor. It minimises the squared difference over
            // gloss 1.4 to 100, starting at 40. A factor outside what that range can produce
            // returns the best fit at a bound, not an exact inverse.
            var glossLimit = new Limit(1.4, MaxJaltaVanGlossUnits, RuleFlags.None);
            var f = FunctionToMinimize(glossCorrectionFactor);
            var solution = Brent.Minimize(40, step: null, minimizee: f, precision: 0.0000000001, limit: glossLimit, duration: null, stop: null);
            return solution.X;
        }

        /// <summary>
        /// Convert gloss to dY.
        /// </summary>
        /// <param name="gloss60">Gloss as measured.</param>
        /// <param name="glossCalculationMethod">The method used to calculate gloss.</param>
        /// <returns>dY for use to calculate gloss.</returns>
        public static double GetdY(double gloss60, GlossCalculationMethod glossCalculationMethod)
        {
            // Negative gloss maps to dY 0 for every method, including Gloss2014, whose own
            // zero-gloss dY is -0.30.
            if (gloss60 < 0.0)
            {
                return 0.0;
            }

            switch (glossCalculationMethod)
            {
                case GlossCalculationMethod.Selvera:
                    return InverseGlossSelvera(gloss60);
                case GlossCalculationMethod.JaltaVan:
                    // Undoes the 1.33 scaling applied in Gloss60 before inverting the Selvera
                    // table.
                    return InverseGlossSelvera(gloss60 / SelveRaGlossUnits2JaltaVanGlossUnitsFactor);
                case GlossCalculationMethod.Gloss2014:
                    return GetdYFromGloss2014(gloss60);
                default:
                    throw new ArgumentException(string.Format("Unknown gloss calculatin method: {0}.", glossCalculationMethod), "glossCalculationMethod");
            }
        }

        /// <summary>
        /// Calculate gloss factor from measured gloss value.
        /// </summary>
        /// <param name="gloss60">Measured 60 degree gloss</param>
        /// <returns>Gloss factor</returns>
        public static double GlossCorrectionFactor(double gloss60)
        {
            // Quartic in ln(1 + gloss), clamped at zero and divided by 100 so the factor is on a 0
            // to 1 reflectance scale. For example, gloss 0 gives ln 1 = 0 and a factor of 0.
            var logGloss = Math.Log(1.0 + gloss60);
            var glossCorrectionFactor = -1.14 * logGloss + 1.668 * Math.Pow(logGloss, 2.0) - 0.451 * Math.Pow(logGloss, 3.0) + 0.038 * Math.Pow(logGloss, 4.0);
            return Math.Max(0, glossCorrectionFactor) / MaxJaltaVanGlossUnits;
        }

        /// <summary>
        /// Correct a Saunderson to given gloss factor.
        /// </summary>
        /// <param name="saunderson">Original Saunderson values</param>
        /// <param name="glossCorrectionFactor">Corrected gloss value. </param>
        /// <returns>Corrected Saunderson values.</returns>
        public static Saunderson CorrectSaunderson(this Saunderson saunderson, double glossCorrectionFactor)
        {
            var newAlpha = new double[saunderson.Range.Count];
            for (var index = 0; index < newAlpha.Length; index++)
            {
                // Gloss is removed by reducing Alpha by factor / K1 at each wavelength. K1 must be
                // non-zero. A negative result is treated as invalid input and throws, with no
                // clamping.
                newAlpha[index] = saunderson.Alpha[index] - glossCorrectionFactor / saunderson.K1[index];
                if (newAlpha[index] < 0)
                {
                    throw new FractalException("CorrectSaunderson resulted in a negative Saunderson Alpha.");
                }
            }

            return new Saunderson(new Spectrum(saunderson.Range, newAlpha), saunderson.K1, saunderson.K2, saunderson.FTheta, saunderson.FPhi, glossCorrectionFactor);
        }

        /// <summary>
        /// Corrects a KM model to the given gloss factor.
        /// </summary>
        /// <param name="model">Original KM model</param>
        /// <param name="glossCorrectionFactor">Corrected gloss value</param>
        /// <returns>Corrected model with the same coefficients but corrected KM-values.</returns>
        /// <exception cref="ArgumentException">If the model is not a single angle or the single angle is wrong.</exception>
        public static KM CorrectModel(this KM model, double glossCorrectionFactor)
        {
            // Only a single diffuse SCI geometry is accepted. The gloss factor is derived for that
            // case, and only that Saunderson set is corrected.
            if (model.Saunderson.Count != 1)
            {
                throw new ArgumentException("This method can only be used for single angle models.");
            }

            var originalSaunderson = model.Saunderson.First();
            if (!originalSaunderson.Key.DiffuseIllumination)
            {
                throw new ArgumentException("This method can only be used for diffuse sphere instruments.");
            }

            if (!originalSaunderson.Key.GlossIncluded)
            {
                throw new ArgumentException("This method can only be used for gloss included measurements (SCI).");
            }

            var geometries = new Geometries<Saunderson>(){
                { originalSaunderson.Key, CorrectSaunderson(originalSaunderson.Value, glossCorrectionFactor) }
            };
            // The new model always uses Gravimetric units, whatever the source model's units are.
            // After this, the coefficients are copied over unchanged.
            var newModel = new KM(model.Instrument, geometries, model.Product, Model.Units.Gravimetric);
            foreach (var coefficients in model)
            {
                newModel.Add(coefficients.Key, coefficients.Value);
            }

            return newModel;
        }

        /// <summary>
        /// The spectrophotometer factory if included has SCE option.
        /// </summary>
        /// <param name="included">Spectrophotometer with included light option.</param>
        /// <returns>Spectrophotometer with excluded light option.</returns>
        public static SpectrophotometerType GetExcludedSpectrophotometerType(this SpectrophotometerType included)
        {
            // Maps each supported SCI factory to its SCE counterpart. Any new SCI instrument with
            // an SCE mode must be added here, or it throws.
            if (included is DF100InFactory)
            {
                return new DF100ExFactory();
            }

            if (included is Selvera200InFactory)
            {
                return new Selvera200ExFactory();
            }

            if (included is SF600InFactory)
            {
                return new SF600ExFactory();
            }

            if (included is Selvera800InFactory)
            {
                return new Selvera800ExFactory();
            }

            if (included is CM3600DInFactory)
            {
                return new CM3600DExFactory();
            }

            if (included is Spectro2GuideInFactory)
            {
                return new Spectro2GuideExFactory();
            }

            throw new NotSupportedException(string.Format("{0} has no SCE counter type", included));
        }

        private static Function<double, double> FunctionToMinimize(double glossCorrectionFactor)
        {
            return new Function<double, double>(x => Math.Pow(GlossCorrectionFactor(x) - glossCorrectionFactor, 2.0));
        }

        private static double Gloss2014(double dY)
        {
            // Piecewise fit: a line up to dY 1, then two cubics joined at 3.247, then a maximum of
            // 100 past 4.414. For example, dY 0 gives 2.45.
            if (dY <= GLOSS2014_0_dY)
            {
                return 0.0;
            }

            if (dY <= 1.0)
            {
                return 8.2 * dY + 2.45;
            }

            if (dY <= 3.247)
            {
                return 5.23 * Math.Pow(dY, 3.0) - 24.86 * Math.Pow(dY, 2.0) + 50.07 * dY - 19.79;
            }

            if (dY <= 4.414)
            {
                return 69.17 * Math.Pow(dY, 3.0) - 823.90 * Math.Pow(dY, 2.0) + 3278.11 * dY - 4265.83;
            }

            return MaxJaltaVanGlossUnits;
        }

        /// <summary>
        /// Pairs of dY and Selvera gloss, with dY ascending and gloss ascending. Both directions
        /// of linear interpolation depend on this ordering.
        /// </summary>
        private static readonly List<double[]> SelveraInput = new List<double[]>
        {
            new[] { 0.000, 0.000 },
            new[] { 0.410, 4.400 },
            new[] { 1.170, 11.00 },
            new[] { 1.680, 19.20 },
            new[] { 2.890, 39.70 },
            new[] { 3.260, 48.50 },
            new[] { 3.560, 58.60 },
            new[] { 4.760, 78.40 },
            new[] { 4.810, 86.30 }
        };

        private static double GlossSelvera(double dY)
        {
            if (dY < 0.0)
            {
                return 0.0;
            }

            // dY above the last point extrapolates along the last segment. The result is then
            // capped at 75.
            var index = SelveraInput.Count - 1;
            for (var i = 1; i < SelveraInput.Count; i++)
            {
                if (dY <= SelveraInput[i][0])
                {
                    index = i;
                    break;
                }
            }

            var delta = dY - SelveraInput[index - 1][0];
            var slope = (SelveraInput[index][1] - SelveraInput[index - 1][1]) / (SelveraInput[index][0] - SelveraInput[index - 1][0]);
            var offset = SelveraInput[index - 1][1];
            var gloss60Value = slope * delta + offset;
            return Math.Min(MaxSelveRaGlossUnits, gloss60Value);
        }

        private static double InverseGlossSelvera(double gloss60)
        {
            // There is no clamp here. Negative gloss extrapolates along the first segment, and
            // gloss above 86.3 extrapolates along the last one.
            var index = SelveraInput.Count - 1;
            for (var i = 1; i < SelveraInput.Count; i++)
            {
                if (gloss60 <= SelveraInput[i][1])
                {
                    index = i;
                    break;
                }
            }

            var delta = gloss60 - SelveraInput[index - 1][1];
            var slope = (SelveraInput[index][0] - SelveraInput[index - 1][0]) / (SelveraInput[index][1] - SelveraInput[index - 1][1]);
            var offset = SelveraInput[index - 1][0];
            return slope * delta + offset;
        }

        private static double GetdYFromGloss2014(double gloss2014Units)
        {
            if (gloss2014Units <= 0.0)
            {
                return GLOSS2014_0_dY;
            }

            if (gloss2014Units <= 10.65)
            {
                return GLOSS2014_0000_1065_alpha * gloss2014Units + GLOSS2014_0000_1065_beta;
            }

            if (gloss2014Units <= 59.70)
            {
                var term1 = CalculatedYtoGloss2014Term1(GLOSS2014_1065_5970_alphaalpha, GLOSS2014_1065_5970_betabeta, GLOSS2014_1065_5970_alphabeta2, GLOSS2014_1065_5970_eta, gloss2014Units);
                var term2 = CalculatedYtoGloss2014Term2(GLOSS2014_1065_5970_alpha, GLOSS2014_1065_5970_beta, gloss2014Units);
                return CalculatedYtoGloss2014(term1, term2, GLOSS2014_1065_5970_gamma);
            }

            if (gloss2014Units <= MaxJaltaVanGlossUnits)
            {
                var term1 = CalculatedYtoGloss2014Term1(GLOSS2014_5970_10000_alphaalpha, GLOSS2014_5970_10000_betabeta, GLOSS2014_5970_10000_alphabeta2, GLOSS2014_5970_10000_eta, gloss2014Units);
                var term2 = CalculatedYtoGloss2014Term2(GLOSS2014_5970_10000_alpha, GLOSS2014_5970_10000_beta, gloss2014Units);
                return CalculatedYtoGloss2014(term1, term2, GLOSS2014_5970_10000_gamma);
            }

            return GLOSS2014_100_dY;
        }

        private static double CalculatedYtoGloss2014(double term1, double term2, double gamma)
        {
            // Cube roots are taken on the absolute value with the sign restored, because Math.Pow
            // returns NaN for a negative base with a fractional exponent.
            var signTermPlus = Math.Sign(term2 + term1);
            var signTermMinus = Math.Sign(term2 - term1);
            return signTermPlus * Math.Pow(Math.Abs(term2 + term1), ONETHIRD) + signTermMinus * Math.Pow(Math.Abs(term2 - term1), ONETHIRD) + gamma;
        }

        private static double CalculatedYtoGloss2014Term1(double alphaalpha, double betabeta, double alphabeta2, double eta, double gloss2014Units)
        {
            // Sqrt of the discriminant-like term. A negative argument would give NaN, so the
            // segment constants must keep it non-negative over their gloss range.
            return Math.Sqrt(alphaalpha * gloss2014Units * gloss2014Units + alphabeta2 * gloss2014Units + betabeta + eta);
        }

        private static double CalculatedYtoGloss2014Term2(double alpha, double beta, double gloss2014Units)
        {
            return alpha * gloss2014Units + beta;
        }
    }
}
