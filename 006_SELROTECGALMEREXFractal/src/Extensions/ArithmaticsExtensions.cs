/*
 * Extension methods for arithmetic on per-geometry collections (GeometriesBase<T>) of spectra, R
 * values, doubles, floats, ints and coordinates, plus a few colour analyses built on them.
 * Operations between two collections produce entries only for the geometries that a.GetMatching(b)
 * yields, so any geometry missing from that set is dropped from the result. Operations with a
 * scalar map every entry of the input. Each method builds a new Geometries result and only reads
 * its inputs. The analysis methods compose these steps: MoveTarget shifts a target by the
 * measured-minus-predicted error, and CurveIndex blends band-to-band slope error with overall
 * error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    /// <summary>
    /// The regions repeat the same Add/Subtract/Multiply/Divide pattern for each element type, so a
    /// change to one arithmetic rule usually needs the same change in every region.
    /// </summary>
    public static class ArithmaticsExtensions
    {
        #region GeometriesBase

        #region -Spectrum-
        /// <summary>
        /// Keys come from a.GetMatching(b), not from a, so the result can hold fewer entries than
        /// a.Count even though that count is passed to the constructor.
        /// </summary>
        public static Geometries<Spectrum> Subtract(this GeometriesBase<Spectrum> a, GeometriesBase<Spectrum> b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] - b[critter]);
            return c;
        }
        public static Geometries<Spectrum> Add(this GeometriesBase<Spectrum> a, GeometriesBase<Spectrum> b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] + b[critter]);
            return c;
        }
        public static Geometries<Spectrum> Multiply(this GeometriesBase<Spectrum> a, GeometriesBase<Spectrum> b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] * b[critter]);
            return c;
        }
        public static Geometries<Spectrum> Divide(this GeometriesBase<Spectrum> a, GeometriesBase<Spectrum> b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] / b[critter]);
            return c;
        }
        /// <summary>
        /// Each scalar overload applies one Spectrum operator to every entry of a, so the result
        /// always has the same keys as a.
        /// </summary>
        public static Geometries<Spectrum> Multiply(this GeometriesBase<Spectrum> a, double b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, kvp.Value * b);
            return c;
        }
        public static Geometries<Spectrum> Divide(this GeometriesBase<Spectrum> a, double b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, kvp.Value / b);
            return c;
        }
        public static Geometries<Spectrum> Add(this GeometriesBase<Spectrum> a, double b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, kvp.Value + b);
            return c;
        }
        public static Geometries<Spectrum> Subtract(this GeometriesBase<Spectrum> a, double b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, kvp.Value - b);
            return c;
        }
        /// <summary>
        /// Negation is done by multiplying each spectrum by -1, using the same
        /// Spectrum-times-double operator as Multiply(double).
        /// </summary>
        public static Geometries<Spectrum> Negate(this GeometriesBase<Spectrum> a)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, kvp.Value * -1d);
            return c;
        }
        /// <summary>
        /// Negates each spectrum of a set (e.g. the [Wx, Wy, Wz] weights of a CMF).
        /// </summary>
        public static Spectrum[] Negate(this Spectrum[] a)
        {
            return a.Select(s => s * -1d).ToArray();
        }
        /// <summary>
        /// Spectrum.Sqrt is applied per geometry, and Exp below follows the same pattern; any
        /// per-band domain rules for negative values come from Spectrum itself.
        /// </summary>
        public static Geometries<Spectrum> Sqrt(this GeometriesBase<Spectrum> a)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, Spectrum.Sqrt(kvp.Value));
            return c;
        }
        public static Geometries<Spectrum> Exp(this GeometriesBase<Spectrum> a)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, Spectrum.Exp(kvp.Value));
            return c;
        }
        #endregion

        #region -R-

        #region converts
        /// <summary>
        /// The same gloss value is used when converting every geometry's spectrum to R.
        /// </summary>
        public static Geometries<R> R(this GeometriesBase<Spectrum> a, double gloss)
        {
            Geometries<R> c = new Geometries<R>(a.Count);
            foreach (KeyValuePair<Geometry, Spectrum> kvp in a)
                c.Add(kvp.Key, kvp.Value.R(gloss));
            return c;
        }

        /// <summary>
        /// The geometry key is passed along with the CMF, so the XYZ result can depend on which
        /// geometry the R value was measured at.
        /// </summary>
        public static XYZ XYZ(this KeyValuePair<Geometry, R> kvp, CMF cmf)
        {
            return kvp.Value.XYZ(kvp.Key, cmf);
        }
        #endregion

        /// <summary>
        /// Adding a Spectrum to an R keeps the R element type, while Subtract(R, R) below yields
        /// plain Spectrum differences that can be added back to an R this way.
        /// </summary>
        public static Geometries<R> Add(this GeometriesBase<R> a, GeometriesBase<Spectrum> b)
        {
            Geometries<R> c = new Geometries<R>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] + b[critter]);
            return c;
        }
        public static Geometries<Spectrum> Subtract(this GeometriesBase<R> a, GeometriesBase<R> b)
        {
            Geometries<Spectrum> c = new Geometries<Spectrum>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] - b[critter]);
            return c;
        }
        public static Geometries<R> Multiply(this GeometriesBase<R> a, double b)
        {
            Geometries<R> c = new Geometries<R>(a.Count);
            foreach (KeyValuePair<Geometry, R> kvp in a)
                c.Add(kvp.Key, kvp.Value * b);
            return c;
        }
        public static Geometries<R> Divide(this GeometriesBase<R> a, double b)
        {
            Geometries<R> c = new Geometries<R>(a.Count);
            foreach (KeyValuePair<Geometry, R> kvp in a)
                c.Add(kvp.Key, kvp.Value / b);
            return c;
        }
        public static Geometries<R> Add(this GeometriesBase<R> a, double b)
        {
            Geometries<R> c = new Geometries<R>(a.Count);
            foreach (KeyValuePair<Geometry, R> kvp in a)
                c.Add(kvp.Key, kvp.Value + b);
            return c;
        }
        public static Geometries<R> Subtract(this GeometriesBase<R> a, double b)
        {
            Geometries<R> c = new Geometries<R>(a.Count);
            foreach (KeyValuePair<Geometry, R> kvp in a)
                c.Add(kvp.Key, kvp.Value - b);
            return c;
        }
        #endregion

        #region -Lab-
        /// <summary>
        /// Each geometry in the new target is target + (measured − predicted), built only where the
        /// prediction and the measurement match and the target also has that geometry. For example,
        /// a band with target 0.40, measured 0.42 and predicted 0.45 becomes 0.37. The result goes
        /// through the instrument's ReCreate, and the cast throws InvalidCastException if that
        /// returns a GeometriesBase&lt;R&gt; that is not a Geometries&lt;R&gt;.
        /// </summary>
        public static Geometries<R> MoveTarget(this GeometriesBase<R> target, Mixture mixture, GeometriesBase<R> measured, Model model)
        {
            Geometries<R> newtarget = new Geometries<R>();
            GeometriesBase<R> predicted = model.Predict(mixture);
            foreach (Geometry g in predicted.GetMatching(measured))
            {
                if (target.ContainsKey(g))
                    newtarget.Add(g, target[g] + (measured[g] - predicted[g]));
            }
            return (Geometries<R>)model.Instrument.ReCreate(newtarget);
        }
        #endregion

        #region analysis
        public static double CurveIndex(this GeometriesBase<R> reference, GeometriesBase<R> sample, SpectrophotometerType instrument)
        {
            // The scale multiplies every weight, which multiplies the final index by sqrt(scale).
            // For example, 2.87 gives about 1.694 times the unscaled index, and 0.34 gives about
            // 0.583 times.
            double scale = 1;
            if (instrument is Instruments.ColorCheckerFactory || instrument is Instruments.AM3Factory || instrument is Instruments.AutomatchicVisionFactory)
                scale = 2.87;
            // This check runs after the first one, so it decides the scale for any instrument that
            // matches both.
            if (instrument is Instruments.AM6iFactory || instrument is Instruments.BYKmaciFactory)
                scale = 0.34;
            Geometries<double> temp = new Geometries<double>();
            foreach (KeyValuePair<Geometry, LCHweights> kvp in instrument.Wade.Value)
                temp.Add(kvp.Key, kvp.Value.w * scale);
            // The weights come from the w field of the instrument's Wade LCHweights, and the ratio
            // is fixed at 5, so slope error counts five times as much as overall error.
            return CurveIndex(reference, sample, temp, 5);
        }

        /// <summary>
        /// Only geometries that are in both spectra sets and also in weights contribute, and n
        /// counts them. If none qualify, n is 0 and both square roots become NaN, so the result is
        /// NaN.
        /// </summary>
        public static double CurveIndex(this GeometriesBase<R> reference, GeometriesBase<R> sample, GeometriesBase<double> weights, double ratio)
        {
            double sos = 0, ss = 0;
            int n = 0;
            foreach (Geometry geo in reference.GetMatching(sample))
                if (weights.ContainsKey(geo))
                {
                    Spectrum r = (sample[geo] - reference[geo]);
                    double sosmini= 0;
                    // This sums the squared change of the difference between adjacent bands, so a
                    // constant offset between sample and reference adds nothing here. It is
                    // averaged over Range.Count − 1 pairs, which means a single-band range gives
                    // 0/0 = NaN.
                    for (int i = 1; i < r.Count; i++)
                        sosmini += (r[i] - r[i - 1]) * (r[i] - r[i - 1]);
                    sos += weights[geo] * sosmini / (r.Range.Count- 1);
                    // The second term uses r.SS() averaged over Range.Count, so a flat offset does
                    // count here.
                    ss += weights[geo] * r.SS() / r.Range.Count;
                    n++;
                }
            // This divides by the number of geometries, not by the sum of weights, so the weights
            // act as absolute multipliers. For example, one geometry with weight 2, sosmini 0.09
            // and 10 bands gives sqrt(2·0.09/9) ≈ 0.141.
            sos = Math.Sqrt(sos / n);
            ss = Math.Sqrt(ss / n);
            // This is a weighted blend of the two root values. For example, ratio 5, sos 0.2 and
            // ss 0.8 give (1.0 + 0.8)/6 = 0.3.
            return (ratio * sos + ss) / (1 + ratio);
        }

        /// <summary>
        /// Each R is rebuilt through its constructor with the new gloss and the old Range and
        /// values, and every geometry of the input is kept.
        /// </summary>
        public static GeometriesBase<R> UpdateGloss(this GeometriesBase<R> geometries, double newGloss)
        {
            Geometries<R> updated = new Geometries<R>();
            foreach (KeyValuePair<Geometry, R> geometry in geometries)
                updated.Add(geometry.Key, new R(newGloss, geometry.Value.Range, geometry.Value.ToArray()));
            return updated;
        }
        #endregion
        #endregion

        #region -double-
        public static Geometries<double> Add(this GeometriesBase<double> a, GeometriesBase<double> b)
        {
            Geometries<double> c = new Geometries<double>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] + b[critter]);
            return c;
        }
        public static Geometries<double> Subtract(this GeometriesBase<double> a, GeometriesBase<double> b)
        {
            Geometries<double> c = new Geometries<double>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] - b[critter]);
            return c;
        }
        public static Geometries<double> Multiply(this GeometriesBase<double> a, double b)
        {
            Geometries<double> c = new Geometries<double>(a.Count);
            foreach (KeyValuePair<Geometry, double> kvp in a)
                c.Add(kvp.Key, kvp.Value * b);
            return c;
        }
        /// <summary>
        /// Division by 0 follows double rules and gives ±infinity or NaN rather than throwing.
        /// </summary>
        public static Geometries<double> Divide(this GeometriesBase<double> a, double b)
        {
            Geometries<double> c = new Geometries<double>(a.Count);
            foreach (KeyValuePair<Geometry, double> kvp in a)
                c.Add(kvp.Key, kvp.Value / b);
            return c;
        }
        public static Geometries<double> Add(this GeometriesBase<double> a, double b)
        {
            Geometries<double> c = new Geometries<double>(a.Count);
            foreach (KeyValuePair<Geometry, double> kvp in a)
                c.Add(kvp.Key, kvp.Value + b);
            return c;
        }
        public static Geometries<double> Subtract(this GeometriesBase<double> a, double b)
        {
            Geometries<double> c = new Geometries<double>(a.Count);
            foreach (KeyValuePair<Geometry, double> kvp in a)
                c.Add(kvp.Key, kvp.Value - b);
            return c;
        }
        #endregion

        #region -float-
        public static Geometries<float> Add(this GeometriesBase<float> a, GeometriesBase<float> b)
        {
            Geometries<float> c = new Geometries<float>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] + b[critter]);
            return c;
        }
        public static Geometries<float> Subtract(this GeometriesBase<float> a, GeometriesBase<float> b)
        {
            Geometries<float> c = new Geometries<float>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] - b[critter]);
            return c;
        }
        public static Geometries<float> Multiply(this GeometriesBase<float> a, float b)
        {
            Geometries<float> c = new Geometries<float>(a.Count);
            foreach (KeyValuePair<Geometry, float> kvp in a)
                c.Add(kvp.Key, kvp.Value * b);
            return c;
        }
        public static Geometries<float> Divide(this GeometriesBase<float> a, float b)
        {
            Geometries<float> c = new Geometries<float>(a.Count);
            foreach (KeyValuePair<Geometry, float> kvp in a)
                c.Add(kvp.Key, kvp.Value / b);
            return c;
        }
        public static Geometries<float> Add(this GeometriesBase<float> a, float b)
        {
            Geometries<float> c = new Geometries<float>(a.Count);
            foreach (KeyValuePair<Geometry, float> kvp in a)
                c.Add(kvp.Key, kvp.Value + b);
            return c;
        }
        public static Geometries<float> Subtract(this GeometriesBase<float> a, float b)
        {
            Geometries<float> c = new Geometries<float>(a.Count);
            foreach (KeyValuePair<Geometry, float> kvp in a)
                c.Add(kvp.Key, kvp.Value - b);
            return c;
        }
        #endregion

        #region -int-
        public static Geometries<int> Add(this GeometriesBase<int> a, GeometriesBase<int> b)
        {
            Geometries<int> c = new Geometries<int>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] + b[critter]);
            return c;
        }
        public static Geometries<int> Subtract(this GeometriesBase<int> a, GeometriesBase<int> b)
        {
            Geometries<int> c = new Geometries<int>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
                c.Add(critter, a[critter] - b[critter]);
            return c;
        }
        public static Geometries<int> Multiply(this GeometriesBase<int> a, int b)
        {
            Geometries<int> c = new Geometries<int>(a.Count);
            foreach (KeyValuePair<Geometry, int> kvp in a)
                c.Add(kvp.Key, kvp.Value * b);
            return c;
        }
        /// <summary>
        /// This is integer division, which truncates toward zero (7/2 = 3, −7/2 = −3), and a zero
        /// divisor throws DivideByZeroException.
        /// </summary>
        public static Geometries<int> Divide(this GeometriesBase<int> a, int b)
        {
            Geometries<int> c = new Geometries<int>(a.Count);
            foreach (KeyValuePair<Geometry, int> kvp in a)
                c.Add(kvp.Key, kvp.Value / b);
            return c;
        }
        public static Geometries<int> Add(this GeometriesBase<int> a, int b)
        {
            Geometries<int> c = new Geometries<int>(a.Count);
            foreach (KeyValuePair<Geometry, int> kvp in a)
                c.Add(kvp.Key, kvp.Value + b);
            return c;
        }
        public static Geometries<int> Subtract(this GeometriesBase<int> a, int b)
        {
            Geometries<int> c = new Geometries<int>(a.Count);
            foreach (KeyValuePair<Geometry, int> kvp in a)
                c.Add(kvp.Key, kvp.Value - b);
            return c;
        }
        #endregion

        #region -Other Coordinate Types-
        /// <summary>
        /// For each matching geometry, a's value is passed to b's MakeSame and the result is cast
        /// to U. The cast throws InvalidCastException if MakeSame returns anything other than b's
        /// coordinate type. The difference is then taken in b's type, as converted-a minus b.
        /// </summary>
        public static Geometries<Compair<Coordinate>> Subtract<T, U>(this GeometriesBase<T> a, GeometriesBase<U> b) where T : Coordinate where U : Coordinate
        {
            Geometries<Compair<Coordinate>> c = new Geometries<Compair<Coordinate>>(a.Count);
            foreach (Geometry critter in a.GetMatching(b))
            {
                U temp = (U)b[critter].MakeSame(a[critter]);
                c.Add(critter, temp-b[critter]);
            }
            return c;
        }

        /// <summary>
        /// The loop runs over the keys of weights, so geometries must hold a Lab for every geometry
        /// that has a weight. Geometries without a weight are left out of the result.
        /// </summary>
        public static GeometriesBase<Lab> WadeToMaxLab(this GeometriesBase<Lab> geometries, GeometriesBase<LCHweights> weights, CMF cmf, double maxWade)
        {
            Geometries<Lab> newGeos = new Geometries<Lab>();
            foreach (var kvp in weights)
            {
                Lab l = geometries[kvp.Key];
                CmcScaling cmc = new CmcScaling(l.L, l.a, l.b, l.LCh.C);
                // The allowed change scales maxWade by the CMC factor and the l-to-w weight ratio.
                // For example, maxWade 1, Sl 1.2, l 1 and w 2 give dl = 0.6, and w = 0 gives
                // infinity.
                double dl = maxWade * cmc.Sl * kvp.Value.l / kvp.Value.w;
                double dc = maxWade * cmc.Sc * kvp.Value.c / kvp.Value.w;
                // The constructor receives dl first and then dc twice, with the same CMF for every
                // geometry.
                newGeos.Add(kvp.Key, new Lab(dl, dc, dc, cmf));
            }
            return newGeos;
        }
        #endregion
    }
}
