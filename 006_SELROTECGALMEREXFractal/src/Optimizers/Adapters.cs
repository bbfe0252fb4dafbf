using SELROTEC.GALMEREX.Fractal.Colorimetry.Discrete.Continuous;

using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
    #region Function Adapters definitions

    /// <summary>
    /// Function adapters for easy definition of common pointwise model fit functions.
    /// </summary>
    public static class Adapters
    {
        #region Paglis

        /// <summary>
        /// Adapter returning the pointwise differences of the reflectance predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to <paramref name="target"/>.
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="target">Target reflectance per geometry.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning the vector of pointwise differences of the prediction to <paramref name="target"/>.</returns>
        /// <exception cref="System.ArgumentException"><para>Model does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="target"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static Function<double[], double[]> MatchPaglis(Mixture start, double fraction, Model model, GeometriesBase<R> target, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (!target.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from target and model.Instrument must match.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");

            // Target spectra are cut to the instrument's ranges once, before the delegate is
            // built. n is the total point count, which is the length of every residual vector
            // returned.
            var xb = new Geometries<R>(model.Instrument.Count);
            var n = 0;
            foreach (var geo in model.Instrument)
            {
                xb.Add(geo.Key, target[geo.Key].GetRanged(geo.Value));
                n += geo.Value.Count;
            }

            // A background, when given, is likewise restricted to the instrument ranges before it
            // is passed to the model. When none is given, null is passed through.
            Geometries<R> bg = null;
            if (background != null)
            {
                bg = new Geometries<R>(model.Instrument.Count);
                foreach (var geo in model.Instrument)
                    bg.Add(geo.Key, background[geo.Key].GetRanged(geo.Value));
            }

            // Each call evaluates at start + fraction·x. x holds one quantity per ingredient of
            // start, in start.Ingredients order, expressed in model.Unit.
            return delegate(double[] x)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                       var y = model.Predict(mix, bg, thickness);
                       var i = 0;
                       var r = new double[n];
                       // Residuals are written in the order GetMatching yields geometries. The
                       // gradient adapter must flatten the model gradient in the same order so
                       // that rows line up with these entries.
                       foreach (var geo in y.GetMatching<R>(xb))
                       {
                           var yi = y[geo];
                           var xbi = xb[geo];
                           for (var j = 0; j < yi.Count; j++)
                               r[i++] = yi[j] - xbi[j];
                       }
                       return r;
                   };
        }

        /// <summary>
        /// Gradient for <see cref="MatchPaglis(Mixture,double,Model,GeometriesBase&lt;Models.R&gt;,GeometriesBase&lt;Models.R&gt;,Nullable&lt;float&gt;)"/>
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance gradient of the mixture.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="FunctionGradient{T, R}"/> returning the pointwise reflectance gradient for every ingredient.</returns>
        /// <exception cref="System.ArgumentException"><para>Model does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static FunctionGradient<double[], double[]> MatchPaglisGradient(Mixture start, double fraction, Model model, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");
            // n must equal the residual length of the matching MatchPaglis overload. That holds
            // only when every instrument range length equals the count of values PredictGradient
            // returns per geometry.
            var n = 0;
            foreach (var geo in model.Instrument)
                n += geo.Value.Count;

            // The result holds one row per ingredient, each row being the flattened per-point
            // derivatives. y and precision are accepted to fit the delegate shape and are not
            // read.
            return delegate(double[] x, double[] y, double precision)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                       // Unlike MatchPaglis, the background is passed to the model without
                       // restricting it to the instrument ranges.
                       var p = model.PredictGradient(mix, background, thickness);
                       var k = 0;
                       var j = 0;
                       var r = new double[p.Count][];
                       foreach (var gs in p)
                       {
                           j = 0;
                           r[k] = new double[n];
                           foreach (var geo in gs.Value)
                           {
                               foreach (var r0 in geo.Value)
                                   r[k][j++] = fraction * r0;
                           }
                           k++;
                       }
                       return r;
                   };
        }

        /// <summary>
        /// Weighted adapter returning the weighted pointwise differences of the reflectance predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to <paramref name="target"/>.
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="target">Target reflectance per geometry.</param>
        /// <param name="weights">Pointwise weights multiplied with the differences, should be positive or zero.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning a vector of weighted pointwise differences of the prediction to <paramref name="target"/></returns>
        /// <exception cref="System.ArgumentException"><para><paramref name="model"/> does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para>Geometries from <paramref name="target"/> or <paramref name="weights"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static Function<double[], double[]> MatchPaglis(Mixture start, double fraction, Model model, GeometriesBase<R> target, GeometriesBase<Spectrum> weights, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (!target.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from target and model.Instrument must match.");
            if (!weights.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from weights and model.Instrument must match.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");

            // The weights are cut to the instrument ranges alongside the target, so that wi[j]
            // pairs with the same wavelength point as yi[j].
            var xb = new Geometries<R>(model.Instrument.Count);
            var w = new Geometries<Spectrum>(model.Instrument.Count);
            var n = 0;
            foreach (var geo in model.Instrument)
            {
                xb.Add(geo.Key, target[geo.Key].GetRanged(geo.Value));
                w.Add(geo.Key, weights[geo.Key].GetRanged(geo.Value));
                n += geo.Value.Count;
            }

            Geometries<R> bg = null;
            if (background != null)
            {
                bg = new Geometries<R>(model.Instrument.Count);
                foreach (var geo in model.Instrument)
                    bg.Add(geo.Key, background[geo.Key].GetRanged(geo.Value));
            }

            return delegate(double[] x)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                       var y = model.Predict(mix, bg, thickness);
                       var i = 0;
                       var r = new double[n];
                       foreach (var geo in y.GetMatching<R>(xb))
                       {
                           var yi = y[geo];
                           var xbi = xb[geo];
                           var wi = w[geo];
                           for (var j = 0; j < yi.Count; j++)
                               r[i++] = wi[j] * (yi[j] - xbi[j]);
                       }
                       return r;
                   };
        }

        /// <summary>
        /// Gradient for weighted <see cref="MatchPaglis(Mixture,double,Model,GeometriesBase&lt;Models.R&gt;,GeometriesBase&lt;Models.Spectrum&gt;,GeometriesBase&lt;Models.R&gt;,Nullable&lt;float&gt;)"/>.
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance gradient of the mixture.</param>
        /// <param name="weights">Pointwise weights multiplied with the gradients, should be positive or zero.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="FunctionGradient{T, R}"/> returning gradient</returns>
        /// <exception cref="System.ArgumentException"><para><paramref name="model"/> does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para>Geometries from <paramref name="weights"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static FunctionGradient<double[], double[]> MatchPaglisGradient(Mixture start, double fraction, Model model, GeometriesBase<Spectrum> weights, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (!weights.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from weights and model.Instrument must match.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");
            // The weights are restricted once to the instrument ranges. The delegate indexes them
            // by geometry key to line up with the model gradient.
            var W = new Geometries<Spectrum>(model.Instrument.Count);
            var n = 0;
            foreach (var geo in model.Instrument)
            {
                W.Add(geo.Key, weights[geo.Key].GetRanged(geo.Value));
                n += geo.Value.Count;
            }

            return delegate(double[] x, double[] y, double precision)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                       var p = model.PredictGradient(mix, background, thickness);
                       var k = 0;
                       var j = 0;
                       var r = new double[p.Count][];
                       foreach (var gs in p)
                       {
                           j = 0;
                           r[k] = new double[n];
                           foreach (var geo in gs.Value)
                           {
                               var wi = W[geo.Key];
                               // The loop runs over the weight count per geometry. It therefore
                               // assumes the gradient spectrum for that geometry has at least as
                               // many points.
                               for (int i = 0; i < wi.Count; i++)
                                   r[k][j++] = fraction * wi[i] * geo.Value[i];
                           }
                           k++;
                       }
                       return r;
                   };
        }

        /// <summary>
        /// Adapter returning the three color coordinate differences per geometry of the color predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to every target.
        /// </summary>
        /// <typeparam name="T">Type derived from <see cref="Coordinate"/>.</typeparam>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="targets">Target colors per geometry.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning the vector of color coordinate differences of the prediction to <paramref name="targets"/></returns>
        /// <exception cref="System.ArgumentException"><see cref="Mixture.Ingredients"/> of <paramref name="start"/> are not supported by <paramref name="model"/>.</exception>
        public static Function<double[], double[]> MatchPaglis<T>(Mixture start, double fraction, Model model, IEnumerable<GeometriesBase<T>> targets, GeometriesBase<R> background = null, float? thickness = null)
            where T: Coordinate
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");

            // Three entries are reserved per target geometry that matches the instrument. The
            // delegate must match exactly the same geometries so that i ends at n.
            var n = 0;
            foreach (var xb in targets)
            {
                foreach (var geo in model.Instrument.GetMatching<T>(xb))
                    n += 3;
            }

            return delegate(double[] x)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                       var y = model.Predict(mix, background, thickness);
                       var i = 0;
                       var r = new double[n];
                       // targets is enumerated again on each call. It must yield the same sequence
                       // as when n was counted, or the array length no longer fits.
                       var te = targets.GetEnumerator();
                       while (te.MoveNext())
                       {
                           foreach (var geo in y.GetMatching<T>(te.Current))
                           {
                               var xb = te.Current[geo];
                               var xbXYZ = xb.CMF;
                               // The prediction is converted to XYZ with the target's colour
                               // matching functions. MakeSame then expresses it in the target's
                               // coordinate type, so the three components are compared like for
                               // like.
                               var yi = y[geo].XYZ(geo, xbXYZ);
                               var xbiLab = xb.MakeSame(yi);
                               r[i++] = xbiLab.c0 - xb.c0;
                               r[i++] = xbiLab.c1 - xb.c1;
                               r[i++] = xbiLab.c2 - xb.c2;
                           }
                       }
                       return r;
                   };
        }

        /// <summary>
        /// Adapter returning the CMC scaled lightness, chroma and hue differences per geometry of the color predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to every target.
        /// </summary>
        /// <typeparam name="T">Type derived from <see cref="Coordinate"/>.</typeparam>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="targets">Target colors per geometry.</param>
        /// <param name="wadeApproximation">Lightness, chroma and hue weights per <see cref="Geometry"/>; geometries without weights are skipped.</param>
        /// <param name="accurateWade">True to scale the differences so that their squared sum per geometry equals the weighted CMC color difference, using <see cref="System.Math.Sqrt(double)"/>.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning the vector of scaled differences of the prediction to <paramref name="targets"/></returns>
        /// <exception cref="System.ArgumentException"><see cref="Mixture.Ingredients"/> of <paramref name="start"/> are not supported by <paramref name="model"/>.</exception>
        public static Function<double[], double[]> MatchPaglis<T>(Mixture start, double fraction, Model model, IEnumerable<GeometriesBase<T>> targets, GeometriesBase<LCHweights> wadeApproximation, bool accurateWade = true, GeometriesBase<R> background = null, float? thickness = null)
            where T : Coordinate
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");

            // The target Lab, LCh and CMC scaling are computed once, outside the delegate. They
            // depend only on the targets, so the optimizer does not recompute them on every
            // evaluation.
            var targetsLabCh = new List<GeometriesBase<LabChCMC>>();
            foreach (var xb in targets)
            {
                var xbLab = new Geometries<LabChCMC>(xb.Count);
                foreach (var kvp in xb)
                {
                    var lab = kvp.Value.Lab;
                    var labCh = kvp.Value.LCh;
                    xbLab.Add(kvp.Key, new LabChCMC() { Lab = lab, LCh = labCh, CMC = new CmcScaling(lab.L, lab.a, lab.b, labCh.C) });
                }
                targetsLabCh.Add(xbLab);
            }
            // The result length is fixed here from the same matching and weight test the delegate
            // uses, three entries per matched geometry with weights. If the two ever disagree, the
            // delegate either overruns or leaves trailing zeros.
            var n = 0;
            foreach (var xb in targetsLabCh)
            {
                foreach (var geo in model.Instrument.GetMatching<LabChCMC>(xb))
                {
                    // Geometries without an entry in the weights contribute nothing and take no
                    // slots in the result.
                    if (wadeApproximation.ContainsKey(geo))
                        n += 3;
                }
            }
            return delegate(double[] x)
            {
                var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                var y = model.Predict(mix, background, thickness);
                var i = 0;
                var r = new double[n];
                for (var j = 0; j < targetsLabCh.Count; j++)
                {
                    var xb = targetsLabCh[j];
                    foreach (var geo in y.GetMatching<LabChCMC>(xb))
                    {
                        if (wadeApproximation.ContainsKey(geo))
                        {
                            var xbi = xb[geo];
                            var s = xbi.CMC;
                            var wade = wadeApproximation[geo];
                            var yiLab = y[geo].XYZ(geo, xbi.Lab.CMF).Lab;
                            var yiLabCh = yiLab.LCh;
                            var d0 = yiLab.L - xbi.Lab.L;
                            var d1 = yiLab.a - xbi.Lab.a;
                            var d2 = yiLab.b - xbi.Lab.b;
                            var dc = yiLabCh.C - xbi.LCh.C;
                            // The signed hue difference is rebuilt from the Lab distance: dH² =
                            // da² + db² − dC². The Max(0, …) guards against a tiny negative value
                            // from rounding, which would make Sqrt return NaN. Its sign follows
                            // the hue-angle difference taken the short way round the 0/360
                            // wrap, into (-180, 180] as in Compair.
                            var hd = yiLabCh.h - xbi.LCh.h;
                            var dh = Math.Sign(hd - 360 * Math.Ceiling((hd - 180) / 360)) * Math.Sqrt(Math.Max(0, d1 * d1 + d2 * d2 - dc * dc));
                            // Each difference is divided by its CMC scaling factor from the target
                            // and by the per-geometry weight. A zero weight or scaling factor
                            // makes the term infinite.
                            d0 /= s.Sl * wade.l;
                            dc /= s.Sc * wade.c;
                            dh /= s.Sh * wade.h;
                            if (accurateWade)
                            {
                                // Scaling each term by sqrt(w)·|d|^(-1/2) makes the squared sum of
                                // the three terms equal w·|d|, where |d| is the CMC distance. For
                                // example, with d0=3, dc=4, dh=0 and w=1, |d| is 5 and te is
                                // 5^(-1/2), so the squares sum to 9/5 + 16/5 = 5. If all three
                                // differences are zero, Pow(0, -0.25) is infinity and the result
                                // is NaN rather than 0.
                                var te = Math.Sqrt(wade.w) * Math.Pow(d0*d0 + dc*dc + dh*dh, -0.25);
                                d0*=te;
                                dc *= te;
                                dh *= te;
                            }
                            r[i++] = d0;
                            r[i++] = dc;
                            r[i++] = dh;
                        }
                    }
                }
                return r;
            };
        }
        #endregion

        #region Pointwise distance

        /// <summary>
        /// Adapter returning the sum of squared pointwise differences of the reflectance predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to <paramref name="target"/>.
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="target">Target reflectance per geometry.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning the sum of the squared pointwise differences of the prediction to <paramref name="target"/></returns>
        /// <exception cref="System.ArgumentException"><para>Model does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="target"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static Function<double[], double> Match(Mixture start, double fraction, Model model, GeometriesBase<R> target, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (!target.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from target and model.Instrument must match.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");

            return delegate(double[] x)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                       var y = model.Predict(mix, background, thickness);
                       double z = 0;
                       // Only geometries present in both the prediction and the target add to the
                       // sum. An empty match yields 0.
                       foreach (var geo in y.GetMatching<R>(target))
                       {
                           var d = y[geo] - target[geo];
                           // Multiply works in place, so d becomes the squared differences. d is a
                           // fresh difference each time, so target is left unchanged.
                           d.Multiply(d);
                           z += d.Sum();
                       }

                       return z;
                   };
        }

        /// <summary>
        /// Gradient for <see cref="Match(Mixture,double,Model,GeometriesBase&lt;Models.R&gt;,GeometriesBase&lt;Models.R&gt;,Nullable&lt;float&gt;)"/>.
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance and its gradient for the mixture.</param>
        /// <param name="target">Target reflectance per geometry.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="FunctionGradient{T, R}"/> returning the gradient of the sum of squared pointwise differences for every ingredient</returns>
        /// <exception cref="System.ArgumentException"><para>Model does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="target"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static FunctionGradient<double[], double> MatchGradient(Mixture start, double fraction, Model model, GeometriesBase<R> target, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (!target.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from target and model.Instrument must match.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");
            // The derivative of Σ(y−t)² with respect to each quantity is 2·Σ(y−t)·∂y, times the
            // chain factor fraction from start + fraction·x.
            return delegate(double[] x, double y, double precision)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);

                       var y0 = model.Predict(mix, background, thickness);

                       var dy = model.PredictGradient(mix, background, thickness);

                       var x0 = 0;
                       // One entry is produced per ingredient of start. This relies on
                       // PredictGradient returning ingredients in the same order and count.
                       double[] r = new double[start.Count];
                       double r0;
                       foreach (var dyi in dy)
                       {
                           r0 = 0;
                           foreach (var geo in y0.GetMatching<R>(target))
                           {
                               var d = y0[geo] - target[geo];
                               d.Multiply(dyi.Value[geo]);
                               r0 += 2 * d.Sum();
                           }
                           r[x0++] = fraction * r0;
                       }
                       return r;
                   };
        }

        /// <summary>
        /// Adapter returning the weighted sum of squared pointwise differences of the reflectance predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to <paramref name="target"/>.
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="target">Target reflectance per geometry.</param>
        /// <param name="weights">Pointwise weights multiplied with the squared differences, should be positive or zero.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning the weighted sum of the squared pointwise differences of the prediction to <paramref name="target"/></returns>
        /// <exception cref="System.ArgumentException"><para>Model does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="target"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="weights"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static Function<double[], double> Match(Mixture start, double fraction, Model model, GeometriesBase<R> target, GeometriesBase<Spectrum> weights, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (!target.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from target and model.Instrument must match.");
            if (!weights.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from weights and model.Instrument must match.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");

            return delegate(double[] x)
            {
                var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                var y = model.Predict(mix, background, thickness);
                double z = 0;
                foreach (var geo in y.GetMatching<R>(target))
                {
                    var d = y[geo] - target[geo];
                    d.Multiply(d);
                    // The weight multiplies the squared difference, so a weight of zero removes
                    // that point from the objective.
                    d.Multiply(weights[geo]);
                    z += d.Sum();
                }

                return z;
            };
        }

        /// <summary>
        /// Gradient for weighted <see cref="Match(Mixture,double,Model,GeometriesBase&lt;Models.R&gt;,GeometriesBase&lt;Models.Spectrum&gt;,GeometriesBase&lt;Models.R&gt;,Nullable&lt;float&gt;)"/>.
        /// </summary>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance and its gradient for the mixture.</param>
        /// <param name="target">Target reflectance per geometry.</param>
        /// <param name="weights">Pointwise weights multiplied with the products of differences and gradients, should be positive or zero.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="FunctionGradient{T, R}"/> returning gradient</returns>
        /// <exception cref="System.ArgumentException"><para>Model does not support <see cref="Mixture.Ingredients"/> of <paramref name="start"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="target"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="weights"/> does not match <see cref="Model.Instrument"/>.</para><para>-or-</para><para><see cref="Geometries{T}"/> from <paramref name="background"/> does not match <see cref="Model.Instrument"/>.</para></exception>
        public static FunctionGradient<double[], double> MatchGradient(Mixture start, double fraction, Model model, GeometriesBase<R> target, GeometriesBase<Spectrum> weights, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            if (!target.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from target and model.Instrument must match.");
            if (!weights.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from weights and model.Instrument must match.");
            if (background != null && !background.Is<Range>(model.Instrument))
                throw new ArgumentException("Geometries from background and model.Instrument must match.");
            return delegate(double[] x, double y, double precision)
            {
                var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);

                var y0 = model.Predict(mix, background, thickness);

                var dy = model.PredictGradient(mix, background, thickness);

                var x0 = 0;
                double[] r = new double[start.Count];
                double r0;
                foreach (var dyi in dy)
                {
                    r0 = 0;
                    foreach (var geo in y0.GetMatching<R>(target))
                    {
                        var d = y0[geo] - target[geo];
                        d.Multiply(dyi.Value[geo]);
                        // Each weight multiplies the product of difference and derivative, which
                        // matches the derivative of the weighted sum in the value adapter.
                        d.Multiply(weights[geo]);
                        r0 += 2 * d.Sum();
                    }
                    r[x0++] = fraction * r0;
                }
                return r;
            };
        }

        /// <summary>
        /// Adapter returning the sum of the CIE L*a*b* color differences per geometry of the color predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to every target.
        /// </summary>
        /// <typeparam name="T">Type derived from <see cref="Coordinate"/>.</typeparam>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="targets">Target colors per geometry.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning the sum of the color differences of the prediction to <paramref name="targets"/></returns>
        /// <exception cref="System.ArgumentException"><see cref="Mixture.Ingredients"/> of <paramref name="start"/> are not supported by <paramref name="model"/>.</exception>
        public static Function<double[], double> Match<T>(Mixture start, double fraction, Model model, IEnumerable<GeometriesBase<T>> targets, GeometriesBase<R> background = null, float? thickness = null)
            where T : Coordinate
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");

            // The objective sums the Euclidean ΔE*ab over all matched geometries of all targets,
            // without squaring the terms.
            return delegate(double[] x)
                   {
                       var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                       var y = model.Predict(mix, background, thickness);
                       double z = 0;
                       foreach (var xb in targets)
                       {
                           foreach (var geo in y.GetMatching<T>(xb))
                           {
                               var xbi = xb[geo];
                               z +=
                                   (xbi.MakeSame(y[geo].XYZ(geo, xb[geo].CMF)) -
                                   xbi).dEab();
                           }
                       }

                       return z;
                   };
        }

        /// <summary>
        /// Adapter returning the sum of the weighted CMC color differences per geometry of the color predicted by <paramref name="model"/> for <paramref name="start"/> plus <paramref name="fraction"/> times the quantities of every <see cref="Ingredient"/> to every target.
        /// </summary>
        /// <typeparam name="T">Type derived from <see cref="Coordinate"/>.</typeparam>
        /// <param name="start">Mixture to which the quantities are added.</param>
        /// <param name="fraction">Factor applied to all of the quantities.</param>
        /// <param name="model">Model predicting the reflectance of the mixture.</param>
        /// <param name="targets">Target colors per geometry.</param>
        /// <param name="wade">Lightness, chroma and hue weights per <see cref="Geometry"/>; geometries without weights are skipped.</param>
        /// <param name="background">Optional background reflectance passed to the model.</param>
        /// <param name="thickness">If specified, this value is used in preference to <see cref="Model.Thickness"/> for the duration of this call.</param>
        /// <returns><see cref="Function{T, R}"/> returning the sum of the weighted color differences of the prediction to <paramref name="targets"/></returns>
        /// <exception cref="System.ArgumentException"><see cref="Mixture.Ingredients"/> of <paramref name="start"/> are not supported by <paramref name="model"/>.</exception>
        public static Function<double[], double> Match<T>(Mixture start, double fraction, Model model, IEnumerable<GeometriesBase<T>> targets, GeometriesBase<LCHweights> wade, GeometriesBase<R> background = null, float? thickness = null)
            where T : Coordinate
        {
            if (start == null)
                throw new ArgumentNullException("start");
            if (!model.Supports(start.Ingredients))
                throw new ArgumentException("Model does not support start.Ingredients.");
            return delegate(double[] x)
            {
                var mix = start + fraction * new Mixture(start.Ingredients, x, model.Unit);
                var y = model.Predict(mix, background, thickness);
                double z = 0;
                foreach (var xb in targets)
                {
                    foreach (var geo in y.GetMatching<T>(xb))
                    {
                        // A geometry lacking weights is skipped, as in the CMC residual adapter.
                        if (wade.ContainsKey(geo))
                            z +=
                                (xb[geo].MakeSame(y[geo].XYZ(geo, xb[geo].CMF)) -
                                (Coordinate)xb[geo]).dEcmc(wade[geo]);
                    }
                }
                return z;
            };
        }
        #endregion

        /// <summary>
        /// This holds a target's precomputed Lab, LCh and CMC scaling, so each evaluation reuses
        /// them instead of converting the target again.
        /// </summary>
        struct LabChCMC
        {
            public Lab Lab;
            public LCh LCh;
            public CmcScaling CMC;
        }
    }
}
#endregion
