/*
 * Classifies a colour measurement as solid or effect: each IsSolid overload returns true for solid
 * and can also report the probability of solid and of effect, whose sum is 1 except when both are
 * NaN. Generic measurements derive a flop index from their Fractal XYZ data, while the
 * instrument-specific overloads take the lightness difference between their Geo25 and Geo110
 * readings. When a coarseness value is present, a logistic model weighs it against that value.
 * When a graininess value is present, a threshold decides and the probabilities are NaN. Otherwise
 * a lookup table gives the probability, and anything above 0.5 counts as solid.
 */
namespace SELROTEC.GALMEREX.Fractal.Extensions {
    using SELROTEC.GALMEREX.Fractal;
    using SELROTEC.GALMEREX.Fractal.Exceptions;
    using SELROTEC.GALMEREX.Fractal.Instruments;
    using System;
    using System.Linq;

    public static class ColorTypeExtensions {
        /// <summary>
        /// Every XYZ conversion in this class uses this one CMF, so Lw and Lb, and the flop index,
        /// are computed on the same basis.
        /// </summary>
        private static readonly CMF CMF = CMF.D65_10;

        /// <summary>
        /// Discards both probabilities and only returns the classification.
        /// </summary>
        public static bool IsSolid(this IMeasurement measurement) {
            double probabilitySolid, probabilityEffect;
            return IsSolid(measurement, out probabilitySolid, out probabilityEffect);
        }

        /// <summary>
        /// Checks the sources in a fixed order: Coarseness first, then Graininess, then the flop
        /// index alone. The first source that is present and not NaN decides the result.
        /// </summary>
        public static bool IsSolid(this IMeasurement measurement, out double probabilitySolid, out double probabilityEffect) {
            double flopindex;
            try {
                // The flop index is computed before the SpecificData checks because both the
                // coarseness path and the fallback path need it.
                flopindex = (measurement.ToFractal().XYZ(CMF)).FlopIndexMascot();
            }
            catch (ArgumentException) {
                probabilitySolid = Double.NaN;
                probabilityEffect = ProbabilityEffect(probabilitySolid);
                return true;
            }

            if (measurement.SpecificData.ContainsKey("Coarseness")) {
                // The `as Single?` cast yields null for a missing value and for any value not
                // boxed as a float, such as a double. Both cases fall through to the next source.
                var coarseness = measurement.SpecificData["Coarseness"] as Single?;
                if (coarseness.HasValue && !Single.IsNaN(coarseness.Value)) {
                    probabilitySolid = ProbabilitySolid(coarseness.Value, flopindex);
                    probabilityEffect = ProbabilityEffect(probabilitySolid);
                    return probabilitySolid > 0.5d;
                }
            }

            // Graininess is only consulted when coarseness is absent or unusable. It bypasses the
            // probabilities entirely.
            if (measurement.SpecificData.ContainsKey("Graininess")) {
                var graininess = measurement.SpecificData["Graininess"] as Single?;
                if (graininess.HasValue && !Single.IsNaN(graininess.Value)) {
                    probabilitySolid = Double.NaN;
                    probabilityEffect = Double.NaN;
                    return IsSolid(graininess.Value);
                }
            }

            // Fallback when neither SpecificData value decides. For example, a flop index of 4.4
            // rounds to 4 in the table, which gives 0.6778, so the measurement is solid with an
            // effect probability of 0.3222.
            probabilitySolid = ProbabilitySolid(flopindex);
            probabilityEffect = ProbabilityEffect(probabilitySolid);
            return probabilitySolid > 0.5d;
        }

        /// <summary>
        /// The cast to the interface makes this call bind to the interface overload. Without it,
        /// the call would resolve to this same method and recurse.
        /// </summary>
        public static bool IsSolid(this AM3Measurement am3) {
            return IsSolid((IAM3Measurement)am3);
        }

        [Obsolete("IAM3Measurement will be removed soon.")]
        public static bool IsSolid(this IAM3Measurement am3) {
            double probabilitySolid, probabilityEffect;
            return IsSolid(am3, out probabilitySolid, out probabilityEffect);
        }

        public static bool IsSolid(this AM3Measurement am3, out double probabilitySolid, out double probabilityEffect) {
            return IsSolid((IAM3Measurement)am3, out probabilitySolid, out probabilityEffect);
        }

        [Obsolete("IAM3Measurement will be removed soon.")]
        public static bool IsSolid(this IAM3Measurement am3, out double probabilitySolid, out double probabilityEffect) {
            // Builds an R from the Geo25 values starting at 0.0 with the factory Range. It then
            // converts that R to XYZ using the factory's Geo25 geometry and takes the Lab
            // lightness.
            var Lw = (new R(0.0, AM3Factory.Range, am3.Geo25.Select(g => g.Value).ToArray())).XYZ(AM3Factory.Geo25, CMF).Lab.L;
            var Lb = (new R(0.0, AM3Factory.Range, am3.Geo110.Select(g => g.Value).ToArray())).XYZ(AM3Factory.Geo110, CMF).Lab.L;
            // Lwb is the difference between the Geo25 and Geo110 lightness values. It is passed
            // wherever the other path uses a flop index, so it goes through the same table.
            var Lwb = Lw - Lb;

            // Without a coarseness or graininess value, this overload always uses the table
            // lookup.
            probabilitySolid = ProbabilitySolid(Lwb);
            probabilityEffect = ProbabilityEffect(probabilitySolid);
            return probabilitySolid > 0.5d;
        }

