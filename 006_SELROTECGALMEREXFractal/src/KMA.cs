/*
 * Predicts the reflectance of a layer of given thickness over a background from the K and S
 * spectra that the Duncan base mixes, using the Kubelka–Munk hyperbolic solution with a = 1 + K/S
 * and b = sqrt(a²−1). Reflectances are moved to the paint side with the model's Saunderson
 * objects, computed, and moved back with ApplyToAir. A null or infinite thickness is handed to the
 * KM methods. The same K and S feed analytic gradients per ingredient, a K/S inverse, layer
 * transmittance, and a Brent search for the hiding thickness. Static helpers hold the scalar
 * formulas and the reverse step from measured reflectances to K and S.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Optimizers;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Adds a finite layer thickness to the Duncan mixing. Every prediction first calls Mix to get
    /// the mixture K and S, then applies the formulas below per geometry and per wavelength
    /// position.
    /// </summary>
    public class KMA : Duncan
    {
        /// <summary>
        /// The version overload below differs only in passing the extra int through to Duncan
        /// unchanged.
        /// </summary>
        public KMA(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
            : base(instrument, saunderson, product, unit, limitsRequired, limitsPreferred)
            { } // just use base

        public KMA(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, int version, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
            : base(instrument, saunderson, product, version, unit, limitsRequired, limitsPreferred)
            { } // just use base

        /// <summary>
        /// Called only by CreateEmptyModel. It passes a literal false to the Duncan constructor and
        /// takes no limits.
        /// </summary>
        private KMA(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Units unit = Units.Gravimetric)
            : base(instrument, saunderson, product, unit, false)
        { } // just use base

        /// <summary>
        /// The new model shares the Instrument, Saunderson, Product and Unit references of this one
        /// but is built through the private constructor.
        /// </summary>
        public override Model CreateEmptyModel() { return new KMA(Instrument, Saunderson, Product, Unit); }

        protected override GeometriesBase<R> Predict(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null)
        {
            // With no ingredients the background object itself is returned as is, not a copy.
            if (ingredients.Count == 0) { return background ?? Instrument.Background; }
            Geometries<R> result = null;
            GeometriesBase<Spectrum> K, S;
            // If Mix fails, result stays null and null is returned.
            if (Mix(ingredients, concentrations, out K, out S))
            {
                // Allocates a zero-filled R for each instrument geometry over its full range, for
                // predictKMA to overwrite in place.
                result = Instrument.CreateAlike<R>();
                foreach (var pair in Instrument)
                { result[pair.Key] = new R(0, pair.Value, new double[pair.Value.Count]); }
                predictKMA(result, background ?? Instrument.Background, thickness, K, S, Saunderson);
            }
            return result;
        }

        /// <summary>
        /// Fills a caller-owned result. An empty list copies the background in; a failed mix clears
        /// the result spectra.
        /// </summary>
        protected override void Predict(Geometries<R> result, Geometries<Spectrum> K, Geometries<Spectrum> S, Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (ingredients.Count == 0)
            { foreach (var pair in background ?? Instrument.Background) { R.CopyValues(pair.Value, result[pair.Key]); } }
            else
            {
                // This overload reuses the caller's K and S buffers: Mix writes into them instead
                // of creating new spectra.
                if (Mix(ingredients, concentrations, K, S))
                { predictKMA(result, background ?? Instrument.Background, thickness, K, S, Saunderson); }
                else
                { foreach (var pair in background ?? Instrument.Background) { R.ClearValues(result[pair.Key]); } }
            }
        }

        // WARNING: K and S must not include mixture concentrations. Mix first.
        private static void predictKMA(Geometries<R> result, GeometriesBase<R> background, float? thickness, GeometriesBase<Spectrum> K, GeometriesBase<Spectrum> S, GeometriesBase<Saunderson> saunderson)
        {
            try
            {
                // All structure checks run before any value is written, so a mismatch leaves
                // result untouched.
                if (!background.Is(K) || !background.Is(S)) { throw new ArgumentException("K and S must have same structure as background."); }
                if (!background.Is(saunderson)) { throw new ArgumentException("background must have same structure as this Model."); }
                // A null thickness is treated exactly like positive infinity, and both are handed
                // to KM.predictKM.
                if (!thickness.HasValue || float.IsPositiveInfinity(thickness.Value)) // infinite thickness
                {
                    KM.predictKM(result, background, K, S, saunderson);
                    return;
                }
                // Only negative values are rejected. With thickness 0, z = 1 and the full formula
                // reduces to bg: the numerator becomes −2b·bg and the denominator −2b.
                if (thickness < 0) { throw new ArgumentOutOfRangeException("thickness", thickness, "thickness Must exceed zero."); }
                foreach (var pair in K)
                {
                    Geometry geometry = pair.Key;
                    Saunderson s = saunderson[geometry];
                    // Only the overlap of the K and S ranges is computed. The loop index is a
                    // position in that overlap and is used unchanged for the background, the
                    // Saunderson calls and result.
                    Range range = Range.MatchRanges(pair.Value.Range, S[geometry].Range);
                    double[] k = (double[])pair.Value.GetRanged(range);
                    double[] ss = (double[])S[geometry].GetRanged(range);
                    R back = background[geometry].GetRanged(range);
                    for (int wavelength = 0, count = k.Length; wavelength < count; ++wavelength)
                    {
                        // bg is the background moved to the paint side at this position; rr is the
                        // paint-side reflectance of the layer over it.
                        double bg = s.ApplyToPaint(back[wavelength], wavelength), sss = ss[wavelength], rr;
                        if (sss != 0)
                        {
                            double kk = k[wavelength];
                            // The three branches cover S and K both nonzero, pure scattering (K =
                            // 0), and pure absorption (S = 0). With both zero, the last branch
                            // returns bg unchanged.
                            if (kk != 0)
                            {
                                double a = kk / sss + 1; // a = 1 + K/S
                                // a < 1 exactly when K/S is negative, meaning K and S have
                                // opposite signs. Such values are rejected instead of producing a
                                // NaN.
                                if (a < 1) { throw new NotSupportedException("KMA would need to return imaginary reflectance due to a too negative K or S value."); }
                                // Example: K = S = 1 gives a = 2 and b ≈ 1.732. A thickness of 1
                                // then gives z = exp(−3.464) ≈ 0.031.
                                double bb = Math.Sqrt(a * a - 1), // b = sqrt(a²-1)
                                       z = Math.Exp(-2 * bb * sss * thickness.Value); // z = exp(-2bhS)
                                // As z → 0 (thick layer) this tends to a − b, e.g. 0.268 for K = S
                                // = 1, whatever the background is. At z = 1 it returns bg.
                                rr = ((a + bb) * (a - bb - bg) * z - (a + bb - bg) * (a - bb)) / ((a - bb - bg) * z - (a + bb - bg)); // R∞ = ((a+b)(a-b-Rg)z - (a+b-Rg)(a-b)) / ((a-b-Rg)z - (a+b-Rg))
                            }
                            else
                            {
                                // K = 0 closed form: with x = (bg − 1)·S·h, rr = (x − bg)/(x − 1).
                                // Example: bg = 0 and S·h = 1 give x = −1 and rr = 0.5, which
                                // equals S·h/(S·h + 1).
                                rr = (bg - 1) * sss * thickness.Value;
                                rr = (rr - bg) / (rr - 1); // R∞ = background converging to finite thickness
                            }
                        }
                        else
                        { rr = bg * Math.Exp(-2 * k[wavelength] * thickness.Value); }
                        // The value goes back through ApplyToAir and is written at the same
                        // position index as the inputs.
                        result[geometry][wavelength] = s.ApplyToAir(rr, wavelength);
                    }
                    // Every geometry written also gets its Saunderson gloss correction.
                    result[geometry].GlossCorrection = s.GlossCorrection;
                }
            }
            catch (Exception e)
            {
                // The catch turns a failure caused by a null argument into an
                // ArgumentNullException that wraps the original; any other failure is rethrown.
                if (background == null) { throw new ArgumentNullException("background", e); }
                if (K == null) { throw new ArgumentNullException("K", e); }
                if (S == null) { throw new ArgumentNullException("S", e); }
                if (saunderson == null) { throw new ArgumentNullException("saunderson", e); }
                throw e; // multiple ArgumentExceptions may have to be thrown
            }
        }

        protected override double Predict(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, double? background = null, float? thickness = null)
        {
            // An explicit background wins. Otherwise the instrument background at this geometry
            // and index is used, or null when the instrument has none.
            double? bg = background ?? (Instrument.Background == null ? null : (double?)Instrument.Background[geometry][wavelength]);
            double result;
            try
            {
                // With no ingredients the result is the background, or NaN when there is none.
                if (ingredients.Count == 0) { result = bg ?? double.NaN; }
                else
                {
                    // From here on a missing background counts as 0, a black substrate.
                    double bgNotNull = bg ?? 0;
                    double total, bulk;
                    // Scalar Mix yields total and bulk, which are passed in the K and S positions
                    // of the reflectance formulas.
                    if (Mix(ingredients, concentrations, geometry, wavelength, out total, out bulk))
                    {
                        if (!thickness.HasValue || float.IsPositiveInfinity(thickness.Value)) // infinite thickness
                        { result = KM.predictReflectance(bgNotNull, total, bulk, Saunderson[geometry], wavelength); }
                        else
                        {
                            if (thickness < 0) { throw new ArgumentOutOfRangeException("thickness", thickness, "thickness Must exceed zero."); }
                            // PredictReflectance works on the paint side. The background is
                            // converted before the call and the result after it, the same order
                            // predictKMA uses.
                            double bginf = PredictReflectance(Saunderson[geometry].ApplyToPaint(bgNotNull, wavelength), thickness.Value, total, bulk);
                            result = Saunderson[geometry].ApplyToAir(bginf, wavelength);
                        }
                    }
                    else { result = double.NaN; }
                }
            }
            catch (Exception e)
            {
                // Geometry and index are only validated once something has failed. A bad one
                // becomes an ArgumentException, and the original exception is then not kept as the
                // inner exception.
                if (!Instrument.ContainsKey(geometry)) { throw new ArgumentException("Geometry is not supported by this.Instrument.", "geometry"); }
                if (wavelength < 0 || Instrument.GetRange().Count <= wavelength) { throw new ArgumentException("Wavelength is not supported by this.Instrument.", "wavelength"); }
                throw e;
            }
            return result;
        }

        /// <summary>
        /// Scalar form of the predictKMA loop body, without Saunderson conversion. Rg is a
        /// paint-side background and h is thickness.
        /// </summary>
        public static double PredictReflectance(double Rg, double thickness, double K, double S)
        {
            double result;
            if (S != 0)
            {
                if (K != 0)
                {
                    double a = K / S + 1, // a = 1 + K/S
                    b = Math.Sqrt(a * a - 1), // b = sqrt(a²-1)
                    z = Math.Exp(-2 * b * S * thickness); // z = exp(-2bhS)
                    result = ((a + b) * (a - b - Rg) * z - (a + b - Rg) * (a - b)) / ((a - b - Rg) * z - (a + b - Rg)); // R∞ = ((a+b)(a-b-Rg)z - (a+b-Rg)(a-b)) / ((a-b-Rg)z - (a+b-Rg))
                }
                else
                {
                    // K = 0 with infinite thickness is special-cased to 1: the general expression
                    // would divide two infinities there and give NaN.
                    if (double.IsInfinity(thickness)) { result = 1; }
                    else
                    {
                        result = (Rg - 1) * S * thickness;
                        result = (result - Rg) / (result - 1);
                    } // R∞ = background converging to finite thickness
                }
            }
            else { result = Rg * Math.Exp(-2 * K * thickness); }
            return result;
        }

        /// <summary>
        /// Reflectance and transmittance of a free layer with no background. Example: K = S = h = 1
        /// gives b·S·h ≈ 1.732, sinh ≈ 2.738, cosh ≈ 2.915, q ≈ 0.0950, so R ≈ 0.260 and T ≈ 0.165.
        /// </summary>
        public static void PredictTransmittance(double thickness, double K, double S, out double R, out double T)
        {
            if (S != 0 && K != 0)
            {
                double a = K / S + 1, // a = 1 + K/S
                    b = Math.Sqrt(a * a - 1), // b = sqrt(a²-1)
                    bSh = b * S * thickness,
                    sh = Math.Sinh(bSh),
                    q = 1 / (a * sh + b * Math.Cosh(bSh));
                R = sh * q;
                T = b* q; // T = b / (a*sh(bSh) + b*ch(bSh))
            }
            else
            {
                // K or S = 0
                // S: R = S*h/(S*h+1)
                // K: T = exp(-K*h)
                T = K == 0 ? 1 / (1 + S * thickness) : Math.Exp(-K * thickness);
                // For K = 0 the layer only scatters, so R + T = 1. For S = 0 nothing is reflected
                // and T is the single-pass exp(−Kh), unlike the double-pass exp(−2Kh) used for
                // reflectance. With both zero, T = 1 and R = 0.
                if (K == 0)
                {
                    R = S * thickness;
                    R = R / (R + 1);
                }
                else { R = 0; }
            }
        }

        protected override SortedList<string, GeometriesBase<Spectrum>> PredictGradient(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null)
        {
            // With no ingredients an empty list is returned, not null; null only comes from a
            // failed Mix.
            return ingredients.Count == 0 ? new SortedList<string, GeometriesBase<Spectrum>>() : predictKMAgradient(ingredients, concentrations, background ?? Instrument.Background, thickness);
        }

        /// <summary>
        /// Returns, for each ingredient name, per-geometry spectra of
        /// d(reflectance)/d(concentration). It uses that ingredient's own K and S spectra
        /// (this[name]) as the derivatives of the mixture K and S.
        /// </summary>
        private SortedList<string, GeometriesBase<Spectrum>> predictKMAgradient(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background, float? thickness)
        {
            // Input Pre/Postconditions
            try
            {
                // insure structure matching
                if (ingredients.Count != concentrations.Length) { throw new ArgumentException("Ingredients and concentrations must have equal count."); }
                if (ingredients.Product != Product) { throw new ArgumentException("ingredients.Product must match this.Product"); }
                if (!Supports(ingredients)) { throw new ArgumentException("ingredients Must be supported by this model."); }
                if (!background.Is(Instrument)) { throw new ArgumentException("background must have same structure as this.Instrument"); }
                // A null thickness becomes +∞, so z is 0 at every position and the dZ guard below
                // keeps the derivative finite.
                if (!thickness.HasValue) { thickness = float.PositiveInfinity; }

                // step 1: get absorption, scattering, and surface gloss factor for each spectrum
                Geometries<Spectrum> K = Instrument.CreateAlike<Spectrum>(), S = Instrument.CreateAlike<Spectrum>();
                foreach (var pair in Instrument)
                {
                    Spectrum spectrum;
                    S[pair.Key] = spectrum = new Spectrum(pair.Value, new double[pair.Value.Count]);
                    K[pair.Key] = (Spectrum)spectrum.Clone();
                }
                // A failed mix returns null rather than throwing.
                if (!Mix(ingredients, concentrations, K, S)) { return null; }

                // step 2: apply to air and caluclate
                Geometries<double[]> a = new Geometries<double[]>(), b = new Geometries<double[]>(), z = new Geometries<double[]>(), PaintMedium = new Geometries<double[]>(), Num = new Geometries<double[]>(), Denom = new Geometries<double[]>();
                Geometries<Spectrum> DeltaPaintRefl = new Geometries<Spectrum>();
                Geometries<Range> ranges = new Geometries<Range>();
                foreach (var pair in K)
                {
                    Geometry geometry = pair.Key;
                    Range r = Range.MatchRanges(pair.Value.Range, S[geometry].Range);
                    ranges.Add(geometry, r);
                    // back holds the background after Saunderson.Apply and serves as Rg in every
                    // formula below.
                    double[] k = (double[])pair.Value.GetRanged(r), s = (double[])S[geometry].GetRanged(r), back = (double[])Saunderson[geometry].Apply(background[geometry].GetRanged(r)),
                             A = new double[k.Length], B = new double[k.Length], Z = new double[k.Length], rg = new double[k.Length], num = new double[k.Length], denom = new double[k.Length];
                    for (int wavelength = 0; wavelength < A.Length; wavelength++)
                    {
                        double sWavelength;
                        // Where S is 0, rg is 0 for any nonzero K and equals the background when K
                        // is also 0. A, B, Z, num and denom stay 0 at that position.
                        if ((sWavelength = s[wavelength]) != 0)
                        {
                            // Same a, b, z and reflectance as predictKMA. The intermediates are
                            // kept per geometry because step 3 needs them for every ingredient.
                            double aWavelength = A[wavelength] = k[wavelength] / sWavelength + 1, bWavelength = B[wavelength] = Math.Sqrt(A[wavelength] * A[wavelength] - 1), zWavelength = Z[wavelength] = Math.Exp(-2 * B[wavelength] * sWavelength * thickness.Value);
                            num[wavelength] = (aWavelength + bWavelength) * (aWavelength - bWavelength - back[wavelength]) * zWavelength - (aWavelength + bWavelength - back[wavelength]) * (aWavelength - bWavelength);
                            denom[wavelength] = (aWavelength - bWavelength - back[wavelength]) * zWavelength - (aWavelength + bWavelength - back[wavelength]);
                            rg[wavelength] = num[wavelength] / denom[wavelength];
                        }
                        else { rg[wavelength] = k[wavelength] != 0 ? 0 : back[wavelength]; }
                    }
                    a.Add(geometry, A);
                    b.Add(geometry, B);
                    z.Add(geometry, Z);
                    PaintMedium.Add(geometry, back);
                    Num.Add(geometry, num);
                    Denom.Add(geometry, denom);
                    DeltaPaintRefl.Add(geometry, Saunderson[geometry].Derivative(new Spectrum(r, rg))); // inversely related to gloss factor --^ the more gloss the less deltaR
                }

                // step 3: derivative of K Model and its constituents
                SortedList<string, GeometriesBase<Spectrum>> result = new SortedList<string, GeometriesBase<Spectrum>>(ingredients.Count, StringComparer.Ordinal);
                foreach (string name in ingredients.GetIngredients())
                {
                    Geometries<Spectrum> DeltaReflectance = new Geometries<Spectrum>(K.Count);
                    // Only geometries present in both K and S get a gradient.
                    foreach (Geometry geometry in K.GetMatching(S))
                    {
                        double[] greenRG = PaintMedium[geometry], // Rg = gloss-scattering corrected background
                            concentrationS = (double[])this[name].S[geometry], concentrationK = (double[])this[name].K[geometry],
                            mixS = (double[])S[geometry], mixK = (double[])K[geometry], // double[] needs casting
                            A = a[geometry], B = b[geometry], Z = z[geometry], N = Num[geometry], L = Denom[geometry], DeltaL = new double[greenRG.Length];
                        for (int wavelength = 0; wavelength < DeltaL.Length; wavelength++)
                        {
                            double dK = concentrationK[wavelength], dS = concentrationS[wavelength], rgWavelength = greenRG[wavelength],
                                aWavelength = A[wavelength], bWavelength = B[wavelength], zWavelength = Z[wavelength], sWavelength = mixS[wavelength],
                                dA = dK / sWavelength - mixK[wavelength] * dS / (sWavelength * sWavelength), // derivative of a = 1 + K/S
                                dB = aWavelength * dA / bWavelength,
                                dZ = zWavelength == 0 ? 0 : zWavelength * (dA * -2 * aWavelength * sWavelength * thickness.Value / bWavelength - 2 * bWavelength * dS * thickness.Value),
                                dNum = (dA + dB) * (aWavelength - bWavelength - rgWavelength) * zWavelength + (aWavelength + bWavelength) * (dA - dB) * zWavelength + (aWavelength + bWavelength) * (aWavelength - bWavelength - rgWavelength) * dZ - ((dA + dB) * (aWavelength - bWavelength) + (aWavelength + bWavelength - rgWavelength) * (dA - dB)),
                                dDenom = (dA - dB) * zWavelength + (aWavelength - bWavelength - rgWavelength) * dZ - (dA + dB);
                            // Quotient rule: d(N/L) = dN/L − N·dL/L², giving the paint-side
                            // derivative.
                            DeltaL[wavelength] = dNum / L[wavelength] - N[wavelength] * dDenom / (L[wavelength] * L[wavelength]);
                        }
                        DeltaReflectance.Add(geometry, new Spectrum(ranges[geometry], DeltaL));
                        // Chain rule: the Saunderson derivative at the paint-side reflectance
                        // carries the derivative over to the air side.
                        DeltaReflectance[geometry].Multiply(DeltaPaintRefl[geometry]);
                    }
                    result.Add(name, DeltaReflectance);
                }
                return result;
            }
            catch (Exception e)
            {
                if (ingredients == null) { throw new ArgumentNullException("ingredients", e); }
                if (background == null) { throw new ArgumentNullException("background", e); }
                throw e; // multiple ArgumentExceptions may have to be thrown
            }
        }

        protected override SortedList<string, double> PredictGradient(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, GeometriesBase<R> background = null, float? thickness = null)
        {
            // Single-point counterpart of the spectral gradient, with the same empty-list and null
            // conventions.
            return ingredients.Count == 0 ? new SortedList<string, double>() : predictKMAgradient(ingredients, concentrations, geometry, wavelength, background ?? Instrument.Background, thickness);
        }

        private SortedList<string, double> predictKMAgradient(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, GeometriesBase<R> background, float? thickness)
        {
            // Input Pre/Postconditions
            try
            {
                // insure structure matching
                if (ingredients.Count != concentrations.Length) { throw new ArgumentException("Ingredients and concentrations must have equal count."); }
                if (ingredients.Product != Product) { throw new ArgumentException("ingredients.Product must match this.Product"); }
                if (!Supports(ingredients)) { throw new ArgumentException("ingredients Must be supported by this model."); }
                if (!background.Is(Instrument)) { throw new ArgumentException("background must have same structure as this.Instrument"); }
                if (!thickness.HasValue) { thickness = float.PositiveInfinity; }

                // step 1: get absorption, scattering, and surface gloss factor for each spectrum
                double K, S;
                // Scalar Mix yields mixture K and S directly here.
                if (!Mix(ingredients, concentrations, geometry, wavelength, out K, out S)) { return null; }

                // step 2: apply to air and caluclate
                double Rg = Saunderson[geometry].ApplyToPaint(background[geometry][wavelength], wavelength); // gloss-scattering corrected background
                double a = 0, b = 0, z = 0, num = 0, denom = 0, paintReflectance;
                // Unlike the spectral version, the test is S > 0, so a negative S also takes the
                // else branch. There a, b, z, num and denom all stay 0.
                if (S > 0)
                {
                    a = K / S + 1; // a = 1 + K/S
                    b = Math.Sqrt(a * a - 1); // b = sqrt(a²-1)
                    z = Math.Exp(-2 * b * S * thickness.Value);
                    num = (a + b) * (a - b - Rg) * z - (a + b - Rg) * (a - b);
                    denom = (a - b - Rg) * z - (a + b - Rg);
                    paintReflectance = num / denom;
                }
                else { paintReflectance = K != 0 ? 0 : Rg; }
                // deltaR is the Saunderson factor applied to every ingredient's paint-side
                // derivative below.
                double deltaR = Saunderson[geometry].DerivativeToAir(paintReflectance, wavelength);

                // Parameter Values
                SortedList<string, double> gradient = new SortedList<string, double>(ingredients.Count);
                foreach (string name in ingredients.GetIngredients())
                {
                    // Same derivative chain as the spectral method, with the ingredient's own K
                    // and S at this point used as dK and dS.
                    double dK = this[name].K[geometry][wavelength],
                           dS = this[name].S[geometry][wavelength],
                           dA = dK / S - K * dS / (S * S), // derivative of a = 1 + K/S
                           dB = a * dA / b,
                           dZ = z == 0 ? 0 : z * (dA * -2 * a * S * thickness.Value / b - 2 * b * dS * thickness.Value),
                           dNum = (dA + dB) * (a - b - Rg) * z + (a + b) * (dA - dB) * z + (a + b) * (a - b - Rg) * dZ - ((dA + dB) * (a - b) + (a + b - Rg) * (dA - dB)),
                           dDenom = (dA - dB) * z + (a - b - Rg) * dZ - (dA + dB);
                    // Quotient rule on num/denom, then multiplied by deltaR to reach the air side.
                    double deltaR_C = (dNum / denom - num * dDenom / (denom * denom)) * deltaR;
                    gradient.Add(name, deltaR_C);
                }
                return gradient;
            }
            catch (Exception e)
            {
                // Checks run in the same order as in the scalar Predict, so a bad geometry or
                // index is reported before a null argument.
                if (!Instrument.ContainsKey(geometry)) { throw new ArgumentException("Geometry is not supported by this.Instrument.", "geometry"); }
                if (wavelength < 0 || Instrument.GetRange().Count <= wavelength) { throw new ArgumentException("Wavelength is not supported by this.Instrument.", "wavelength"); }
                if (ingredients == null) { throw new ArgumentNullException("ingredients", e); }
                if (background == null) { throw new ArgumentNullException("background", e); }
                throw e; // multiple ArgumentExceptions may have to be thrown
            }
        }

        #region reverse engineering

        // preconditions are Background, thickness and gloss are valid
        public override bool CanPredictInverse { get { return true; } } // requires virtual and override

        // CAUTION: Assumes that these are perfectly diffuse and perfectly opaque
        public override GeometriesBase<Spectrum> PredictInverse(GeometriesBase<R> reflectance, GeometriesBase<R> background = null)
        {
            try
            {
                Geometries<Spectrum> result = new Geometries<Spectrum>(reflectance.Count);
                foreach (var pair in reflectance)
                {
                    // Each reflectance goes through Saunderson.Apply and is then replaced by the
                    // K/S value it would have as an infinitely thick layer.
                    Spectrum spectrum = Saunderson[pair.Key].Apply(pair.Value); double[] value = new double[spectrum.Range.Count];
                    for (int i = 0; i < value.Length; i++)
                    {
                        // K/S = (1 − R)²/(2R). Example: R = 0.5 gives 0.25. R = 1 gives 0. R = 0
                        // would divide by zero, so it gets 0.5 instead.
                        double Rg; if ((Rg = spectrum[i]) != 0) { value[i] = (1 - Rg) * (1 - Rg) / (2 * Rg); }
                        else { value[i] = 0.5; } // Maximum Scattering
                    }
                    result.Add(pair.Key, new Spectrum(spectrum.Range, value));
                }
                return result;
            }
            catch (Exception exception)
            {
                if (reflectance == null) { throw new ArgumentNullException("reflectance", exception); }
                throw exception;
            }
        }

        #endregion reverse engineering

        #region pseudo

        public override bool CanCreatePseudoSubset { get { return true; } } // requires virtual and override
        /// <summary>
        /// Delegates to the Duncan helper; only prefix, samples and background are passed on.
        /// </summary>
        public override Model CreatePseudoSubset(string prefix, IEnumerable<KeyValuePair<Mixture, GeometriesBase<R>>> samples, GeometriesBase<R> background = null, float? thickness = null)
        { return CreateDuncanPseudoSubset(prefix, samples, background); }

        #endregion pseudo

        #region complementary mixing

        // preconditions are s.A. and "thickness" is valid, i.e. not NaN and > 0 just use background := 0 and/or reflectance := 1
        public override bool CanPredictTransmittance { get { return true; } } // requires virtual and override

        public override GeometriesBase<Spectrum> PredictTransmittance(Mixture mixture, float? thickness = null)
        {
            try
            {
                // Only negative thickness is rejected; zero is accepted and gives T = 1 through
                // the formulas below.
                if (thickness is float && (float)thickness < 0) { throw new ArgumentOutOfRangeException("thickness", thickness, "thickness Must be positive."); }
                // This tests the model's own Ingredients, not the mixture's. An empty model
                // reports full transmittance everywhere.
                if (Ingredients.Count == 0) { return Instrument.CreateAlike(Spectrum.CreateConstant(Instrument.GetRange(), 1.0)); }
                if (!thickness.HasValue || float.IsPositiveInfinity((float)thickness)) // infinite thickness
                { return Instrument.CreateAlike(Spectrum.CreateConstant(Instrument.GetRange(), 0.0)); }
                // M receives the mixture K (absorption), and S the scattering.
                var M = Instrument.CreateAlike<Spectrum>();
                var S = Instrument.CreateAlike<Spectrum>();
                foreach (var pair in Instrument)
                {
                    Spectrum spectrum;
                    S[pair.Key] = spectrum = new Spectrum(pair.Value, new double[pair.Value.Count]);
                    M[pair.Key] = (Spectrum)spectrum.Clone();
                }
                // A failed mix returns null.
                if (!Mix(mixture.Ingredients, mixture.Values, M, S)) { return null; }
                var R = new Geometries<Spectrum>();
                foreach (var pair in M)
                {
                    Geometry key = pair.Key;
                    Range range = Range.MatchRanges(pair.Value.Range, S[key].Range);
                    double[] m = (double[])pair.Value.GetRanged(range), s = (double[])S[key].GetRanged(range), r = new double[m.Length];
                    for (int i = 0; i < r.Length; i++)
                    {
                        double back = m[i], sss = s[i];
                        if (sss != 0 && back != 0)
                        {
                            double a = back / sss + 1, // a = 1 + K/S
                                   b = Math.Sqrt(a * a - 1), // b = sqrt(a²-1)
                                   sh = -b * sss * (float)thickness, shsh = Math.Exp(sh);
                            // With x = b·S·h this is 2b·e^(−x)/((a+b) − (a−b)e^(−2x)), which is
                            // algebraically the same as b/(a·sinh x + b·cosh x) in the static
                            // PredictTransmittance.
                            r[i] = (2 * b * shsh) / (a + b - (a - b) * shsh * shsh);
                        }
                        else { r[i] = back == 0 ? 1 / (1 + sss * (float)thickness) : Math.Exp(-back * (float)thickness); }
                    }
                    R.Add(key, new Spectrum(range, r));
                }
                return R;
            }
            catch (Exception exception)
            {
                if (mixture == null) { throw new ArgumentNullException("mixture", exception); }
                throw exception;
            }
        }

        protected KMA(DecodeContext context) : base(context) { } // uses Duncan(context)
        public static new KMA Decode(DecodeContext context)
        {
            // A negative id means the object is stored inline and is decoded from the context.
            // Otherwise the id is looked up in the context and cast to KMA.
            try { int id = context.ReadInt32(); return id < 0 ? new KMA(context) : (KMA)context[id]; }
            catch (Exception e) { if (context == null) { throw new ArgumentNullException("context", e); } throw e; }
        }

        #endregion

        #region inverse mixing

        // preconditions are Background, criterion and initialization values are valid
        public override bool CanPredictHidingThickness { get { return true; } } // requires virtual and override

        public override double PredictHidingThickness(Mixture mixture, Func<GeometriesBase<R>, GeometriesBase<R>, double> error, Limit limit, HidingCriterion criterion, double target = 1, TimeSpan? timeout = null)
        {
            try
            {
                // A target of 0 or an empty mixture short-cuts to +∞ before any mixing.
                if (target < 0) { throw new ArgumentOutOfRangeException("target", target, "target must be positive"); }
                if (target == 0 || mixture.Count == 0) { return double.PositiveInfinity; }
                var K = Instrument.CreateAlike<Spectrum>();
                var S = Instrument.CreateAlike<Spectrum>();
                foreach (var pair in Instrument)
                {
                    Spectrum spectrum;
                    S[pair.Key] = spectrum = new Spectrum(pair.Value, new double[pair.Value.Count]);
                    K[pair.Key] = (Spectrum)spectrum.Clone();
                }
                // K and S are mixed once and captured by the objective below, so each Brent step
                // only reruns predictKMA.
                if (Mix(mixture.Ingredients, mixture.Values, K, S))
                {
                    // back and white are built from a zeroed R through its + operator with 0.0 and
                    // 1.0. inf holds that zeroed R itself, and the two "over" buffers hold clones
                    // that predictKMA overwrites on each call.
                    var back = Instrument.CreateAlike<R>();
                    var white = Instrument.CreateAlike<R>();
                    var inf = Instrument.CreateAlike<R>();
                    var overBlack = Instrument.CreateAlike<R>();
                    var overWhite = Instrument.CreateAlike<R>();
                    foreach (var pair in Instrument)
                    {
                        var r = new R(0, pair.Value, new double[pair.Value.Count]);
                        back[pair.Key] = r + 0.0;
                        white[pair.Key] = r + 1.0;
                        inf[pair.Key] = r;
                        overBlack[pair.Key] = (R)r.Clone();
                        overWhite[pair.Key] = (R)r.Clone();
                    }
                    Minimum<double, double> solution = Brent.Minimize(
                                 20,
                                 null,
                                 delegate(double x)
                                 {
                                     // Only the two predictions that the criterion compares are
                                     // computed. The infinite one passes a null thickness and so
                                     // does not depend on x.
                                     if (criterion != HidingCriterion.WhiteAndInfinite) { predictKMA(overBlack, back, (float)x, K, S, Saunderson); }
                                     if (criterion != HidingCriterion.BlackAndInfinite) { predictKMA(overWhite, white, (float)x, K, S, Saunderson); }
                                     if (criterion != HidingCriterion.BlackAndWhite) { predictKMA(inf, Instrument.Background, null, K, S, Saunderson); }
                                     // A criterion outside the three compared cases yields +∞ as
                                     // the error, so the objective becomes +∞ for every x.
                                     double err = (criterion == HidingCriterion.WhiteAndInfinite ? error(overWhite, inf) :
                                                  (criterion == HidingCriterion.BlackAndInfinite ? error(overBlack, inf) :
                                                  (criterion == HidingCriterion.BlackAndWhite ? error(overWhite, overBlack) : double.PositiveInfinity)));
                                     // Squaring makes the minimum lie where the chosen error
                                     // equals target.
                                     return (target - err) * (target - err); // quadratic
                                 },
                                 1e-9, limit, timeout, null);
                    // x is the thickness at the minimum; it is returned only when the solver's
                    // Info reports Okay, otherwise NaN.
                    return solution.Info.Okay() ? solution.X : double.NaN;
                }
                return double.NaN;
            }
            catch (Exception e)
            {
                if (mixture == null) { throw new ArgumentNullException("mixture", e); }
                if (error == null) { throw new ArgumentNullException("error", e); }
                throw e;
            }
        }

        #endregion inverse mixing

        #region KMA2

        #region Include Gamma Constant
        public static void Calculate2Constants(double Rh, double R, double Rg, double thickness, out double K, out double S)
        // Rh = hiding power, R = measured thin-film reflectance, Rg = R0 = Rinf = group refl., thickness = spreading rate g/m²
        // returns parameters for physical ink thickness model, if R is specular subtract Rs from it prior to calling this function and add it after return
        {
            if (Rh <= 0)
            {
                // With no scattering, inverts R = Rg·exp(−2Kh). Example: Rg = 0.8, R = 0.4, h = 1
                // gives K = 0.5·ln 2 ≈ 0.347.
                S = 0; K = 0.5 * Math.Log(1.0 * Rg / R) / thickness;
            }
            else if (Rh >= 1) { S = -(Rg - R) / ((R - 1) * (Rg - 1) * thickness); K = 0; }
            else
            {
                // Equal reflectances mean the layer changes nothing, so both constants are 0.
                if (R == Rg) { S = K = 0; }
                else
                {
                    // gamma is the K/S ratio of an infinitely thick layer with reflectance Rh, the
                    // same expression PredictInverse uses. K is then fixed as gamma·S.
                    double gamma = (1 - Rh) * (1 - Rh) / (2 * Rh);
                    S = Math.Log((1.0 - R * Rh) * (Rh - Rg) / ((1.0 - Rg * Rh) * (Rh - R))) * Rh / (thickness * (1 - Rh * Rh));
                    K = gamma * S;
                }
            }
        }
        #endregion Include Gamma Constant

        #region Don't Include Gamma Constant
        public static void Calculate2Constants(double Rb, double Rw, double thickness, out double K, out double S)
        // Rb = R (Black), Rw = R∞ (over White), thickness = spreading rate g/m²
        // returns parameters for physical ink thickness model, if R is specular subtract Rs from it prior to calling this function and add it after return
        {
            // Zero reflectance over black means no scattering, so K follows from Rw = exp(−2Kh).
            if (Rb <= 0)
            { S = 0; K = -0.5 * Math.Log(Rw) / thickness; }
            else if (Rw >= 1) { S = Rb / (thickness - Rb * thickness); K = 0; } // HidingPower := 1
            else
            {
                // a comes from the two reflectances, and b = sqrt(a² − 1) as in the forward
                // formulas. r = arcoth(z)/b is S·h, so S = r/h, and K = S(a − 1) follows from a =
                // 1 + K/S.
                double a = 0.5 * (Rw + (Rb - Rw + 1) / Rb),
                    b = Math.Sqrt(a * a - 1),
                    z = (b * b - (a - Rw) * (a - 1)) / (b * (1 - Rw)),
                    r = 0.5 * Math.Log((z + 1) / (z - 1)) / b;
                S = r / thickness;
                K = S * (a - 1);
            }
        }
        #endregion Don't Include Gamma Constant

        #endregion KMA2
    }
}
