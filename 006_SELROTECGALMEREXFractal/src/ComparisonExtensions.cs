using SELROTEC.GALMEREX.Fractal;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SELROTEC.GALMEREX.Fractal
{
    namespace Extensions
    {
        /// <summary>
        /// Comparison Extensions extend the existing coordinate and array (pairs) storing classes<br/>
        /// with operations that can compare them.
        /// </summary>
        public static class ComparisonExtensions
        {
            /// <summary>
            /// Computes the sum of the CMC ∆E over the matching geometries, each with its own weights.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used for each geometry/observer.</param>
            /// <returns>The summed CMC ∆E, or NaN when not every geometry of the sample was matched and weighted.</returns>
            public static double Wade<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, GeometriesBase<LCHweights> w) where T : Coordinate where U : Coordinate
            {
                // Weights are looked up per geometry. A matched geometry without weights is left
                // out of the sum instead of throwing.
                double total = 0;
                int weighted = 0;
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    if (w.ContainsKey(geometry))
                    {
                        weighted++;
                        total += (sample[geometry] - reference[geometry]).dEcmc(w[geometry]);
                    }
                }
                // The total only counts when every geometry of the sample was both matched and
                // weighted. One geometry short makes the whole result NaN rather than a smaller
                // total. An empty sample gives 0. Extra entries in w are ignored.
                if (weighted != sample.Count) return double.NaN;
                return total;
            }
            /// <summary>
            /// Computes the sum of the CMC ∆E over the matching geometries, each with its own weights.
            /// </summary>
            /// <param name="w">The weights to be used for each geometry/observer.</param>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>The summed CMC ∆E, or NaN when not every geometry of the sample was matched and weighted.</returns>
            public static double Calculate<T, U>(this GeometriesBase<LCHweights> w, GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                // Same computation as Wade, with the weights first, so it can be called on the
                // weights set.
                return sample.Wade(reference, w);
            }

            #region Methods
            #region GeometriesBase<T>.Methods
            #region CIE ∆E
            /// <summary>
            /// Computes the euclidean distance in the CIE L*a*b* color space.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>The euclidean distance in the CIE L*a*b* color space.</returns>
            public static GeometriesBase<double> dEab<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                // The result is created from sample.Count, but only geometries returned by
                // GetMatching get an entry, so it can hold fewer. Unlike Wade, a missing geometry
                // is simply absent instead of turning the result into NaN.
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    // The subtraction pairs the sample and reference coordinates of one geometry.
                    // The formula is evaluated on that result.
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEab());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆Hab, the euclidean distance in the CIE L*a*b* color space, normalized to the number of dimensions.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆Hab, the euclidean distance in the CIE L*a*b* color space, normalized to the number of dimensions.</returns>
            public static GeometriesBase<double> dHab<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dHab());
                }
                return result;
            }
            /// <summary>
            /// Computes the euclidean distance in the CIE L*u*v* color space.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>The euclidean distance in the CIE L*u*v* color space.</returns>
            public static GeometriesBase<double> dEuv<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEuv());
                }
                return result;
            }
            /// <summary>
            /// Computes the euclidean distance in the CIE U*V*W* color spac. Do not use this.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>The euclidean distance in the CIE U*V*W* color spac.</returns>
            public static GeometriesBase<double> dEuvw<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEuvw());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆Ecmc CIE CMC 1984. There is no scaling involved, so the result is not exactly the same as δE. Use a δE function instead, like dE94 or dE2000.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used.</param>
            /// <returns>∆Ecmc CIE CMC 1984</returns>
            /// <remarks>There is no scaling involved, so the result is not exactly the same as δE. Use a δE function instead, like dE94 or dE2000.</remarks>
            public static GeometriesBase<double> dEcmc<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, LCHweights w) where T : Coordinate where U : Coordinate
            {
                // One set of weights w serves every geometry here. Wade, by contrast, looks up
                // weights per geometry and sums the results.
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEcmc(w));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E CIE ∆E*2000, including the relevant CIE technical corrections.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used.</param>
            /// <returns>∆E CIE ∆E*2000, with relevant corrections</returns>
            public static GeometriesBase<double> dE2000<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, LCHweights w) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dE2000(w));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E BFD, the chromacity discrimination ellipse calcualtion used by the Bradford Color Institute for evaluation of their gamuts.<br />
            /// ∆L* has a fixed l:c of 1.5, unlike colormathnet's BFD, which has a weighting (1.5/weight.l)
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used.</param>
            /// <returns>∆E BFD</returns>
            /// <remarks>∆L* has a fixed l:c of 1.5, unlike colormathnet's BFD, which has a weighting (1.5/weight.l)</remarks>
            public static GeometriesBase<double> BFD<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, LCHweights w) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach(var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).BFD(w));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E BFD2, the chromacity discrimination ellipse calcualtion used by the Bradford Color Institute for evaluation of their gamuts, 
            /// the custom version that includes the residual blue terms.
            /// ∆L* has a fixed l:c of 1.5, unlike colormathnet's BFD, which has a weighting (1.5/weight.l)
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used.</param>
            /// <returns>∆E BFD2</returns>
            /// <remarks>∆L* has a fixed l:c of 1.5, unlike colormathnet's BFD, which has a weighting (1.5/weight.l)</remarks>
            public static GeometriesBase<double> BFD2<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, LCHweights w) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).BFD2(w));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆Lcd, which uses the LCh coordinates.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used.</param>
            /// <returns>∆Lcd</returns>
            public static GeometriesBase<double> LCD<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, LCHweights w) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).LCD(w));
                }
                return result;
            }
            /// <summary>
            /// Computes δE94 - The colour difference ∆E94 introduced by CIE in 1994. This formula is derived from a simple euclidean algorithm.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used.</param>
            /// <returns>∆E94</returns>
            public static GeometriesBase<double> dE94<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, LCHweights w) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dE94(w));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E CIE 1999, which utilizes Leff instead of L.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆E CIE 1999</returns>
            public static GeometriesBase<double> dE99<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dE99());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E99b, the DIN99b color difference calculation. There is no weighting or logarithmic compression involved.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆E99b</returns>
            /// <remarks>There is no weighting or logarithmic compression involved.</remarks>
            public static GeometriesBase<double> dE99b<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dE99b());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E99c, similar to ∆E99b, but also including a logarithmic compression.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆E99c</returns>
            /// <remarks>Similar to ∆E99b, but also including a logarithmic compression.</remarks>
            public static GeometriesBase<double> dE99c<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dE99c());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E99d, similar to ∆E99b, but also including a logarithmic compression.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆E99d</returns>
            /// <remarks>Similar to ∆E99b, but also including a logarithmic compression.</remarks>
            public static GeometriesBase<double> dE99d<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dE99d());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E99o, similar to ∆E99b, but also including a logarithmic compression.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆E99o</returns>
            /// <remarks>Similar to ∆E99b, but also including a logarithmic compression.</remarks>
            public static GeometriesBase<double> dE99o<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dE99o());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆JNDS. No illuminant adjustment is necessary.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆JNDS, no illiminant adjustment.</returns>
            /// <remarks>No illuminant adjustment is necssary.</remarks>
            public static GeometriesBase<double> LabJDNS<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).LABJNDS());
                }
                return result;
            }
            #endregion
            #region Static Correctedtionsⁿ
            /// <summary>
            /// Computes ∆E+ with a correction to account for the geometry used in calculation.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆E+, ∆Ec with compensation for textured materials.</returns>
            public static GeometriesBase<double> dEc<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    // The loop key itself is passed on, so each entry is corrected for its own
                    // geometry.
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEc(geometry));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆Ep+E with a correction to account for the geometry used in calculation.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆Ep+E, ∆Ep with compensation for textured materials.</returns>
            public static GeometriesBase<double> dEp<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    // As in dEc, each entry is corrected for its own geometry key.
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEp(geometry));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆UCS euclidean distance corrected to correspond with visual evaluations.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆UCS perceptually uniform euclidean distance.</returns>
            public static GeometriesBase<double> dUCS<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dUCS());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆Egp with a correction to account for the geometry used in calculation. <br />
            /// Computes without account for specular (direction33 at constant optimum size.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆Egp, ∆E with compensation for textured materials.</returns>
            public static GeometriesBase<double> dEgp<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEgp());
                }
                return result;
            }
            /// <summary>
            /// Computes ∆Egp+E with a correction to account for the geometry used in calculation. <br />
            /// Computes with account for specular, but still uses constant optimum size.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>∆Egp+E, ∆Egp with compensation for textured materials and specular.</returns>
            public static GeometriesBase<double> dEgpE<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).dEgpE());
                }
                return result;
            }
            #endregion
            #region Geometry Weighted dE
            /// <summary>
            /// Computes ∆E* with individual geometry weights.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="geometry">The geometry of the two sets.</param>
            public static GeometriesBase<double> AUDI95<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, Geometry geometry) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var g in sample.GetMatching<U>(reference))
                {
                    // The geometry argument is passed for every entry. The loop key g only selects
                    // which values are compared.
                    result.Add(g, (sample[g] - reference[g]).AUDI95(geometry));
                }
                return result;
            }
            /// <summary>
            /// Computes ∆E* with individual geometry weights, using the optimum distance method.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="geometry">The geometry of the two sets.</param>
            /// <param name="kL">Relative lightness derivation. This is usually 1.0 / 0.037 * (1.0 / glossiness - 1) + 0.7.</param>
            /// <param name="ka">Relative a* scaling, adjusted by size or geometry by the user.</param>
            /// <param name="kb">Relative b* scaling, adjusted by size or geometry by the user.</param>
            /// <param name="kC">Relative chromaticity scaling, adjusted by size or geometry by the user.</param>
            /// <param name="kH">Relative hue scaling, adjusted by size or geometry by the user.</param>
            /// <returns>∆E*</returns>
            public static GeometriesBase<double> AUDI95<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, Geometry geometry, double kL, double ka, double kb, double kC, double kH) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geo in sample.GetMatching<U>(reference))
                {
                    // geometry, kL, ka, kb, kC and kH are the same for every matched entry. geo
                    // only selects the values.
                    result.Add(geo, (sample[geo] - reference[geo]).AUDI95(geometry, kL, ka, kb, kC, kH));
                }
                return result;
            }
            /// <summary>
            /// Computes 2000 NF∆E. This is a formula based on the CIE∆E2000 color difference calculation that has been simplified and normalized. The formula is identical to CIE∆E2000, with the exception that it applies the same custom weighting scheme as AUDI95. Nx and Fx are used as weighting and normalize the result to the number of dimensions.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <param name="w">The weights to be used for the geometry/observer combination.</param>
            /// <returns>∆E 2000 NF.</returns>
            public static GeometriesBase<double> AUDI2000nf<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference, LCHweights w) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).AUDI2000nf(w));
                }
                return result;
            }
            #endregion
            #region Non-scaled euclidean distances.
            /// <summary>
            /// Calculates Norm, the euclidean distance in x,y.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>Norm, the euclidean distance in x,y.</returns>
            public static GeometriesBase<double> Norm<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach(var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).Norm());
                }
                return result;
            }
            /// <summary>
            /// Computes the euclidean distance between values. This is not perceptually corrected.
            /// </summary>
            /// <param name="sample">The sample values whose difference will be measured.</param>
            /// <param name="reference">The reference values to measure the sample against.</param>
            /// <returns>The euclidean distance between values. This is not perceptually corrected.</returns>
            public static GeometriesBase<double> SS<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).SS());
                }
                return result;
            }
            #endregion
            #region Contrast ratios
            /// <summary>
            /// Computes contrast ratio between sample and reference.
            /// </summary>
            /// <param name="sample">The sample values.</param>
            /// <param name="reference">The sample values.</param>
            /// <returns>Computes contrast ratio between sample and reference.</returns>
            [Obsolete("Use ContrastRatioSikkens")]
            public static GeometriesBase<double> ContrastRatio<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                // Forwards unchanged to ContrastRatioSikkens.
                return sample.ContrastRatioSikkens(reference);
            }
            /// <summary>
            /// Computes contrast ratio between sample and reference. For invalid geometries, sample must be dark and reference light.
            /// </summary>
            /// <param name="sample">The sample values.</param>
            /// <param name="reference">The sample values.</param>
            /// <returns>Computes contrast ratio between sample and reference.</returns>
            public static GeometriesBase<double> ContrastRatioSikkens<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).ContrastRatioSikkens());
                }
                return result;
            }
            /// <summary>
            /// Computes contrast ratio between sample and reference.
            /// </summary>
            /// <param name="sample">The sample values.</param>
            /// <param name="reference">The sample values.</param>
            /// <returns>Computes contrast ratio between sample and reference.</returns>
            public static GeometriesBase<double> ContrastRatioASTM<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).ContrastRatioASTM());
                }
                return result;
            }
            /// <summary>
            /// Computes contrast ratio of two colors using the CIELAB method. Confusingly, it requires camera output for proper use. The Y value is still used, but in a much smaller function.
            /// </summary>
            /// <param name="sample">The sample values.</param>
            /// <param name="reference">The sample values.</param>
            /// <returns>The Ratio2 of two colors computed with the CIELAB method.</returns>
            public static GeometriesBase<double> ContrastRatioCieLab<T, U>(this GeometriesBase<T> sample, GeometriesBase<U> reference) where T : Coordinate where U : Coordinate
            {
                Geometries<double> result = new Geometries<double>(sample.Count);
                foreach (var geometry in sample.GetMatching<U>(reference))
                {
                    result.Add(geometry, (sample[geometry] - reference[geometry]).ContrastRatioCieLab());
                }
                return result;
            }
            #endregion
            #endregion
            #region IList<T>.Methods
            #region Variances
            /// <summary>
            /// Gathers the spread statistics of c0, c1 and c2 over the list. A null list yields
            /// three empty Statistics. An empty list fails at items[0].
            /// </summary>
            public static void Variances<T>(this IList<T> items, out Statistics c0, out Statistics c1, out Statistics c2) where T : Coordinate
            {
                c0 = new Statistics();
                c1 = new Statistics();
                c2 = new Statistics();
                if (items == null) return;
                // Every item must share the colour matching function of the first one. The first
                // mismatch throws ArgumentException.
                CMF foundCMF = items[0].CMF;
                for (int i = 0; i < items.Count; i++)//highly optimizeable
                {
                    if (items[i].CMF == foundCMF)
                    {
                        c0.Add(items[i].c0);
                        c1.Add(items[i].c1);
                        c2.Add(items[i].c2);
                    }
                    else throw new ArgumentException("items[" + i + "] has a different color matching function as items[0]");
                }
            }
            #endregion
            #region ANAACmin[k]
            /// <summary>
            /// Computes the specified comparisons for all possible value pairs.
            /// </summary>
            /// <param name="coordinates">The coordinates.</param>
            /// <param name="f">The comparison function.</param>
            /// <returns>Array of comparisons for given function.</returns>
            public static double[][] Compute<T>(IList<T> coordinates, Func<Compair<T>, double> f) where T : Coordinate
            {
                try
                {
                    // The result is a lower triangle without its diagonal. Row k holds the pairs
                    // of item k + 1 with items 0 to k. Four coordinates give rows of 1, 2 and 3
                    // values, 6 pairs in all; in general there are n(n − 1)/2. A single coordinate
                    // gives an empty array. An empty list asks for a length of −1, which throws
                    // and is rethrown.
                    double[][] result = new double[coordinates.Count - 1][];
                    for(int ivOut = 1; ivOut < coordinates.Count; ivOut++)
                    {
                        result[ivOut - 1] = new double[ivOut];
                        for(int ivIn = 0; ivIn < ivOut; ivIn++)
                        {
                            // The later item is always the first member of a pair and the earlier
                            // item the second. Formulas that are not symmetric see them in that
                            // order.
                            result[ivOut - 1][ivIn] = f(new Compair<T>(coordinates[ivOut], coordinates[ivIn]));
                        }
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // A null list fails at coordinates.Count and is reported as
                    // ArgumentNullException, with the original exception as inner. Every other
                    // failure is rethrown, including one thrown by f.
                    if (coordinates == null) throw new ArgumentNullException(nameof(coordinates), ex);
                    else throw ex;
                }
            }
            #region IList<T>.Methods

            /// <summary>
            /// Each list version converts the items only when the list is not already in the space
            /// its formula needs. An IList&lt;Lab&gt; is used as is; anything else goes through
            /// items.Lab(). The result has the triangular layout of Compute.
            /// </summary>
            public static double[][] dEab<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.dEab(); }); }
            public static double[][] dHab<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.dHab(); }); }
            public static double[][] dEuv<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<Luv> ?? items.Luv(), (pair) => { return pair.dEuv(); }); }
            public static double[][] dHuv<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<Luv> ?? items.Luv(), (pair) => { return pair.dHuv(); }); }
            public static double[][] dEuvw<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<UVW> ?? items.UVW(), (pair) => { return pair.dEuvw(); }); }
            /// <summary>
            /// The same weights w apply to every pair.
            /// </summary>
            public static double[][] dEcmc<T>(this IList<T> items, LCHweights w) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.dEcmc(w); }); }
            /// <summary>
            /// Computes ∆CMC colour difference between values in list and a reference value.
            /// </summary>
            /// <param name="samples">The samples to compare against.</param>
            /// <param name="reference">The reference to compare.</param>
            /// <param name="w">The weights to apply to each component.</param>
            /// <returns>∆CMC</returns>
            public static double[] dEcmc<T>(this IList<T> samples, T reference, LCHweights w) where T : Coordinate
            {
                // The CMC scaling is built from the reference's L, a, b and C only. Sl, Sc and Sh
                // therefore hold for every sample and are computed once, before the loop.
                Lab rLab = reference.Lab;
                LCh rLCh = rLab.LCh;
                CmcScaling cmcS = new CmcScaling(rLab.L, rLab.a, rLab.b, rLCh.C);
                // Same squared inverse weights as in dEcmcBest. For example, Sc = 1.2 with w.c = 1
                // gives 1/1.2 ≈ 0.833, squared ≈ 0.694.
                double Wml2 = 1.0 / (cmcS.Sl * w.l); Wml2 *= Wml2;
                double Wmc2 = 1.0 / (cmcS.Sc * w.c); Wmc2 *= Wmc2;
                double Wmh2 = 1.0 / (cmcS.Sh * w.h); Wmh2 *= Wmh2;
                double[] results = new double[samples.Count];
                // Each iteration writes only its own results[i] and only reads the reference
                // values, so no lock is needed. A null sample leaves its slot at 0, the same value
                // as an exact match.
                Parallel.For(0, results.Length, (int i) =>
                {
                    T sample = samples[i];
                    if (sample != null)
                    {
                        Lab sLab; LCh sLCh;
                        // An LCh sample supplies C and h itself and derives its Lab. Any other
                        // type supplies Lab and derives LCh.
                        if (sample is LCh) { sLCh = sample.LCh; sLab = sLCh.Lab; }
                        else { sLab = sample.Lab; sLCh = sLab.LCh; };
                        double dL = sLab.L - rLab.L;
                        double da = sLab.a - rLab.a;
                        double db = sLab.b - rLab.b;
                        double dC = sLCh.C - rLCh.C;
                        // dH is recovered from the a*b* distance and the chroma difference. For
                        // example, da = 3, db = 4 and dC = 4 give √(25 − 16) = 3. Max(0, …) stops
                        // rounding from taking the root of a tiny negative number. The sign has no
                        // effect, because dH is squared below.
                        double dH = Math.Sign(sLCh.h - rLCh.h) * Math.Sqrt(Math.Max(0, da * da + db * db - dC * dC));
                        // For example, dL = 2, da = 3, db = 4, dC = 4 with all three factors 1
                        // give √(4 + 16 + 9) = √29 ≈ 5.39.
                        results[i] = Math.Sqrt(Wml2 * dL * dL + Wmc2 * dC * dC + Wmh2 * dH * dH);
                    }
                });
                return results;
            }
            /// <summary>
            /// Returns the index of the sample with the smallest CMC difference from the reference,
            /// or -1 when the list is empty or no sample qualifies. Squared sums are compared
            /// instead of ∆E. The square root keeps their order, so the winner is the same. When
            /// identicals is false, a sum of exactly 0 is never chosen, so an exact copy of the
            /// reference in the list is passed over.
            /// </summary>
            public static int dEcmcBest<T>(this IList<T> samples, T reference, LCHweights w, bool identicals = true) where T : Coordinate
            {
                try
                {
                    Lab rLab = reference as Lab ?? reference.Lab;
                    double
                    Lt = rLab.L,
                    at = rLab.a,
                    bt = rLab.b,
                    Ct = rLab.LCh.C;
                    var cmcS = new CmcScaling(Lt, at, bt, Ct);
                    // Each factor is a squared inverse weight, 1/(w·S)². For example, w.l = 2 and
                    // Sl = 0.8 give 1/1.6 = 0.625, squared 0.390625. A zero weight or zero S makes
                    // the factor infinite.
                    double
                        Wml2 = 1.0 / (w.l * cmcS.Sl),//m = weighted
                        Wmc2 = 1.0 / (w.c * cmcS.Sc),
                        Wmh2 = 1.0 / (w.h * cmcS.Sh);
                    Wml2 *= Wml2;
                    Wmc2 *= Wmc2;
                    Wmh2 *= Wmh2;
                    // Wmch folds the hue term into the chroma term. The squared CMC difference is
                    // Wml2·dL² + Wmc2·dC² + Wmh2·dH², and dH² = da² + db² − dC². That expands to
                    // Wml2·dL² + Wmh2·da² + Wmh2·db² + (Wmc2 − Wmh2)·dC². The loop adds exactly
                    // these four parts, so it needs no hue angle and no square root. Wmch is
                    // negative whenever Wmh2 exceeds Wmc2.
                    double
                        Wmch = Wmc2 - Wmh2;
                    int best = -1;
                    // bestValue is read outside the lock. A stale read can only see an older,
                    // larger value, which prunes fewer samples. The decisive comparison is
                    // repeated under the lock.
                    double bestValue = double.PositiveInfinity;
                    Parallel.For(0, samples.Count,
                    delegate(int i, ParallelLoopState state)
                    {
                        // A null sample throws here. Parallel.For gathers the exception into an
                        // AggregateException, which the catch below rethrows.
                        Lab lab = (samples[i] as Lab ?? samples[i].Lab);
                        double dL = lab.L - Lt;
                        dL *= dL * Wml2;
                        // Each early return tests a partial sum that can never exceed the full
                        // sum. dL and db are never negative because their factors are squares. da
                        // + db + dC equals Wmc2·dC² + Wmh2·(da² + db² − dC²), which is not
                        // negative because a chroma difference never exceeds the a*b* distance. So
                        // a sample that fails a test cannot beat the current best, and skipping it
                        // does not change the winner.
                        if (dL >= bestValue) return;
                        double da = lab.a - at;
                        da *= da * Wmh2;
                        // Ct comes from the reference's LCh. An LCh sample supplies its own LCh
                        // form; any other sample derives it from its Lab.
                        double dC = ((samples[i] as LCh ?? lab.LCh).c1 - Ct);
                        dC *= dC * Wmch;
                        if (da + dC >= bestValue)
                            return;
                        double db = lab.b - bt;
                        db *= db * Wmh2;
                        if (db + dC >= bestValue)
                            return;
                        double del = dL + da + db + dC;
                        if (identicals || del > 0)
                        {
                            // The comparison is strict, so among equal sums the one that reaches
                            // the lock first is kept. With parallel iterations this need not be
                            // the lowest index. A sum of 0 cannot be beaten, so the loop is
                            // stopped. Iterations already running still finish, but none can
                            // replace a 0. rLab is the one lock object shared by every iteration
                            // of this call.
                            lock (rLab) { if (del < bestValue) { best = i; bestValue = del; if (del == 0) { state.Stop(); } } }
                        }
                    });
                    return best;
                }
                catch (Exception ex)
                {
                    // A null reference fails before the loop and a null list fails at
                    // samples.Count, so both cases land here. samples is tested first, so when
                    // both are null the error names samples.
                    if (samples == null) throw new ArgumentNullException(nameof(samples), ex);
                    if (reference == null) throw new ArgumentNullException(nameof(reference), ex);
                    else throw ex;
                }
            }
            public static double[][] dE2000<T>(this IList<T> items, LCHweights w) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.dE2000(w); }); }
            public static double[][] BFD<T>(this IList<T> items, LCHweights w) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.BFD(w); }); }
            public static double[][] BFD2<T>(this IList<T> items, LCHweights w) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.BFD2(w); }); }
            /// <summary>
            /// LCD works on the LCh form, so an IList&lt;LCh&gt; is passed through unconverted.
            /// </summary>
            public static double[][] LCD<T>(this IList<T> items, LCHweights w) where T : Coordinate { return Compute(items as IList<LCh> ?? items.LCh(), (pair) => { return pair.LCD(w); }); }
            public static double[][] dE94<T>(this IList<T> items, LCHweights w) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.dE94(w); }); }
            /// <summary>
            /// dE99 works on the Lab9 form.
            /// </summary>
            public static double[][] dE99<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<Lab9> ?? items.Lab9(), (pair) => { return pair.dE99(); }); }
            public static double[][] dE99b<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<Lab> ?? items.Lab(), (pair) => { return pair.dE99b(); }); }
            /// <summary>
            /// dE99c, dE99d and dE99o take the XYZ form, unlike dE99b, which takes Lab.
            /// </summary>
            public static double[][] dE99c<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dE99c(); }); }
            public static double[][] dE99d<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dE99d(); }); }
            public static double[][] dE99o<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dE99o(); }); }
            public static double[][] LabJNDS<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<Yxy> ?? items.Yxy(), (pair) => { return pair.LABJNDS(); }); }
            public static double[][] dEc<T>(this IList<T> items, Geometry geometry) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dEc(geometry); }); }
            public static double[][] dEp<T>(this IList<T> items, Geometry geometry) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dEp(geometry); }); }
            public static double[][] dUCS<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dUCS(); }); }
            public static double[][] dEgp<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dEgp(); }); }
            public static double[][] dEgpE<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.dEgpE(); }); }
            public static double[][] AUDI95<T>(this IList<T> items, Geometry geometry) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.AUDI95(geometry); }); }
            /// <summary>
            /// Unlike the geometry-set overload, kH defaults to 1 here.
            /// </summary>
            public static double[][] AUDI95<T>(this IList<T> items, Geometry geometry, double kL, double ka, double kb, double kC, double kH = 1) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.AUDI95(geometry, kL, ka, kb, kC, kH); }); }
            public static double[][] AUDI2000nf<T>(this IList<T> items, LCHweights w) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.AUDI2000nf(w); }); }
            /// <summary>
            /// Norm passes the items without any conversion, so the pairs are built in the items'
            /// own space.
            /// </summary>
            public static double[][] Norm<T>(this IList<T> items) where T : Coordinate { return Compute(items, (pair) => { return pair.Norm(); }); }
            /// <summary>
            /// Gets the contrast ratios of the specifed items compared against white.
            /// </summary>
            /// <param name="items">The items to compare against white.</param>
            [Obsolete("Use ContrastRatioSikkens")]
            public static double[][] ContrastRatio<T>(this IList<T> items) where T : Coordinate { return items.ContrastRatioSikkens(); }
            /// <summary>
            /// Gets the contrast ratios of the specifed items compared against white.
            /// </summary>
            /// <param name="items">The items to compare against white.</param>
            public static double[][] ContrastRatioSikkens<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.ContrastRatioSikkens(); }); }
            public static double[][] ContrastRatioASTM<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.ContrastRatioASTM(); }); }
            public static double[][] ContrastRatioCielLab<T>(this IList<T> items) where T : Coordinate { return Compute(items as IList<XYZ> ?? items.XYZ(), (pair) => { return pair.ContrastRatioCieLab(); }); }
            #endregion
            #endregion
            #endregion
            #endregion
        }
    }
}
