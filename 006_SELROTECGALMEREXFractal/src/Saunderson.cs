/*
 * Converts spectra between a paint's internal reflectance and the reflectance an instrument
 * measures, using Saunderson's surface-correction model. Its parameters are α, k1, k2, Fθ and Fφ,
 * held as spectra over one shared wavelength Range, plus a scalar gloss value. They are either
 * given directly or derived from a measuring Geometry and a refractive index n, using Fresnel
 * reflectance at Snell's-law refraction angles. Apply and the ApplyTo methods run the model
 * forward and in reverse, and the Derivative methods give the slope of each direction. Decode and
 * Encode read and write the parameters as a versioned, per-wavelength stream.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    ///     Contains Saunderson correction parameters for paints and inks.
    /// </summary>
    public struct Saunderson : IStreamable
    {
        /// <summary>
        ///     The fraction of surface reflection to apply in color prediction (1 for all, 0 for none,
        ///     or something else for misaligned instruments).
        /// </summary>
        [Description(
             "The fraction of surface reflection to apply in color prediction (1 for all, 0 for none, or something else for misaligned instruments)."),
         DisplayName("α")]
        public Spectrum Alpha { get; private set; }

        /// <summary>
        ///     The fraction of incident light that is reflected by the air-paint interface.
        /// </summary>
        [Description("The fraction of incident light that is reflected by the air-paint interface."),
         DisplayName("k1")]
        public Spectrum K1 { get; private set; }

        /// <summary>
        /// Cached 1 − k1, the transmitted part of K1, set in every constructor alongside K1 so the
        /// Apply methods need not recompute it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Spectrum ti;

        /// <summary>
        ///     The fraction of reflected light that is reflected back inward by the paint-air interface.
        /// </summary>
        [Description("The fraction of reflected light that is reflected back inward by the paint-air interface."),
         DisplayName("k2")]
        public Spectrum K2 { get; private set; }

        /// <summary>
        /// Cached 1 − k2, set alongside K2 in every constructor.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Spectrum tu;

        /// <summary>
        ///     Correction factor for refraction at the air-paint interface.
        /// </summary>
        [Description("Correction factor for refraction at the air-paint interface."), DisplayName("Fθ")]
        public Spectrum FTheta { get; private set; }

        /// <summary>
        ///     Correction factor for the amount of light that is caught by the detector (2π for non-diffuse
        ///     sphere; 1 for a diffuse sphere).
        /// </summary>
        [Description(
             "Correction factor for the amount of light that is caught by the detector (2π for non-diffuse sphere; 1 for a diffuse sphere)."
             ), DisplayName("Fφ")]
        public Spectrum FPhi { get; private set; }

        /// <summary>
        ///     Gloss correction for calculations, applicable to the paint/air interface.
        /// </summary>
        [Description("Gloss correction for calculations, applicable to the paint/air interface."),
         DisplayName("Gloss correction")]
        public double GlossCorrection { get; private set; }

        /// <summary>
        ///     Wavelength range for these Saunderson parameters.
        /// </summary>
        [Description("Wavelength range for these Saunderson parameters.")]
        public Range Range => Alpha.Range;

        /// <summary>
        /// Every spectrum must share alpha's Range, because Range reports only Alpha.Range and
        /// Apply indexes all five spectra by the same position.
        /// </summary>
        public Saunderson(Spectrum alpha, Spectrum k1, Spectrum k2,
            Spectrum fTheta, Spectrum fPhi, double glossCorrection)
            : this()
        {
            if (alpha.Range != k1.Range)
            {
                throw new ArgumentException("Alpha and k1 have different wavelength Ranges.", nameof(k1));
            }
            if (alpha.Range != k2.Range)
            {
                throw new ArgumentException("Alpha and k2 have different wavelength Ranges.", nameof(k2));
            }
            if (alpha.Range != fTheta.Range)
            {
                throw new ArgumentException("Alpha and fTheta have different wavelength Ranges.", nameof(fTheta));
            }
            if (alpha.Range != fPhi.Range)
            {
                throw new ArgumentException("Alpha and fPhi have different wavelength Ranges.", nameof(fPhi));
            }

            Alpha = alpha;
            K1 = k1;
            ti = 1 - k1;
            K2 = k2;
            tu = 1 - k2;
            FTheta = fTheta;
            FPhi = fPhi;
            GlossCorrection = glossCorrection;
        }

        /// <summary>
        /// Builds constant spectra over range from a single refractive index. Alpha is 1 when the
        /// geometry includes gloss and 0 otherwise, so surface reflection is then left out of
        /// predictions.
        /// </summary>
        public Saunderson(Geometry geometry, Range range, double n, double glossCorrection)
            : this()
        {
            double fPhi, fTheta, k1, k2;
            computeSaunderson(geometry, n, out fPhi, out fTheta, out k1, out k2);

            Alpha = Spectrum.CreateConstant(range, geometry.GlossIncluded ? 1 : 0);
            K1 = Spectrum.CreateConstant(range, k1);
            ti = 1 - K1;
            K2 = Spectrum.CreateConstant(range, k2);
            tu = 1 - K2;
            FTheta = Spectrum.CreateConstant(range, fTheta);
            FPhi = Spectrum.CreateConstant(range, fPhi);
            GlossCorrection = glossCorrection;
        }

        /// <summary>
        /// Spectral variant: each wavelength of n yields its own Fθ, k1 and k2, and Alpha is a
        /// constant over n.Range.
        /// </summary>
        public Saunderson(Geometry geometry, Spectrum n, double glossCorrection)
            : this()
        {
            Spectrum fPhi;
            Spectrum fTheta;
            Spectrum k1;
            Spectrum k2;
            computeSaunderson(geometry, n, out fPhi, out fTheta, out k1, out k2);

            Alpha = Spectrum.CreateConstant(n.Range, geometry.GlossIncluded ? 1 : 0);
            K1 = k1;
            ti = 1 - k1;
            K2 = k2;
            tu = 1 - k2;
            FTheta = fTheta;
            FPhi = fPhi;
            GlossCorrection = glossCorrection;
        }

        /// <summary>
        /// Under diffuse illumination this returns 0.04. Otherwise it takes the refraction angle
        /// from Snell's law, asin(sin θout / n), and returns the averaged Fresnel reflectance at
        /// that pair of angles.
        /// </summary>
        public static double ComputeGloss(Geometry geometry, double n)
        {
            if (geometry.DiffuseIllumination)
            {
                return 0.04;
            }
            var angOut = geometry.AngleOut * (Math.PI / 180);
            var sinT2 = Math.Sin(angOut);
            var ti = Math.Asin(sinT2 / n);
            return Refraction(n, angOut, ti);
        }

        /// <summary>
        /// Diffuse illumination uses the fixed constants below. Otherwise geometry angles are
        /// converted from degrees to radians and the transmitted angles come from Snell's law for
        /// each direction.
        /// </summary>
        private static void computeSaunderson(Geometry geometry, double n, out double fPhi, out double fTheta, out double k1, out double k2)
        {
            if (geometry.DiffuseIllumination)
            {
                k1 = 0.04;
                k2 = 0.49;
                fPhi = 1;
                fTheta = 1;
                return;
            }

            fPhi = 2 * Math.PI;
            var angOut = geometry.AngleOut * (Math.PI / 180);
            var angIn = geometry.AngleIn * (Math.PI / 180);
            var sinA = Math.Sin(angOut);
            var sinB = Math.Sin(angIn);
            var angT = Math.Asin(sinA / n);
            var angI = Math.Asin(sinB / n);

            // Shifting by π negates the cosine, so fTheta becomes 1 / (1 + cosI / cos(asin(sinA /
            // n))). In Refraction the shift leaves both squared ratios unchanged, because tan has
            // period π and the sine ratio only changes sign.
            angT = angT - Math.PI;
            var cosI = Math.Cos(angI);
            var cosT = Math.Cos(angT);
            fTheta = 1 / (1 - cosI / cosT);
            k1 = Refraction(n, angOut, angT);
            k2 = Refraction(n, angIn, angI);
        }

        /// <summary>
        /// Same computation as the scalar overload, repeated per index of n, so Fθ, k1 and k2 vary
        /// with wavelength while Fφ stays constant.
        /// </summary>
        private static void computeSaunderson(Geometry geometry, Spectrum n, out Spectrum fPhi, out Spectrum fTheta,
            out Spectrum k1, out Spectrum k2)
        {
            if (geometry.DiffuseIllumination)
            {
                k1 = Spectrum.CreateConstant(n.Range, 0.04);
                k2 = Spectrum.CreateConstant(n.Range, 0.49);
                fPhi = Spectrum.CreateConstant(n.Range, 1);
                fTheta = Spectrum.CreateConstant(n.Range, 1);
                return;
            }
            fPhi = Spectrum.CreateConstant(n.Range, 2 * Math.PI);
            var angOut = geometry.AngleOut * (Math.PI / 180);
            var angIn = geometry.AngleIn * (Math.PI / 180);
            var sinA = Math.Sin(angOut);
            var sinB = Math.Sin(angIn);

            var length = n.Range.Count;
            var v0 = new double[length];
            var v1 = new double[length];
            var v2 = new double[length];
            for (var index = 0; index < length; index++)
            {
                var angT = Math.Asin(sinA / n[index]);
                var angI = Math.Asin(sinB / n[index]);

                angT = angT - Math.PI;
                var cosI = Math.Cos(angI);
                var cosT = Math.Cos(angT);
                v0[index] = 1 / (1 - cosI / cosT);
                v1[index] = Refraction(n[index], angOut, angT);
                v2[index] = Refraction(n[index], angIn, angI);
            }

            fTheta = new Spectrum(n.Range, v0);
            k1 = new Spectrum(n.Range, v1);
            k2 = new Spectrum(n.Range, v2);
        }

        /// <summary>
        /// Returns the unpolarized Fresnel reflectance at incidence angle 'angle' with refraction
        /// angle T. At normal incidence the general form divides 0 by 0, so the closed form ((1 −
        /// n) / (1 + n))² is used instead; for n = 1.5 that gives (−0.5 / 2.5)² = 0.04.
        /// </summary>
        public static double Refraction(double n, double angle, double T)
        {
            if (angle == 0)
            {
                var v = (1 - n) / (1 + n);
                return v * v;
            }
            // value0 and value1 are the tan-ratio and sin-ratio terms. After Faster.Sqr they are
            // averaged.
            var value0 = Math.Tan(angle - T) / Math.Tan(angle + T);
            value0 = Faster.Sqr(value0);

            var value1 = Math.Sin(angle - T) / Math.Sin(angle + T);
            value1 = Faster.Sqr(value1);
            return 0.5 * (value0 + value1);
        }

        /// <summary>
        ///     Computes the fraction of reflection in P-polarized, S-polarized and unpolarized light at an interface,
        ///     based on the indices of refraction and the angle of incidence. Also returns the exit angle of the
        ///     corresponding refracted ray.
        /// </summary>
        /// <param name="n1">
        ///     Index of refraction for the incident medium.
        /// </param>
        /// <param name="n2">
        ///     Index of refraction for the refracted medium.
        /// </param>
        /// <param name="theta">
        ///     Angle of incidence (radians) with respect to the normal.
        /// </param>
        /// <param name="Rp">
        ///     Output fraction of power that is in P-polarized light.
        /// </param>
        /// <param name="Rs">
        ///     Output fraction of power that is in S-polarized light.
        /// </param>
        /// <param name="R">
        ///     Output fraction of power that is in unpolarized light.
        /// </param>
        /// <remarks>
        ///     See https://en.wikipedia.org/wiki/Fresnel_equations.
        /// </remarks>
        /// <returns>
        ///     Angle of refracted ray leaving this interface, in radians from the normal.
        /// </returns>
        public static double Reflection(double n1, double n2, double theta, out double Rp, out double Rs, out double R)
        {
            var n = n1 / n2;
            // The critical angle only exists going from a denser to a rarer medium. For n1 = 1.5
            // and n2 = 1 it is asin(1/1.5) ≈ 0.7297 rad; when n1 < n2 every angle up to π/2
            // refracts.
            var critical = n1 < n2 ? Math.PI / 2 : Math.Asin(n2 / n1);
            if (theta <= critical)
            {
                var cos = Math.Cos(theta);
                // Snell's law: sin is the sine of the refraction angle, and y is its cosine.
                var sin = Math.Sin(theta) * n;
                var y = Math.Sqrt(1 - sin * sin);

                Rs = (n1 * cos - n2 * y) / (n1 * cos + n2 * y);
                Rs = Rs * Rs;
                Rp = (n1 * y - n2 * cos) / (n1 * y + n2 * cos);
                Rp = Rp * Rp;
                R = (Rs + Rp) / 2;
                return Math.Asin(sin);
            }

            // Beyond the critical angle there is total internal reflection, so all three
            // reflectances are 1 and the mirrored angle is returned.
            Rs = Rp = R = 1;
            return Math.PI - theta;
        }

        /// <summary>
        /// Forward model: internal reflectance Rt to measured values, evaluated over the range
        /// Range.MatchRanges gives for this and Rt. Every parameter is re-ranged to that range so
        /// index i means the same wavelength in each array. With α = 1, Fθ = Fφ = 1, k1 = 0.04, k2
        /// = 0.6 and Rt = 0.5, the numerator term is −0.36 and the result is (−0.18 − 0.04) / (0.3
        /// − 1) ≈ 0.3143. That equals k1 + (1−k1)(1−k2)Rt / (1−k2·Rt). At Rt = 0 the result is
        /// α·k1, the surface reflection alone.
        /// </summary>
        public R Apply(Spectrum Rt)
        {
            var r = Range.MatchRanges(Range, Rt.Range);
            Rt = Rt.GetRanged(r);
            var alpha = Alpha.GetRanged(r);
            var k1 = K1.GetRanged(r);
            var k2 = K2.GetRanged(r);
            var ti = this.ti.GetRanged(r);
            var tu = this.tu.GetRanged(r);
            var fTheta = FTheta.GetRanged(r);
            var fPhi = FPhi.GetRanged(r);

            var result = new double[r.Count];
            for (var i = 0; i < result.Length; i++)
            {
                var numerator = alpha[i] * fTheta[i] * k1[i] * k2[i] - fPhi[i] * fTheta[i] * ti[i] * tu[i];
                var denominator = alpha[i] * k1[i];
                var factor = fTheta[i] * k2[i];
                result[i] = (numerator * Rt[i] - denominator) / (factor * Rt[i] - 1);
            }

            return new R(GlossCorrection, r, result);
        }

        /// <summary>
        /// Inverse of Apply(Spectrum): solves the forward formula for Rt. With the parameters of
        /// the example above, Rm = 0.3143 gives numerator 0.36 and returns (0.3143 − 0.04) /
        /// (0.6·0.3143 + 0.36) ≈ 0.5.
        /// </summary>
        public Spectrum Apply(R Rm)
        {
            var r = Range.MatchRanges(Range, Rm.Range);
            Rm = Rm.GetRanged(r);
            var alpha = Alpha.GetRanged(r);
            var k1 = K1.GetRanged(r);
            var k2 = K2.GetRanged(r);
            var ti = this.ti.GetRanged(r);
            var tu = this.tu.GetRanged(r);
            var fTheta = FTheta.GetRanged(r);
            var fPhi = FPhi.GetRanged(r);

            var result = new double[r.Count];
            for (var i = 0; i < result.Length; i++)
            {
                var numerator = fTheta[i] * (((fPhi[i] - alpha[i]) * k1[i] - fPhi[i]) * k2[i] - fPhi[i] * k1[i] + fPhi[i]);
                var denominator = alpha[i] * k1[i];
                var factor = fTheta[i] * k2[i];
                result[i] = (Rm[i] - denominator) / (factor * Rm[i] + numerator);
            }

            return new Spectrum(r, result);
        }

        /// <summary>
        /// Single-wavelength form of the forward Apply, with w as an index into Range. If
        /// evaluation fails and w lies outside 0..Range.Count−1, the failure is rethrown as an
        /// ArgumentException that wraps it; other failures propagate unchanged.
        /// </summary>
        public double ApplyToAir(double Rt, int w)
        {
            try
            {
                var numerator = Alpha[w] * FTheta[w] * K1[w] * K2[w] - FPhi[w] * FTheta[w] * ti[w] * tu[w];
                var denominator = Alpha[w] * K1[w];
                var factor = FTheta[w] * K2[w];
                return (numerator * Rt - denominator) / (factor * Rt - 1);
            }
            catch (Exception ex)
            {
                if (w < 0 || Range.Count <= w)
                {
                    throw new ArgumentException("Wavelength is not supported by this.Range.", nameof(w), ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Single-wavelength form of the inverse Apply, with the same index rule and exception
        /// handling as ApplyToAir.
        /// </summary>
        public double ApplyToPaint(double Rm, int w)
        {
            try
            {
                var numerator = FTheta[w] * (((FPhi[w] - Alpha[w]) * K1[w] - FPhi[w]) * K2[w] - FPhi[w] * K1[w] +
                                FPhi[w]);
                var denominator = Alpha[w] * K1[w];
                var factor = FTheta[w] * K2[w];
                return (Rm - denominator) / (factor * Rm + numerator);
            }
            catch (Exception ex)
            {
                if (w < 0 || Range.Count <= w)
                {
                    throw new ArgumentException("Wavelength is not supported by this.Range.", nameof(w), ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Slope of the inverse model with respect to Rm. The bracketed term plus α·k1·k2 reduces
        /// to Fφ·(1−k1)(1−k2), which is why the numerator is Fφ·ti·tu. One factor of Fθ cancels
        /// against the squared denominator, leaving a division by Fθ. The Multiply, Add and Pow
        /// calls operate on result in place.
        /// </summary>
        public Spectrum Derivative(R Rm)
        {
            var result = (Spectrum) Rm;
            result.Multiply(K2);
            result.Add((((FPhi - Alpha)*K1 - FPhi)*K2 - FPhi*K1 + FPhi), 1);
            result.Pow(-2);
            result.Multiply(FPhi*ti*tu / FTheta);
            return result;
        }

        /// <summary>
        /// Slope of the forward model with respect to Rt: differentiating gives (α·Fθ·k1·k2 −
        /// numerator) / (Fθ·k2·Rt − 1)², and that difference equals Fφ·Fθ·(1−k1)(1−k2).
        /// </summary>
        public Spectrum Derivative(Spectrum Rt)
        {
            var result = FTheta * K2 * Rt;
            result.Subtract(1);
            result.Pow(-2);
            result.Multiply(FPhi*FTheta*(1 - K1)*(1 - K2));
            return result;
        }

        /// <summary>
        /// Scalar counterpart of Derivative(R): (K1 − 1)(K2 − 1) equals ti·tu, and the pow-2 term
        /// is the same denominator before the Fθ factor.
        /// </summary>
        public double DerivativeToPaint(double Rm, int wavelength)
        {
            try
            {
                return FPhi[wavelength]*(K1[wavelength] - 1)*(K2[wavelength] - 1)/
                       (FTheta[wavelength]*
                        Math.Pow(
                            K2[wavelength]*Rm +
                            (((FPhi[wavelength] - Alpha[wavelength])*K1[wavelength] - FPhi[wavelength])*K2[wavelength] -
                             FPhi[wavelength]*K1[wavelength] + FPhi[wavelength]), 2));
            }
            catch (Exception ex)
            {
                if (wavelength < 0 || Range.Count <= wavelength)
                {
                    throw new ArgumentException("Wavelength is not supported by this.Range.", nameof(wavelength), ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Scalar counterpart of Derivative(Spectrum); (1 − k2·Fθ·Rt)² equals the squared forward
        /// denominator.
        /// </summary>
        public double DerivativeToAir(double Rt, int wavelength)
        {
            try
            {
                return FPhi[wavelength]*FTheta[wavelength]*(1 - K1[wavelength])*(1 - K2[wavelength])/
                       ((1 - K2[wavelength]*FTheta[wavelength]*Rt)*(1 - K2[wavelength]*FTheta[wavelength]*Rt));
            }
            catch (Exception ex)
            {
                if (wavelength < 0 || Range.Count <= wavelength)
                {
                    throw new ArgumentException("Wavelength is not supported by this.Range.", nameof(wavelength), ex);
                }
                throw;
            }
        }

        public override string ToString() => $"α:{Alpha:F}, k1:{K1:F}, k2:{K2:F}, Fθ:{FTheta:F}, Fφ:{FPhi:F}";

        #region Encoding

        /// <summary>
        /// Reads the form Encode writes, or an older constant form. A leading NaN marks the
        /// expanded layout: version byte, Range, then five doubles per wavelength in the order α,
        /// k1, k2, Fθ, Fφ, and finally the gloss value. Any other leading double is α itself,
        /// followed by five scalars that become constant spectra.
        /// </summary>
        public static Saunderson Decode(DecodeContext context)
        {
            try
            {
                var value = context.ReadDouble();
                if (double.IsNaN(value)) // not a constant-value encoded Saunderson
                {
                    var version = context.ReadByte();
                    if (version != 0)
                    {
                        throw new StreamableException("Version " + version + " of Saunderson cannot be un-streamed.");
                    }
                    var range = Range.Decode(context);
                    var alpha = new double[range.Count];
                    var k1 = new double[range.Count];
                    var k2 = new double[range.Count];
                    var fTheta = new double[range.Count];
                    var fPhi = new double[range.Count];
                    for (var i = 0; i < range.Count; i++)
                    {
                        alpha[i] = context.ReadDouble();
                        k1[i] = context.ReadDouble();
                        k2[i] = context.ReadDouble();
                        fTheta[i] = context.ReadDouble();
                        fPhi[i] = context.ReadDouble();
                    }
                    var gloss = context.ReadDouble();
                    return new Saunderson(new Spectrum(range, alpha), new Spectrum(range, k1), new Spectrum(range, k2),
                        new Spectrum(range, fTheta), new Spectrum(range, fPhi), gloss);
                }
                var alphaValue = value;
                var k1Value = context.ReadDouble();
                var k2Value = context.ReadDouble();
                var fThetaValue = context.ReadDouble();
                var fPhiValue = context.ReadDouble();
                var glossValue = context.ReadDouble();
                // The constant form carries no range, so these fixed Range arguments supply one
                // for the constant spectra.
                var rng = new Range(500, 2, 100, false);
                return new Saunderson(Spectrum.CreateConstant(rng, alphaValue), Spectrum.CreateConstant(rng, k1Value),
                    Spectrum.CreateConstant(rng, k2Value), Spectrum.CreateConstant(rng, fThetaValue),
                    Spectrum.CreateConstant(rng, fPhiValue), glossValue);
            }
            catch (Exception ex)
            {
                // A null context surfaces here as ArgumentNullException wrapping the original
                // failure; any other failure is rethrown as is.
                if (context == null)
                {
                    throw new ArgumentNullException(nameof(context), ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Always writes the expanded layout that Decode recognises by its leading NaN, version 0,
        /// interleaving the five parameters per wavelength in the order Decode reads them. It
        /// returns false after writing.
        /// </summary>
        public bool Encode(EncodeContext context)
        {
            try
            {
                context.Write(double.NaN); // indicator this is an expanded Saunderson
                context.Write((byte) 0x00); // version
                // write spectral range
                var range = Range;
                range.Encode(context);
                for (var i = 0; i < range.Count; i++)
                {
                    context.Write(Alpha[i]);
                    context.Write(K1[i]);
                    context.Write(K2[i]);
                    context.Write(FTheta[i]);
                    context.Write(FPhi[i]);
                }
                context.Write(GlossCorrection);

                return false;
            }
            catch (Exception ex)
            {
                if (context == null)
                {
                    throw new ArgumentNullException(nameof(context), ex);
                }
                throw;
            }
        }

        #endregion
    }
}
