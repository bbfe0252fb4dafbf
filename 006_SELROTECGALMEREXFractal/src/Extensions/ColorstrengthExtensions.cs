using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Optimizers;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    /// <summary>
    /// based on ColorTools Manual by Selvera (document code M-70000ESTR). 
    /// </summary>
    public static class ColorstrengthExtensions
    {
        /// <summary>
        /// Calculation of color strength based on R-K/S using summation method.
        /// </summary>
        /// <param name="batch">reflectance of batch</param>
        /// <param name="standard">reflectance of standard</param>
        /// <param name="startWaveLength">first wavelength included in the summation</param>
        [Obsolete("Use the constructor with Saunderson")]
        public static double ColorstrengthSumKs(this R batch, R standard, int startWaveLength = 410) =>
            batch.ColorstrengthSumKs(standard, DefaultDiffuseSaunderson(standard), startWaveLength);

        /// <summary>
        /// Saunderson correction uses the formulas from the R-K/S color strength method to account for R-Saunderson values.
        /// </summary>
        public static double ColorstrengthSumKs(this R batch, R standard, Saunderson saunderson, int startWaveLength = 410)
        {
            // The batch, the standard and the Saunderson spectra are indexed together, so all
            // three must share the same range.
            if (standard.Range != batch.Range)
                throw new ArgumentException("Range of the standard does not match with the range of the batch.", nameof(batch));
            if (standard.Range != saunderson.Alpha.Range)
                throw new ArgumentException("Range of the standard does not match with the range of the Saunderson values.",
                    nameof(saunderson));

            var batchSaunderson = saunderson.Apply(batch);
            var standardSaunderson = saunderson.Apply(standard);

            var selectedBatchKoverS = 0.0;
            var selectedStandardKoverS = 0.0;
            for (var wavelenghtIndex = 0; wavelenghtIndex < standardSaunderson.Range.Count; wavelenghtIndex++)
                if (standard.Range[wavelenghtIndex] >= startWaveLength)
                {
                    selectedBatchKoverS += batchSaunderson[wavelenghtIndex].KoverS();
                    selectedStandardKoverS += standardSaunderson[wavelenghtIndex].KoverS();
                }
            // The result is a percentage of the standard's summed K/S. For example, a batch sum of
            // 3.0 against a standard sum of 2.5 gives 120. A standard sum of zero is not guarded.
            return 100.0 * selectedBatchKoverS / selectedStandardKoverS;
        }

        /// <summary>
        /// This is a great method to use for identifying gross differences between the batch sample and the standard. 
        /// It uses the same basic equation as the R-K/S color strength summation method, 
        /// but uses the wavelength of the maximum K/S value of the standard for the calculations instead of summing 
        /// all K/S values in the visible spectrum. Once the K/S maximum wavelength is determined, it is used as both 
        /// the starting wavelength and ending wavelength for a "regular" K/S calculation.
        /// </summary>
        [Obsolete("Use the constructor with Saunderson")]
        public static double ColorstrengthMaximumAbsorption(this R batch, R standard, out int selectedWavelength, int startWaveLength = 410) =>
            batch.ColorstrengthMaximumAbsorption(standard, DefaultDiffuseSaunderson(standard), out selectedWavelength, startWaveLength);

        /// <summary>
        /// Saunderson correction uses the formulas from the R-K/S color strength method to account for R-Saunderson values.
        /// </summary>
        public static double ColorstrengthMaximumAbsorption(this R batch, R standard, Saunderson saunderson, out int selectedWavelength, int startWaveLength = 410)
        {
            if (standard.Range != batch.Range)
                throw new ArgumentException("Range of the standard does not match with the range of the batch.", nameof(batch));
            if (standard.Range != saunderson.Alpha.Range)
                throw new ArgumentException("Range of the standard does not match with the range of the Saunderson values.",
                    nameof(saunderson));

            var batchSaunderson = saunderson.Apply(batch);
            var standardSaunderson = saunderson.Apply(standard);

            var minimum = Double.MaxValue;
            var minimumIndex = -1;

            // Only wavelengths from startWaveLength upward take part. The index with the lowest
            // reflectance, which means the highest K/S, becomes the single wavelength used for
            // both standard and batch.
            for (var wavelenghtIndex = 0; wavelenghtIndex < standardSaunderson.Range.Count; wavelenghtIndex++)
                if (standardSaunderson.Range[wavelenghtIndex] >= startWaveLength)
                {
                    if (standardSaunderson[wavelenghtIndex] > minimum) continue;
                    minimum = standardSaunderson[wavelenghtIndex];
                    minimumIndex = wavelenghtIndex;
                }

            // The method reports the chosen wavelength through the out parameter so callers can
            // show it.
            selectedWavelength = standardSaunderson.Range[minimumIndex];
            var selectedStandardKoverS = standardSaunderson[minimumIndex].KoverS();
            var selectedBatchKoverS = batchSaunderson[minimumIndex].KoverS();
            return 100.0 * selectedBatchKoverS / selectedStandardKoverS;
        }

        public static Tuple<double, double> ColorStrengthdECielab(this R batch, R standard, Saunderson saunderson, CMF cmf)
        {
            var result = new List<R> { batch }.ColorStrengthdECielab(new List<R> { standard }, saunderson, cmf);
            // This wraps the list version with one batch and one standard, and returns the
            // strength together with that single colour difference.
            return new Tuple<double, double>(result.Item1, result.Item2[0]);
        }

        /// <summary>
        /// This method minimizes the sum of all dEab's of the standard set. Note that batch and standard are lists:
        /// upon return multiple standards and/or batches are allowed. Returns the color strength, and list of color differences
        /// </summary>
        /// <returns>(color strenght percentage, color differences)</returns>
        public static Tuple<double, double[]> ColorStrengthdECielab(this List<R> batch, List<R> standard, Saunderson saunderson, CMF cmf)
        {
            // The strength factor is searched only between 0 and 2.
            var limit = new Limit(0, 2.0);
            var geo45 = AM6iFactory.Geo45;
            // Values at or below the Saunderson floor are raised first, so KoverS never sees zero
            // or a negative reflectance.
            var batchKoverS = batch.Select(b => b.CheckNegative(saunderson)).Select(b => saunderson.Apply(b)).ToList().Select(b =>
                new Spectrum(b.Range, b.Select(r => r.KoverS()).ToArray())).ToList();

            var standardLabs = standard.Select(s => s.XYZ(geo45, cmf).Lab).ToList();

            // Brent minimises the summed dEab over the strength factor, with at most 1000
            // iterations and tolerance 1e-10. A result that is not Okay throws instead of
            // returning a partial fit.
            var res = Brent.Minimize(1000, null, FunctionToMinimize(standardLabs, batchKoverS, saunderson, geo45), 1e-10, limit);
            if (!res.Info.Okay())
                throw new Exceptions.FractalException($"Could not optimize dEab. Result of Brent minimizer is {res.Info}");

            var X = res.X;
            // The colour differences are recomputed at the optimum so the caller gets them one per
            // standard.
            var dEabs = CalculatedECieLab(X, standardLabs, batchKoverS, saunderson, geo45);
            return new Tuple<double, double[]>(X, dEabs);
        }

        public static Saunderson DefaultDiffuseSaunderson(R standard)
        {
            // These are the default diffuse Saunderson constants: K1 is 0.04, K2 is 0.49, and
            // alpha and the blank values are all 1. The standard's gloss correction is carried
            // over.
            var oneSpectrum = Spectrum.CreateConstant(standard.Range, 1.0);
            var k1 = Spectrum.CreateConstant(standard.Range, 0.04);
            var k2 = Spectrum.CreateConstant(standard.Range, 0.49);
            var alphaBlank = Spectrum.CreateConstant(standard.Range, 1.0);
            var kBlank = Spectrum.CreateConstant(standard.Range, 1.0);
            return new Saunderson(oneSpectrum, k1, k2, alphaBlank, kBlank, standard.GlossCorrection);
        }

        /// <summary>
        /// This is the Kubelka-Munk K/S. For example, r = 0.5 gives 0.25 / 1.0 = 0.25. It is
        /// undefined at r = 0 and negative r gives a negative value.
        /// </summary>
        private static double KoverS(this double r) => (1.0 - r) * (1.0 - r) / (2.0 * r);

        /// <summary>
        /// In some cases R-Saunderson becomes negative. On some ranges. If so, it should be made positive else KoverS can't be calculated anymore.
        /// This will do that by changing the negative part into a very small positive number. Also adds 1e-10 to everything that's lower.
        /// </summary>
        private static R CheckNegative(this R curve, Saunderson saunderson)
        {
            var curveValues = new double[curve.Count];
            for (var i = 0; i < curveValues.Length; i++)
            {
                // The floor is alpha·K1. With the default Saunderson this is 1 × 0.04 = 0.04, and
                // anything at or below it becomes 0.04 + 1e-10.
                var minVal = saunderson.Alpha[i] * saunderson.K1[i];
                curveValues[i] = curve[i] <= minVal ? minVal + 1e-10 : curve[i];
            }

            // A new curve is built, keeping the original gloss correction and range.
            return new R(curve.GlossCorrection, curve.Range, curveValues);
        }

        /// <summary>
        /// This method creates a function to be minimize, which is suitable to optimize with the methods from SELROTEC.GALMEREX.Fractal.Optimizers
        /// </summary>
        private static Optimizers.Function<double, double> FunctionToMinimize(List<Lab> standardLabs, List<Spectrum> batchKoverS, Saunderson saunderson, Geometry geometry)
        {
            return new Optimizers.Function<double, double>(x => CalculatedECieLab(x, standardLabs, batchKoverS, saunderson, geometry).Sum());
        }

        private static double[] CalculatedECieLab(double cs, List<Lab> standardLabs, List<Spectrum> batchKoverS, Saunderson saunderson, Geometry geometry)
        {
            // This scales K/S by cs and then inverts Kubelka-Munk: R = 1 + ks − √(ks² + 2ks). For
            // example, ks = 0.25 gives 1.25 − 0.75 = 0.5, which returns the r that produced it.
            // The result is then mapped back through Saunderson before conversion to Lab.
            var batch = batchKoverS.Select(b => new Spectrum(b.Range, b.Select(r => 1 + cs * r - Math.Sqrt(cs * r * cs * r + 2 * cs * r)).ToArray()))
                .Select(b => saunderson.Apply(b)).ToList().XYZ(geometry, standardLabs[0].CMF).Lab();

            var result = new double[standardLabs.Count];
            for (var i = 0; i < result.Length; i++)
            {
                // Batch i is compared with standard i, so the batch list needs at least as many
                // entries as the standard list, in matching order.
                var xyzCompair = new Compair<Lab>(batch[i], standardLabs[i]);
                result[i] = xyzCompair.dEab();
            }

            return result;
        }
    }
}
