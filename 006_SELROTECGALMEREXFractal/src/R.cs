using System;
using System.Collections.Generic;
using System.Diagnostics;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal
{
	[DebuggerTypeProxy(typeof(DebugView))]
	public class R : ICloneable, IRanged, IEnumerable<double>, IStreamable
	{
		/// <summary>
		/// The default gloss correction.
		/// </summary>
		public static double DefaultGlossCorrection = 0.032;

		readonly double[] values;

		/// <summary>
		/// The wavelength range this Spectrum covers
		/// </summary>
		public Range Range { get; private set; }

		/// <summary>
		/// Gloss correction.
		/// Correction of the wavelength-independent constant to get a black reflectance value closer to 0%.
		/// No negative values are allowed.
		/// </summary>
		public double GlossCorrection { get; internal set; }

		R(double glossCorrection, Range range)
		{
			// Zero is accepted; only negative values are rejected.
			if (glossCorrection < 0)
				throw new ArgumentOutOfRangeException("glossCorrection", glossCorrection, "Gloss correction must be positive.");

			GlossCorrection = glossCorrection;
			Range = range;
			values = new double[Range.Count];
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SELROTEC.GALMEREX.Fractal.R"/> class.
		/// </summary>
		/// <param name="glossCorrection">Gloss correction.</param>
		/// <param name="range">The range.</param>
		/// <param name="values">The reflectance values. The size of the array must match the count value in <paramref name="range"/>.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">glossCorrection is negative.</exception>
		/// <exception cref="System.ArgumentNullException">values is null.</exception>
		/// <exception cref="System.ArgumentException">Length of values mis-match with the range parameter.</exception>
		public R(double glossCorrection, Range range, params double[] values)
		{
			if (glossCorrection < 0)
				throw new ArgumentOutOfRangeException("glossCorrection", glossCorrection, "Gloss correction must be positive.");

			if (values == null)
				throw new ArgumentNullException("values");
			if (values.Length != range.Count)
				throw new ArgumentException("Length of values must match range.Count");

			GlossCorrection = glossCorrection;
			// The array is kept, not copied, so later changes by the caller show in this instance.
			this.values = values;
			Range = range;
		}

		/// <summary>
		/// Creates a new random instance of the <see cref="R"/> class.
		/// </summary>
		/// <param name="glossCorrection">Gloss correction to be used by this <see cref="R"/>.</param>
		/// <param name="range">The range for the values.</param>
		/// <param name="min">The lower limit for the random value.</param>
		/// <param name="max">The upper limit for the random value.</param>
		/// <param name="wildness">
		/// How many interpolation points along the range should be randomly generated.
		/// Must exceed one for this range to have a meaning.
		/// The more points there are, the wilder the reflectance will jump between the
		/// stages.
		/// </param>
		public static R CreateRandom(double glossCorrection, Range range, double min, double max, int wildness)
		{
			if (wildness < 2)
				throw new ArgumentOutOfRangeException("wildness", wildness, "Wildness factor must exceed one.");

			var X = new double[wildness];
			var Y = new double[wildness];
			// Spline knots evenly spaced on [0, 1]; wildness 3 gives 0, 0.5, 1.
			var factor = 1.0 / (X.Length - 1);
			for (int i = 0; i < X.Length; ++i)
			{
				X[i] = i * factor;
				Y[i] = Randomizer.Default.NextDouble();
			}
			var S = Spline.Natural(X, Y);

			var values = new double[range.Count];
			var delta = max - min;
			// Samples the spline at evenly spaced points on [0, 1]. A range of one value gives a
			// factor of infinity here.
			factor = 1.0 / (values.Length - 1);
			for (int i = 0; i < values.Length; ++i)
			{
				// Maps the spline value s to min + delta / (1 + 10 s²): s = 0 gives max, s = 1
				// gives min + delta / 11. Every value lies in (min, max] when max exceeds min.
				values[i] = min + delta / (1.0 + 10.0 * Helper.Faster.Sqr(S(i * factor)));
			}

			return new R(glossCorrection, range, values);
		}

		/// <summary>
		/// Gets or sets the reflectance value at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		public double this[int index]
		{
			get { return values[index]; }
			internal set { values[index] = value; }
		}

		/// <summary>
		/// Copies the values from a source to a target spectrum.
		/// </summary>
		/// <param name="source">The source values.</param>
		/// <param name="target">The target.</param>
		internal static void CopyValues(R source, R target)
		{
			// Differing ranges: the source is resampled onto the target's range first, so the
			// values land in the caller's target object.
			if (source.Range != target.Range)
			{
				source = source.GetRanged(target.Range);
			}

			// Copies only the shorter length; extra target values stay as they were.
			Array.Copy(source.values, target.values, Math.Min(source.values.Length, target.values.Length));
			target.GlossCorrection = source.GlossCorrection;
		}

		internal static void CopyValues(R source, double[] target, out double glossCorrection)
		{
			if (source.values.Length != target.Length)
				throw new ArgumentException("source.Range.Length doesn't match target.Length");

			Array.Copy(source.values, target, source.values.Length);
			glossCorrection = source.GlossCorrection;
		}

		internal static void CopyValues(double[] source, double glossCorrection, R target)
		{
			if (source.Length != target.values.Length)
				throw new ArgumentException("source.Length doesn't match target.Range.Length");

			Array.Copy(source, target.values, source.Length);
			target.GlossCorrection = glossCorrection;
		}

		internal static void ClearValues(R target)
		{
			target.GlossCorrection = 0;
			Array.Clear(target.values, 0, target.values.Length);
		}

		/// <summary>
		/// Amount of reflectance values.
		/// </summary>
		public int Count { get { return values.Length; } }

		/// <summary>
		/// Calculate the XYZ colour space value for this reflectance.
		/// This function is useful in LINQ expressions.
		/// </summary>
		/// <param name="geo">Geometry of the illumination and observation.</param>
		/// <param name="cmf">Colour Matching Function.</param>
		/// <returns></returns>
		public XYZ XYZ(Geometry geo, CMF cmf)
		{
			try
			{
				return cmf.Apply(geo, this);
			}
			catch (Exception ex)
			{
				// Rethrows as ArgumentNullException when the failure came from a null cmf.
				if (cmf == null) throw new ArgumentNullException("cmf", ex);
				else throw ex;
			}
		}

		/// <summary>
		/// Radiosity calculation method that hides the Black and White background, given overBlack and overWhite measurements.
		/// </summary>
		/// <param name="overBlack">Reflectance over a black sample background.</param>
		/// <param name="overWhite">Reflectance over a white sample background.</param>
		/// <param name="overTin">Reflectance over a tin(-foil) sample background.</param>
		/// <param name="black">Black background reflectance (needed if <paramref name="overTin"/> is specified as <value>null</value>).</param>
		/// <param name="white">White background reflectance (needed if <paramref name="overTin"/> is specified as <value>null</value>).</param>
		/// <returns></returns>
		/// <remarks>
		/// This requires one black/white/tin measurement and two over black/white measurements.
		/// This is the simplest radiosity calculation given a set of measurements.
		/// The tin (tinfoil) over-measurement needs to be such that overTin = sample + tin.
		/// </remarks>
		public static R Hiding(R overBlack, R overWhite, R overTin = null, R black = null, R white = null)
		{
			try
			{
				if (overBlack.GlossCorrection != overWhite.GlossCorrection)
					throw new ArgumentException("overBlack, overWhite and overTin should have the same gloss correction specified.");

				if (overTin != null && overBlack.GlossCorrection != overTin.GlossCorrection)
					throw new ArgumentException("overBlack, overWhite and overTin should have the same gloss correction specified.");

				Spectrum Wo = (Spectrum)overWhite;
				Spectrum Bo = (Spectrum)overBlack;

				// If there is a tinfoil measurement, use this as the three-point measurement
				if (overTin != null && (overBlack - overWhite).AverageAccurate() < 0.01)
				{
					Spectrum T = (Spectrum)overTin;
					return ((Bo + Wo + T) / 3.0).R(overTin.GlossCorrection);
				}

				Spectrum W = (Spectrum)white;
				Spectrum B = (Spectrum)black;

				// Hiding radiosity part calculation
				return ((Bo + Wo) / 2.0 * (Wo - Bo) / (W - B) + Bo).R(overWhite.GlossCorrection);

			}
			catch (Exception ex)
			{
				// Null arguments surface as whatever the body throws first; these checks turn that
				// into ArgumentNullException naming the first null argument, keeping the original
				// as inner exception. overTin is not checked because null is allowed here.
				if (overBlack == null) throw new ArgumentNullException("overBlack", ex);
				if (overWhite == null) throw new ArgumentNullException("overWhite", ex);
				if (black == null) throw new ArgumentNullException("black", ex);
				if (white == null) throw new ArgumentNullException("white", ex);
				else throw ex;
			}
		}

		/// <summary>
		/// Radiosity calculation method that uses a difference comparison function to select the best case for Black-White-Hiding calculations.
		/// </summary>
		/// <param name="overBlack">Reflectance over a black sample background.</param>
		/// <param name="overWhite">Reflectance over a white sample background.</param>
		/// <param name="overTin">Reflectance over a tin(-foil) sample background.</param>
		/// <param name="black">Black background reflectance.</param>
		/// <param name="white">White background reflectance.</param>
		/// <param name="difference">Radiosity measurements comparison method to find the case most linear-appearing.</param>
		/// <param name="criterion">Difference below this value is good. Difference above need to be discarded.</param>
		/// <returns>Returns calculated inherent Radiosity</returns>
		/// <remarks>
		/// As per <see cref="Hiding"/>, this requires one black/white/tin measurement and two over black/white measurements.
		/// </remarks>
		public static R HidingMascot(R overBlack, R overWhite, R overTin, R black, R white, Func<R, R, double> difference, double criterion)
		{
			if (criterion < 0) throw new ArgumentOutOfRangeException("criterion", criterion, "criterion should be positive");

			try
			{
				if (overBlack.GlossCorrection != overWhite.GlossCorrection || overBlack.GlossCorrection != overTin.GlossCorrection)
					throw new ArgumentException("overBlack, overWhite and overTin should have the same gloss correction specified.");

				// All three gloss corrections are equal by now, so this average equals each of
				// them.
				var glossCorrection = (overBlack.GlossCorrection + overWhite.GlossCorrection + overTin.GlossCorrection) / 3.0;

				// When over-white and over-black are close enough, one measured curve is returned
				// as it is rather than a computed one; overTin wins if it is also close to
				// overBlack.
				if (difference(overWhite, overBlack) <= criterion)
				{
					if (difference(overTin, overBlack) <= criterion) return overTin;
					else return overWhite;
				}

				Spectrum Wo = (Spectrum)overWhite;
				Spectrum Bo = (Spectrum)overBlack;
				Spectrum T = (Spectrum)overTin;

				// Note the sign: here the difference is overWhite minus overBlack, with threshold
				// -0.01, so the hiding formula is used unless over-black is clearly the brighter
				// one; otherwise the three over-readings are averaged.
				if ((overWhite - overBlack).AverageAccurate() > -0.01)
				{
					Spectrum W = (Spectrum)white;
					Spectrum B = (Spectrum)black;

					// Hiding radiosity part calculation
					return ((0.5 * (Wo + Bo)) / (W - B) * (Wo - Bo) + Bo).R(glossCorrection);
				}

				return ((Wo + Bo + T) / 3.0).R(glossCorrection);

			}
			catch (Exception ex)
			{
				if (overBlack == null) throw new ArgumentNullException("overBlack", ex);
				if (overWhite == null) throw new ArgumentNullException("overWhite", ex);
				if (black == null) throw new ArgumentNullException("black", ex);
				if (white == null) throw new ArgumentNullException("white", ex);
				if (difference == null) throw new ArgumentNullException("difference", ex);
				else throw ex;
			}
		}

		static void stack(Spectrum R1, Spectrum T1, Spectrum R2, Spectrum T2, out Spectrum R, out Spectrum T)
		{
			try
			{
				// Fast path for identical ranges: computes per index without building intermediate
				// spectra or resampling.
				if (T1.Range == R1.Range && R2.Range == R1.Range && T2.Range == R1.Range)
				{
					// Ugly but should execute much faster to reduce GetRanged calls during stack
					var Rs = new double[R1.Range.Count];
					var Ts = new double[R1.Range.Count];
					for (int i = 0; i < Rs.Length; ++i)
					{
						// Layer combination: reflectance R1 + T1² R2 / (1 - R1 R2), transmittance
						// T1 T2 / (1 - R1 R2). Example: R1 0.2, T1 0.5, R2 0.4, T2 0.6 gives
						// divider 0.92, R ≈ 0.309, T ≈ 0.326. R1 R2 of 1 divides by zero.
						var divider = 1 - R1[i] * R2[i];
						Rs[i] = R1[i] + T1[i] * T1[i] * R2[i] / divider;
						Ts[i] = T1[i] * T2[i] / divider;
					}
					R = new Spectrum(R1.Range, Rs);
					T = new Spectrum(R1.Range, Ts);
					return;
				}

				{
					// Mixed ranges: the Spectrum operators handle range matching element-wise.
					Spectrum divider = 1 - R1 * R2;
					R = R1 + T1 * T1 * R2 / divider;
					T = T1 * T2 / divider;
				}
			}
			catch (Exception ex)
			{
				if (R1 == null) throw new ArgumentNullException("R1", ex);
				if (T1 == null) throw new ArgumentNullException("T1", ex);
				if (R2 == null) throw new ArgumentNullException("R2", ex);
				if (T2 == null) throw new ArgumentNullException("T2", ex);
				else throw ex;
			}
		}

		public static void Stack(R[] R, Spectrum[] T, double gloss, out R Rstack, out Spectrum Tstack)
		{
			try
			{
				if (R.Length != T.Length) throw new ArgumentException("R and T must have equal length.");

				// Layer 0 starts the stack; each later layer is placed in front of the running
				// result, so array order is stacking order.
				Spectrum Rs = (Spectrum)R[0];
				Tstack = T[0];

				for (int i = 1; i < R.Length; ++i)
				{
					if (R[i].GlossCorrection != R[0].GlossCorrection)
						throw new ArgumentException("Gloss correction must match between all reflectance curves.")
						{
							Data =
							{
								{ "GlossCorrection", R[0].GlossCorrection },
								{ "R[i]", R[i] },
								{ "R", R }
							}
						};

					// The new layer is passed first, in the R1/T1 slot, and the accumulated stack
					// second.
					stack((Spectrum)R[i], T[i], Rs, Tstack, out Rs, out Tstack);
				}

				// The result takes the gloss argument, not the gloss of the inputs.
				Rstack = Rs.R(gloss);
			}
			catch (Exception ex)
			{
				if (R == null) throw new ArgumentNullException("R", ex);
				if (T == null) throw new ArgumentNullException("T", ex);
				if (R.Length == 0) throw new ArgumentException("R must contain elements.");
				for (int i = 0; i < R.Length; ++i)
				{
					if (R[i] == null) throw new ArgumentException(String.Format("R[{0}] must not be null.", i));
					if (T[i] == null) throw new ArgumentException(String.Format("T[{0}] must not be null.", i));
				}
				throw ex;
			}
		}
		public R Stack(R[] R, Spectrum[] T)
		{
			try
			{
				if (R.Length != T.Length) throw new ArgumentException("R and T must have equal length.");

				Spectrum Rs = (Spectrum)this;
				// The starting transmittance is a new Spectrum over this range; the loop stops at
				// the shorter of R and T.
				Spectrum Ts = new Spectrum(Rs.Range);

				for (int i = 0; i < R.Length && i < T.Length; ++i)
				{
					if (R[i].GlossCorrection != GlossCorrection)
						throw new ArgumentException("Gloss correction in R[" + i + "] doesn't match this.GlossCorrection.")
						{
							Data =
							{
								{ "this.GlossCorrection", GlossCorrection },
								{ "R[i]", R[i] },
								{ "this", this }
							}
						};

					stack((Spectrum)R[i], T[i], Rs, Ts, out Rs, out Ts);
				}

				return Rs.R(GlossCorrection);
			}
			catch (Exception ex)
			{
				if (R == null) throw new ArgumentNullException("R", ex);
				if (T == null) throw new ArgumentNullException("T", ex);
				if (R.Length == 0) throw new ArgumentException("R must contain elements.");
				for (int i = 0; i < R.Length; ++i)
				{
					if (R[i] == null) throw new ArgumentException(String.Format("R[{0}] must not be null.", i));
					if (T[i] == null) throw new ArgumentException(String.Format("T[{0}] must not be null.", i));
				}
				throw ex;
			}
		}

		public R GetRanged(Range to)
		{
			// Returns this same instance, not a copy, when nothing needs resampling.
			if (this.Range == to && values.Length == to.Count) return this;
			var range = new double[to.Count];
			// With at most one value or non-overlapping ranges, no interpolation is done: the
			// result stays all zero, except a single value carried into a single-point target.
			if (values.Length <= 1 || this.Range.End < to.Offset || to.End < this.Range.Offset)
			{
				if (values.Length == 1 && range.Length == 1) range[0] = values[0];
			}
			else
			{
				Spectrum.InterpolateCIE(values, this.Range, range, to);
			}
			return new R(GlossCorrection, to, range);
		}

		static void matchRanges(ref R a, ref R b)
		{
			try
			{
				var range = Range.MatchRanges(a.Range, b.Range);
				a = a.GetRanged(range);
				b = b.GetRanged(range);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				if (b == null) throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}
		static void matchRanges(ref R a, ref Spectrum b)
		{
			try
			{
				var range = Range.MatchRanges(a.Range, b.Range);
				a = a.GetRanged(range);
				b = b.GetRanged(range);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				if (b == null) throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Shifts the values by the specified amount of sample steps
		/// </summary>
		/// <param name="shift">The shift amount.</param>
		public R Shift(int shift)
		{
			// Offset plus shift must stay within 0..4095. Only the offset moves; values keep their
			// index, so each value now maps to a wavelength shift steps away.
			if (Range.Offset + shift < 0 || (4095 < (Range.Offset + shift)))
				throw new ArgumentOutOfRangeException("shift", shift, "Range.Offset + shift must equal or exceed zero but not exceed 4095.");

			var result = new R(GlossCorrection, new Range(Range.Offset + shift, Range.Count, Range.Step, false));
			Array.Copy(values, result.values, Math.Min(values.Length, result.values.Length));
			return result;
		}

		public static R operator *(R a, double b)
		{
			try
			{
				var values = new double[a.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = a.values[i] * b;

				return new R(a.GlossCorrection, a.Range, values);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				else throw ex;
			}
		}
		public static R operator *(double a, R b)
		{
			try
			{
				var values = new double[b.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = b.values[i] * a;
				return new R(b.GlossCorrection, b.Range, values);
			}
			catch (Exception ex)
			{
				if (b == null) throw new ArgumentNullException("b", ex);
				else throw ex;
			}
		}
		public static R operator /(R a, double b)
		{
			try
			{
				var values = new double[a.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = a.values[i] / b;
				return new R(a.GlossCorrection, a.Range, values);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				else throw ex;
			}
		}
		/// <summary>
		/// Result is a Spectrum without gloss correction; a zero value yields infinity.
		/// </summary>
		public static Spectrum operator /(double b, R a)
		{
			try
			{
				var values = new double[a.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = b / a.values[i];
				return new Spectrum(a.Range, values);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				else throw ex;
			}
		}
		public static R operator +(R a, Spectrum b)
		{
			try
			{
				// Different ranges are resampled to a matched range before adding; the loop also
				// stops at the shorter curve, leaving any rest at zero.
				if (a.Range != b.Range) matchRanges(ref a, ref b);
				var values = new double[a.values.Length];
				var len = b.Range.Count;
				for (int i = 0; i < values.Length && i < len; ++i) values[i] = a.values[i] + b[i];
				return new R(a.GlossCorrection, a.Range, values);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				if (b == null) throw new ArgumentNullException("b", ex);
				else throw ex;
			}
		}
		public static R operator +(R a, double b)
		{
			try
			{
				var values = new double[a.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = a.values[i] + b;
				return new R(a.GlossCorrection, a.Range, values);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				else throw ex;
			}
		}
		public static R operator +(double a, R b)
		{
			try
			{
				var values = new double[b.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = b.values[i] + a;
				return new R(b.GlossCorrection, b.Range, values);
			}
			catch (Exception ex)
			{
				if (b == null) throw new ArgumentNullException("b", ex);
				else throw ex;
			}
		}
		public static Spectrum operator -(R a, R b)
		{
			try
			{
				if (a.Range != b.Range) matchRanges(ref a, ref b);
				var values = new double[a.values.Length];
				// Result is a Spectrum, not an R, and carries no gloss correction.
				for (int i = 0; i < values.Length && i < b.values.Length; ++i) values[i] = a.values[i] - b.values[i];
				return new Spectrum(a.Range, values);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				if (b == null) throw new ArgumentNullException("b", ex);
				else throw ex;
			}
		}
		public static R operator -(R a, double b)
		{
			try
			{
				var values = new double[a.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = a.values[i] - b;
				return new R(a.GlossCorrection, a.Range, values);
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				else throw ex;
			}
		}
		public static Spectrum operator -(double a, R b)
		{
			try
			{
				var values = new double[b.values.Length];
				for (int i = 0; i < values.Length; ++i) values[i] = a - b.values[i];
				return new Spectrum(b.Range, values);
			}
			catch (Exception ex)
			{
				if (b == null) throw new ArgumentNullException("b", ex);
				else throw ex;
			}
		}

		public object Clone()
		{
			// Deep copy: the new instance gets its own value array.
			var result = new R(GlossCorrection, Range);
			Array.Copy(values, result.values, values.Length);
			return result;
		}

		public static explicit operator Spectrum(R a)
		{
			try
			{
				// Values are copied so the Spectrum does not share storage with this curve.
				return new Spectrum(a.Range, (double[])a.values.Clone());
			}
			catch (Exception ex)
			{
				if (a == null) throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		public IEnumerator<double> GetEnumerator()
		{
			foreach (var v in values) yield return v;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach (var v in values) yield return v;
		}

		public override string ToString()
		{
			return SpectrumTypeDescriptor.ToString(Range, this);
		}

		public static R Decode(DecodeContext context)
		{
			try
			{
				var range = Range.Decode(context);
				var values = new double[range.Count];
				for (int i = 0; i < values.Length; ++i) values[i] = context.ReadDouble();
				return new R(context.ReadDouble(), range, values);
			}
			catch (Exception ex)
			{
				if (context == null) throw new ArgumentNullException("context", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Always returns false after writing.
		/// </summary>
		public bool Encode(EncodeContext context)
		{
			try
			{
				Range.Encode(context);
				for (int i = 0; i < values.Length; ++i) context.Write(values[i]);
				context.Write(GlossCorrection);
			}
			catch (Exception ex)
			{
				if (context == null) throw new ArgumentNullException("context", ex);
				throw ex;
			}

			return false;
		}

		[DebuggerDisplay("R (Count = {Count})", Name="{Range}")]
		internal class DebugView
		{
			readonly R r;
			public DebugView(R r)
			{
				if (r == null) throw new ArgumentNullException("r");
				this.r = r;
			}
			public int Count { get { return r.Count; } }
			public double GlossCorrection { get { return r.GlossCorrection; } }

			[DebuggerDisplay("{value}", Name="[{wave} nm]")]
			internal struct Wavelength { public Wavelength(int wavelength, double value) { this.wave = wavelength; this.value = value; } [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly int wave; [DebuggerBrowsable(DebuggerBrowsableState.Never)] readonly double value; }

			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public Wavelength[] Items
			{
				get
				{
					var result = new Wavelength[r.Count];
					// Pairs each value with the wavelength the range gives for that index, for
					// debugger display.
					for (int i = 0; i < r.Range.Count; ++i) result[i] = new Wavelength(r.Range[i], r[i]);
					return result;
				}
			}
		}
	}
}