        public static bool IsSolid(this AutomatchicVisionMeasurement automatchicVision) {
            return IsSolid((IAutomatchicVisionMeasurement)automatchicVision);
        }

        [Obsolete("IAutomatchicVisionMeasurement will be removed soon.")]
        public static bool IsSolid(this IAutomatchicVisionMeasurement automatchicVision) {
            double probabilitySolid, probabilityEffect;
            return IsSolid(automatchicVision, out probabilitySolid, out probabilityEffect);
        }

        public static bool IsSolid(this AutomatchicVisionMeasurement automatchicVision, out double probabilitySolid, out double probabilityEffect) {
            return IsSolid((IAutomatchicVisionMeasurement)automatchicVision, out probabilitySolid, out probabilityEffect);
        }

        [Obsolete("IAutomatchicVisionMeasurement will be removed soon.")]
        public static bool IsSolid(this IAutomatchicVisionMeasurement automatchicVision, out double probabilitySolid, out double probabilityEffect) {
            var Lw = (new R(0.0, AutomatchicVisionFactory.Range, automatchicVision.Geo25.Select(g => g.Value).ToArray())).XYZ(AutomatchicVisionFactory.Geo25, CMF).Lab.L;
            var Lb = (new R(0.0, AutomatchicVisionFactory.Range, automatchicVision.Geo110.Select(g => g.Value).ToArray())).XYZ(AutomatchicVisionFactory.Geo110, CMF).Lab.L;
            var Lwb = Lw - Lb;

            probabilitySolid = ProbabilitySolid(Lwb);
            probabilityEffect = ProbabilityEffect(probabilitySolid);
            return probabilitySolid > 0.5d;
        }

        public static bool IsSolid(this AM6iMeasurement am6i) {
            return IsSolid((IAM6iMeasurement)am6i);
        }

        [Obsolete("IAM6iMeasurement will be removed soon.")]
        public static bool IsSolid(this IAM6iMeasurement am6i) {
            double probabilitySolid, probabilityEffect;
            return IsSolid(am6i, out probabilitySolid, out probabilityEffect);
        }

        public static bool IsSolid(this AM6iMeasurement am6i, out double probabilitySolid, out double probabilityEffect) {
            return IsSolid((IAM6iMeasurement)am6i, out probabilitySolid, out probabilityEffect);
        }

        [Obsolete("IAM6iMeasurement will be removed soon.")]
        public static bool IsSolid(this IAM6iMeasurement am6i, out double probabilitySolid, out double probabilityEffect) {
            var Lw = (new R(0.0, AM6iFactory.Range, am6i.Geo25.Select(g => g.Value).ToArray())).XYZ(AM6iFactory.Geo25, CMF).Lab.L;
            var Lb = (new R(0.0, AM6iFactory.Range, am6i.Geo110.Select(g => g.Value).ToArray())).XYZ(AM6iFactory.Geo110, CMF).Lab.L;
            var Lwb = Lw - Lb;

            // The coarseness path needs both HasValue and a non-NaN value; otherwise Lwb alone
            // decides through the table.
            if (am6i.Coarseness.HasValue) {
                if (!Single.IsNaN(am6i.Coarseness.Value)) {
                    probabilitySolid = ProbabilitySolid(am6i.Coarseness.Value, Lwb);
                    probabilityEffect = ProbabilityEffect(probabilitySolid);
                    return probabilitySolid > 0.5d;
                }
            }

            probabilitySolid = ProbabilitySolid(Lwb);
            probabilityEffect = ProbabilityEffect(probabilitySolid);
            return probabilitySolid > 0.5d;
        }

        public static bool IsSolid(this BYKmaciMeasurement bykmaci) {
            return IsSolid((IBYKmaciMeasurement)bykmaci);
        }

        [Obsolete("IBYKmaciMeasurement will be removed soon.")]
        public static bool IsSolid(this IBYKmaciMeasurement bykmaci) {
            double probabilitySolid, probabilityEffect;
            return IsSolid(bykmaci, out probabilitySolid, out probabilityEffect);
        }

        [Obsolete("IBYKmaciMeasurement will be removed soon.")]
        public static bool IsSolid(this BYKmaciMeasurement bykmaci, out double probabilitySolid, out double probabilityEffect) {
            return IsSolid((IBYKmaciMeasurement)bykmaci, out probabilitySolid, out probabilityEffect);
        }

        [Obsolete("IBYKmaciMeasurement will be removed soon.")]
        public static bool IsSolid(this IBYKmaciMeasurement bykmaci, out double probabilitySolid, out double probabilityEffect) {
            var Lw = (new R(0.0, BYKmaciFactory.Range, bykmaci.Geo25.Select(g => g.Value).ToArray())).XYZ(BYKmaciFactory.Geo25, CMF).Lab.L;
            var Lb = (new R(0.0, BYKmaciFactory.Range, bykmaci.Geo110.Select(g => g.Value).ToArray())).XYZ(BYKmaciFactory.Geo110, CMF).Lab.L;
            var Lwb = Lw - Lb;

            // This mirrors the generic path's graininess rule. A usable graininess decides the
            // result directly, and both probabilities become NaN.
            if (bykmaci.Graininess.HasValue) {
                if (!Single.IsNaN(bykmaci.Graininess.Value)) {
                    probabilitySolid = Double.NaN;
                    probabilityEffect = Double.NaN;
                    return IsSolid(bykmaci.Graininess.Value);
                }
            }

            probabilitySolid = ProbabilitySolid(Lwb);
            probabilityEffect = ProbabilityEffect(probabilitySolid);
            return probabilitySolid > 0.5d;
        }



        /// <summary>
        /// Determines whether a color with the specified <paramref name="graininess"/> is solid.
        /// </summary>
        /// <param name="graininess">The graininess.</param>
        private static bool IsSolid(float graininess) {
            // A graininess of exactly 1.0 counts as an effect. NaN never reaches this method
            // because every caller filters it out first.
            return graininess < 1.0f;
        }

        /// <summary>
        /// Calculates the probability that a color with the specified <paramref name="visualCoarseness"/> and <paramref name="flopindex"/> is solid.
        /// </summary>
        /// <param name="visualCoarseness">The visual coarseness.</param>
        /// <param name="flopindex">The flopindex.</param>
        private static double ProbabilitySolid(float visualCoarseness, double flopindex) {
            // A linear score in which higher coarseness raises the solid probability and a higher
            // second argument lowers it. For example, coarseness 6 and flop index 10 give -9.954 -
            // 1.6123 + 11.2554 = -0.3109.
            var tmp = -9.954 - 0.16123 * flopindex + 1.8759 * visualCoarseness;
            // The logistic function maps the score into the range 0 to 1. For the example score of
            // -0.3109, it gives 0.7328 / 1.7328 ≈ 0.423, which is not above 0.5 and so counts as
            // an effect.
            return Math.Exp(tmp) / (1.0 + Math.Exp(tmp));
        }

        /// <summary>
        /// Calculates the probability that a color with the specified <paramref name="flopindex"/> is solid.
        /// </summary>
        /// <param name="flopindex">The flopindex.</param>
        private static double ProbabilitySolid(double flopindex) {
            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
            // neighbour, so 6.5 becomes 6 (0.5625, solid) and 7.5 becomes 8. It throws
            // OverflowException for NaN or for values outside the int range, and that happens
            // before the clamp.
            int n = Convert.ToInt32(flopindex);
            // Clamping keeps every finite in-range input inside the table. Negative values use the
            // entry for 0, and values above 35 use the entry for 35.
            if (n < 0)
                n = 0;
            if (n > 35)
                n = 35;
            // The probabilities generally fall as n grows, with small local rises such as between
            // 11 and 12. The solid/effect boundary lies between n = 6 (0.5625) and n = 7 (0.4257).
            switch (n) {
                case 0:
                    return 0.9931;
                case 1:
                    return 0.9819;
                case 2:
                    return 0.9645;
                case 3:
                    return 0.9134;
                case 4:
                    return 0.6778;
                case 5:
                    return 0.6085;
                case 6:
                    return 0.5625;
                case 7:
                    return 0.4257;
                case 8:
                    return 0.3451;
                case 9:
                    return 0.2409;
                case 10:
                    return 0.1941;
                case 11:
                    return 0.1556;
                case 12:
                    return 0.1563;
                case 13:
                    return 0.1203;
                case 14:
                    return 0.1166;
                case 15:
                    return 0.1005;
                case 16:
                    return 0.0814;
                case 17:
                    return 0.0814;
                case 18:
                    return 0.0682;
                case 19:
                    return 0.0623;
                case 20:
                    return 0.0670;
                case 21:
                    return 0.0497;
                case 22:
                    return 0.0627;
                case 23:
                    return 0.0590;
                case 24:
                    return 0.0366;
                case 25:
                    return 0.0376;
                case 26:
                    return 0.0326;
                case 27:
                    return 0.0185;
                case 28:
                    return 0.0205;
                case 29:
                    return 0.0149;
                case 30:
                    return 0.0207;
                case 31:
                    return 0.0140;
                case 32:
                    return 0.0083;
                case 33:
                    return 0.0038;
                case 34:
                    return 0.0056;
                case 35:
                    return 0.0013;
                default:
                    throw new FractalException("Could not calculate probability solid");
            }
        }
        
        /// <summary>
        /// Calculates the probability of an effect from the specified <paramref name="probabilitySolid"/>.
        /// </summary>
        /// <param name="probabilitySolid">The probability solid.</param>
        private static double ProbabilityEffect(double probabilitySolid) {
            // NaN means no probability was computed, so it propagates rather than becoming 1 -
            // NaN.
            if (Double.IsNaN(probabilitySolid)) return Double.NaN;
            return 1.0 - probabilitySolid;
        }
    }
}
