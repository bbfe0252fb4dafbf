using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	///   Holds a spectrum of real discrete numbers.
	/// </summary>
	/// <remarks>
	///   Any operations with multiple spectra will result in a ranged spectrum according to <see cref="Range.MatchRanges"/>.
	/// </remarks>
	[DebuggerTypeProxy(typeof(DebugView))]
	public class Spectrum : IRanged, IEnumerable<double>, ICloneable, IStreamable
	{
		private readonly double[] values;

		/// <summary>Gets the range of the spectrum.</summary>
		public Range Range { get; private set; }

		#region Constructors / Factories

		/// <summary>Creates a new empty spectrum of the specified range.</summary>
		public Spectrum(Range range)
		{
			Range = range;
			this.values = new double[Range.Count];
		}

		/// <summary>Creates a new spectrum of the specified range and values.</summary>
		/// <exception cref="ArgumentNullException">If values is NULL.</exception>
		/// <exception cref="ArgumentException">If Range.Count doesn't match the number of elements in values.</exception>
		public Spectrum(Range range, params double[] values)
		{
			if (values == null)
				throw new ArgumentNullException("values");
			if (values.Length != range.Count)
				throw new ArgumentException("Values must have range.Count elements.");
			Range = range;
			// The array is stored as given, so later changes the caller makes to it show up in
			// this spectrum.
			this.values = values;
		}

		/// <summary>Creates a new spectrum of the specified range and sets all values to the given number.</summary>
		public static Spectrum CreateConstant(Range range, double value)
		{
			var values = new double[range.Count];
			for (var i = 0; i < values.Length; i++)
				values[i] = value;
			return new Spectrum(range, values);
		}

		/// <summary>Creates a new spectrum of the specified range and sets all values to a random combination between the minimum and maximum values (uses <see cref="Randomizer.Default"/>).</summary>
		public static Spectrum CreateRandom(Range range, double min, double max)
		{
			var values = new double[range.Count];
			var mSub = max - min;
			for (var i = 0; i < values.Length; i++)
				values[i] = min + mSub * Randomizer.Default.NextDouble();
			return new Spectrum(range, values);
		}

		/// <summary>Creates a new spectrum of the specified range and sets all values to a random combination between the minimum and maximum values (uses <see cref="Randomizer.Default"/>).</summary>
		public static Spectrum CreateRandom(Range range, double min, double max, double dampening)
		{
			// Dampening outside [0, 1] would give blend weights outside [0, 1] and could push
			// values outside [min, max].
			if (dampening < 0 || dampening > 1)
				throw new ArgumentOutOfRangeException("dampening", dampening, "Dampening must be within [0-1]");
			var values = new double[range.Count];
			var mSub = max - min;
			// The first seed draw is never written directly. Each value blends a new draw with the
			// previous result, so higher dampening gives a smoother sequence: 0 gives independent
			// draws, and 1 repeats the seed for every value. Example: with dampening 0.5, a seed
			// of 0.2 and a draw of 0.6, the result is 0.4.
			double result = Randomizer.Default.NextDouble(), invDamp = 1 - dampening;
			for (var i = 0; i < values.Length; i++)
			{
				var random = Randomizer.Default.NextDouble();
				result = (invDamp * random) + (dampening * result);
				values[i] = min + (mSub * result);
			}
			return new Spectrum(range, values);
		}

		#endregion Constructors / Factories

		#region Accessors

		/// <summary>Gets the value at the specified index (index is not wavelength).</summary>
		public double this[int index]
		{
			get { return values[index]; }
			internal set { values[index] = value; }
		}

		internal static void CopyValues(Spectrum source, Spectrum target)
		{
			// When the ranges differ, the source is first resampled onto the target's grid, and
			// only the shorter length is copied.
			if (source.Range != target.Range)
			{
				source = source.GetRanged(target.Range);
			}
			Array.Copy(source.values, target.values, Math.Min(source.values.Length, target.values.Length));
		}

		internal static void CopyValues(Spectrum source, double[] target)
		{
			// These overloads do no resampling; the lengths must be equal or they throw.
			if (source.values.Length != target.Length)
				throw new ArgumentException("source.Range.Length doesn't match target.Length");
			Array.Copy(source.values, target, source.values.Length);
		}

		internal static void CopyValues(double[] source, Spectrum target)
		{
			if (source.Length != target.values.Length)
				throw new ArgumentException("source.Length doesn't match target.Range.Length");
			Array.Copy(source, target.values, source.Length);
		}

		internal static void ClearValues(Spectrum target)
		{
			Array.Clear(target.values, 0, target.values.Length);
		}

		#endregion Accessors

		#region Mathematic operations

		/// <summary>Gets the number of elements in the spectrum.</summary>
		public int Count
		{
			get { return values.Length; }
		}

		/// <summary>Performs Spectrum[i] = a[i] - b[i].</summary>
		/// <exception cref="ArgumentNullException">If either a or b is NULL.</exception>
		public static Spectrum operator -(Spectrum a, Spectrum b)
		{
			try
			{
				// Spectra on different grids are first resampled onto the grid from
				// Range.MatchRanges; the result uses that grid.
				if (a.Range != b.Range)
					matchRanges(ref a, ref b);
				var result = new double[a.Range.Count];
				// The loop is bounded by all three lengths, so a mismatch ends early and does not
				// throw.
				for (var i = 0; i < result.Length && i < a.values.Length && i < b.values.Length; i++)
					result[i] = a.values[i] - b.values[i];
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				// A null operand first shows as a NullReferenceException inside the try; the catch
				// turns it into ArgumentNullException for the operand that was null.
				if (a == null)
					throw new ArgumentNullException("a", ex);
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs this[i] -= b[i].</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		/// <exception cref="ArgumentException">If b.Range doesn't match this.Range.</exception>
		public void Subtract(Spectrum b)
		{
			try
			{
				// The in-place forms never resample: the ranges must match exactly, unlike the
				// operators.
				if (b.Range != this.Range)
					throw new ArgumentException("b.Range must match this.Range.", "b");
				for (var i = 0; i < values.Length && i < b.values.Length; i++)
					values[i] -= b.values[i];
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs Spectrum[i] = a[i] + b[i].</summary>
		/// <exception cref="ArgumentNullException">If either a or b is NULL.</exception>
		public static Spectrum operator +(Spectrum a, Spectrum b)
		{
			try
			{
				if (a.Range != b.Range)
					matchRanges(ref a, ref b);
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length && i < b.values.Length; i++)
					result[i] = a.values[i] + b.values[i];
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs this[i] += b[i] * c.</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		/// <exception cref="ArgumentException">If b.Range doesn't match this.Range.</exception>
		public void Add(Spectrum b, double c)
		{
			try
			{
				if (b.Range != this.Range)
					throw new ArgumentException("b.Range must match this.Range.", "b");
				for (var i = 0; i < values.Length && i < b.values.Length; i++)
					values[i] += b.values[i] * c;
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs Spectrum[i] = a[i] * b[i].</summary>
		/// <exception cref="ArgumentNullException">If either a or b is NULL.</exception>
		public static Spectrum operator *(Spectrum a, Spectrum b)
		{
			try
			{
				if (a.Range != b.Range)
					matchRanges(ref a, ref b);
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length && i < b.values.Length; i++)
					result[i] = a.values[i] * b.values[i];
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs this[i] *= b[i].</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		/// <exception cref="ArgumentException">If b.Range doesn't match this.Range.</exception>
		public void Multiply(Spectrum b)
		{
			try
			{
				if (b.Range != this.Range)
					throw new ArgumentException("b.Range must match this.Range.", "b");
				for (var i = 0; i < values.Length && i < b.values.Length; i++)
					values[i] *= b.values[i];
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs Spectrum[i] = a[i] / b[i].</summary>
		/// <exception cref="ArgumentNullException">If either a or b is NULL.</exception>
		public static Spectrum operator /(Spectrum a, Spectrum b)
		{
			try
			{
				if (a.Range != b.Range)
					matchRanges(ref a, ref b);
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length && i < b.values.Length; i++)
					result[i] = a.values[i] / b.values[i];
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs this[i] /= b[i].</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		/// <exception cref="ArgumentException">If b.Range doesn't match this.Range.</exception>
		public void Divide(Spectrum b)
		{
			try
			{
				if (b.Range != this.Range)
					throw new ArgumentException("b.Range must match this.Range.", "b");
				for (var i = 0; i < values.Length && i < b.values.Length; i++)
					values[i] /= b.values[i];
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs Spectrum[i] = a[i] * b.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum operator *(Spectrum a, double b)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = a.values[i] * b;
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Performs this[i] *= b.</summary>
		public void Multiply(double b)
		{
			for (var i = 0; i < values.Length; i++)
				values[i] *= b;
		}

		/// <summary>Performs Spectrum[i] = a * b[i].</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		public static Spectrum operator *(double a, Spectrum b)
		{
			try
			{
				var result = new double[b.Range.Count];
				for (var i = 0; i < result.Length && i < b.values.Length; i++)
					result[i] = b.values[i] * a;
				return new Spectrum(b.Range, result);
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs Spectrum[i] = a[i] / b.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum operator /(Spectrum a, double b)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = a.values[i] / b;
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}
		/// <summary>Performs this[i] /= b.</summary>
		public void Divide(double b)
		{
			for (var i = 0; i < values.Length; i++)
				values[i] /= b;
		}

		/// <summary>Performs Spectrum[i] = a / b[i].</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		public static Spectrum operator /(double a, Spectrum b)
		{
			try
			{
				var result = new double[b.Range.Count];
				for (var i = 0; i < result.Length && i < b.values.Length; i++)
					result[i] = a / b.values[i];
				return new Spectrum(b.Range, result);
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs Spectrum[i] = a[i] + b.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum operator +(Spectrum a, double b)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = a.values[i] + b;
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}
		
		/// <summary>Performs this[i] += b.</summary>
		public void Add(double b)
		{
			for (var i = 0; i < values.Length; i++)
				values[i] += b;
		}

		/// <summary>Performs Spectrum[i] = a + b[i].</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		public static Spectrum operator +(double a, Spectrum b)
		{
			try
			{
				var result = new double[b.Range.Count];
				for (var i = 0; i < result.Length && i < b.values.Length; i++)
					result[i] = b.values[i] + a;
				return new Spectrum(b.Range, result);
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Performs Spectrum[i] = -a[i].</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum operator -(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = -a.values[i];
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Performs this[i] = -this[i].</summary>
		public void Negate()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = -values[i];
		}

		/// <summary>Performs Spectrum[i] = a[i] - b.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum operator -(Spectrum a, double b)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = a.values[i] - b;
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Performs this[i] -= b.</summary>
		public void Subtract(double b)
		{
			for (var i = 0; i < values.Length; i++)
				values[i] -= b;
		}

		/// <summary>Performs Spectrum[i] = a - b[i].</summary>
		/// <exception cref="ArgumentNullException">If b is NULL.</exception>
		public static Spectrum operator -(double a, Spectrum b)
		{
			try
			{
				var result = new double[b.Range.Count];
				for (var i = 0; i < result.Length && i < b.values.Length; i++)
					result[i] = a - b.values[i];
				return new Spectrum(b.Range, result);
			}
			catch (Exception ex)
			{
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Calculates the summation of all values (Spectrum[1] + ... + Spectrum[n]).</summary>
		public double Sum()
		{
			double result = 0;
			for (var i = 0; i < values.Length; i++)
				result += values[i];
			return result;
		}

		/// <summary>Calculates the summation of a[i]*this[i] (a[1]*Spectrum[1] + ... + a[n]*Spectrum[n]).</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public double AddMul(Spectrum a)
		{
			try
			{
				// b aliases this so that matchRanges can swap in a resampled copy without
				// reassigning this.
				var b = this;
				if (a.Range != b.Range)
					matchRanges(ref a, ref b);
				double result = 0;
				for (var i = 0; i < a.values.Length && i < b.values.Length; i++)
					result += a.values[i] * b.values[i];
				return result;
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Sqrt(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Sqrt(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Sqrt(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Sqrt(this[i]) for each value.</summary>
		public void Sqrt()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Sqrt(values[i]);
		}

		/// <summary>Calculates Math.Pow(x[i], y) for each value.</summary>
		/// <exception cref="ArgumentNullException">If x is NULL.</exception>
		public static Spectrum Pow(Spectrum x, double y)
		{
			try
			{
				var result = new double[x.Range.Count];
				for (var i = 0; i < result.Length && i < x.values.Length; i++)
					result[i] = Math.Pow(x.values[i], y);
				return new Spectrum(x.Range, result);
			}
			catch (Exception ex)
			{
				if (x == null)
					throw new ArgumentNullException("x", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Pow(this[i], y) for each value.</summary>
		public void Pow(double y)
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Pow(values[i], y);
		}

		/// <summary>Calculates Math.Exp(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Exp(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Exp(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Exp(this[i]) for each value.</summary>
		public void Exp()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Exp(values[i]);
		}

		/// <summary>Calculates Math.Log(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Log(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Log(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Log(this[i]) for each value.</summary>
		public void Log()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Log(values[i]);
		}

		/// <summary>Calculates Math.Log(a[i], newBase) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Log(Spectrum a, double newBase)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Log(a.values[i], newBase);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Log(this[i], newBase) for each value.</summary>
		public void Log(double newBase)
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Log(values[i], newBase);
		}

		#endregion Mathematic operations

		#region Exotic mathematic operations

		/// <summary>Calculates Math.Sin(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Sin(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Sin(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Sin(this[i]) for each value.</summary>
		public void Sin()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Sin(values[i]);
		}

		/// <summary>Calculates Math.Asin(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Asin(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Asin(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Asin(this[i]) for each value.</summary>
		public void Asin()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Asin(values[i]);
		}

		/// <summary>Calculates Math.Cos(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Cos(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Cos(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Cos(this[i]) for each value.</summary>
		public void Cos()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Cos(values[i]);
		}

		/// <summary>Calculates Math.Acos(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Acos(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Acos(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Acos(this[i]) for each value.</summary>
		public void Acos()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Acos(values[i]);
		}

		/// <summary>Calculates Math.Tan(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Tan(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Tan(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Tan(this[i]) for each value.</summary>
		public void Tan()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Tan(values[i]);
		}

		/// <summary>Calculates Math.Atan(a[i]) for each value.</summary>
		/// <exception cref="ArgumentNullException">If a is NULL.</exception>
		public static Spectrum Atan(Spectrum a)
		{
			try
			{
				var result = new double[a.Range.Count];
				for (var i = 0; i < result.Length && i < a.values.Length; i++)
					result[i] = Math.Atan(a.values[i]);
				return new Spectrum(a.Range, result);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				throw ex;
			}
		}

		/// <summary>Calculates Math.Atan(this[i]) for each value.</summary>
		public void Atan()
		{
			for (var i = 0; i < values.Length; i++)
				values[i] = Math.Atan(values[i]);
		}

		#endregion Exotic mathematic operations

		#region Spectral Plotting

		/// <summary>Gets a new spectrum expanded to the specified range, possibly with interpolated values.</summary>
		public Spectrum GetRanged(Range to)
		{
			// When the grid already matches, the same instance is returned, not a copy, so callers
			// must not mutate the result expecting this spectrum to stay unchanged.
			if (Range.Offset == to.Offset && Range.Step == to.Step && Range.Count == to.Count && Count == to.Count)
				return this;
			// Or use the data available.
			var value = new double[to.Count];
			// Interpolation needs at least two samples and overlapping ranges. A single-sample
			// spectrum maps only to a single-sample target. In every other case the result stays
			// all zeros.
			if (values.Length > 1 && Range.End >= to.Offset && to.End >= Range.Offset)
				InterpolateCIE(values, Range, value, to);
			else if (values.Length == 1 && value.Length == 1)
				value[0] = values[0];
			return new Spectrum(to, value);
		}

		private static void matchRanges(ref Spectrum a, ref Spectrum b)
		{
			try
			{
				var ranged = Range.MatchRanges(a.Range, b.Range);
				a = a.GetRanged(ranged);
				b = b.GetRanged(ranged);
			}
			catch (Exception ex)
			{
				if (a == null)
					throw new ArgumentNullException("a", ex);
				if (b == null)
					throw new ArgumentNullException("b", ex);
				throw ex;
			}
		}

		/// <summary>Gets a copy of the spectrum containing slope statistics.</summary>
		/// <remarks>Use when the data is constant or close to constant, such as the case with counts.</remarks>
		public Spectrum Slope(bool useZeroConsiderations)
		{
			return new Spectrum(Range, guessSlopes(values, Range.Step, useZeroConsiderations));
		}

		/// <summary>Gets a copy of the spectrum containing slope statistics. Does not use zero considerations.</summary>
		/// <remarks>Use when the data is constant or close to constant, such as the case with counts.</remarks>
		public Spectrum Slope()
		{
			return Slope(false);
		}

		/// <summary>Interpolates the intermediate values, retains the slope and curvature at each of the initial points. Use for cumulative inter-spectral graph charting.</summary>
		/// <remarks>Use when the data is rather smooth, such as the case with spectra luminance.
		/// Distributions with abrupt changes and noise including "deltaic" distributions should use different interpolation methods.</remarks>
		public static void InterpolateCIE(double[] source, Range from, double[] result, Range to)
		{
			// The checks run inside the try so that a null source or result fails on the first
			// Length access and the catch reports it as ArgumentNullException; other failures are
			// rethrown.
			try
			{
				if (source.Length != from.Count)
					throw new ArgumentException("Source must contain " + from.Count + " elements.");
				if (result.Length != to.Count)
					throw new ArgumentException("Result must contain " + to.Count + " elements.");
				if (from.End < to.Offset || to.End < from.Offset)
					throw new ArgumentException("from And to must overlap");
				if (from == to)
					return;
				// Get the beginning and ending values of the sequence.
				var lastSourceValue = source[source.Length - 1];
				var lastTargetValue = source[0];
				// When the ranges touch at only one wavelength, the whole result takes the source
				// value at that shared point.
				if (from.End == to.Offset)
					for (var i = 0; i < result.Length; i++)
						result[i] = lastSourceValue;
				else if (to.End == from.Offset)
					for (var i = 0; i < result.Length; i++)
						result[i] = lastTargetValue;
				else
				{
					var fromIterator = 0;
					var toIterator = 0;
					// Counts the source samples that lie before the target start, so fromIterator
					// ends at the first source sample at or after to.Offset.
					for (var i = from.Offset; i < to.Offset; i += from.Step)
						fromIterator++;
					// Target points before the source begins take the first source value. This
					// stops when the result is full.
					for (var i = to.Offset; i < from.Offset && toIterator < result.Length; i += to.Step)
						result[toIterator++] = lastTargetValue;

					// With equal steps on the same grid no interpolation is needed and samples are
					// copied one to one from the aligned position.
					if (from.Step == to.Step && (to.Offset - from.Offset) % from.Step == 0)
					{
						for (; toIterator < result.Length && fromIterator < source.Length; toIterator++, fromIterator++)
							result[toIterator] = source[fromIterator];
					}
					else if (to.Step <= from.Step || to.Step % from.Step != 0 || (to.Offset - from.Offset) % from.Step != 0)
					{
						// The first target point inside the source, and the source sample at or before it.
						var first = to.Offset + toIterator * to.Step;
						fromIterator = (first - from.Offset) / from.Step;
						if (fromIterator + 1 >= source.Length)
							throw new ArgumentException("Uh-oh, source is too short to match the ");
						// Cubic interpolation using the estimated slopes.
						toIterator = phinterpol(result, toIterator, fromIterator, source, from.Offset + fromIterator * from.Step, first, Math.Min(from.End, to.End), from.Step, to.Step);
					}
					else
					{	// 'to' is a coarser multiple of 'from' on its grid: weighted average of the surrounding values.
						// Here to.Step is a whole multiple of from.Step, so steps is the number of
						// source samples per target sample. With steps = 2, weights = 1/4 and
						// weightLength = 3, giving the triangle [0.25, 0.5, 0.25]; with steps = 3
						// it is [1/9, 2/9, 3/9, 2/9, 1/9]. The weights always sum to 1 because 1 +
						// 2 + ... + steps + ... + 1 equals steps squared, so a constant source
						// stays constant.
						var steps = to.Step / from.Step;
						var weights = 1D / (steps * steps);
						var weightLength = 2 * steps - 1;
						var doubleWeights = new double[weightLength];
						// Fills the triangle from both ends towards the middle; for an odd length,
						// j and k meet at the centre, which gets the peak weight steps / steps².
						for (int j = 0, k = doubleWeights.Length - 1; j <= k; k--, j++)
							doubleWeights[j] = doubleWeights[k] = weights * (j + 1);

						// fromIterator starts at the source sample of the first target point inside the
						// source and advances by steps per target sample, so each target sample
						// lines up with every steps-th source sample.
						fromIterator = (to.Offset + toIterator * to.Step - from.Offset) / from.Step;
						for (; fromIterator < source.Length && toIterator < result.Length; toIterator++, fromIterator += steps)
						{
							double calculatedTarget = 0;
							for (int j = 0; j < weightLength; j++)
							{
								// The window is centred on fromIterator and spans steps - 1
								// samples on each side. Indices outside the source are clamped to
								// the first or last sample, so the edge value is counted more than
								// once instead of being dropped.
								int index = fromIterator - steps + 1 + j;
								if (index < 0) index = 0;
								if (index >= source.Length) index = source.Length - 1;
								calculatedTarget += (doubleWeights[j] * source[index]);
							}
							result[toIterator] = calculatedTarget;
						}
					}
					// Target points past the end of the source take the last source value.
					if (toIterator >= 0)
						for (; toIterator < result.Length; toIterator++)
							result[toIterator] = lastSourceValue;
				}
			}
			catch (Exception ex)
			{
				if (source == null)
					throw new ArgumentNullException("source", ex);
				if (result == null)
					throw new ArgumentNullException("result", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Returns the index of the next unwritten result element, so the caller can fill what
		/// remains after the overlap.
		/// </summary>
		private static int phinterpol(double[] result, int toIterator, int fromIterator, double[] f, int a, int first, int b, byte fromStep, byte toStep)
		{
			try
			{
				// We'll be called with a length one once, but that doesn't make sense since we don't need any interpolation then.
				if (f.Length <= 1)
					throw new ArgumentException("f Must contain multiple elements.", "f");
				// Slopes are always computed with zero considerations here, so interpolated values
				// do not overshoot at local peaks or troughs.
				double[] slopes = guessSlopes(f, fromStep, true);
				int left = a;
				int right = left + fromStep;	// left and right form the right interval

				double fl = f[fromIterator],
					   fr = f[fromIterator + 1],
					   dfl = slopes[fromIterator],
					   dfr = slopes[fromIterator + 1];

				int i = first;
				for (int k = a; k <= b; k += fromStep)
				{
					double width = right - left;
					double delta = fr - fl;
					// Cubic Hermite form on one source interval of width fromStep. It passes
					// through fl at left and fr at right with end slopes dfl and dfr. Example: fl
					// = 0, fr = 1, dfl = dfr = 0 and width 1 give a value of 0.5 at the midpoint.
					double quadratic = (delta / width - dfl) / width;
					double cubic = (dfl + dfr - 2 * delta / width) / (width * width);

					// i keeps its value across intervals, so target points keep their own spacing
					// of toStep even where it does not divide fromStep.
					for (; i < right && toIterator < result.Length; i += toStep, toIterator++)
						result[toIterator] = fl + (i - left) * (dfl + (i - left) * (quadratic + cubic * (i - right)));
					left = right;
					fl = fr;
					right = left + fromStep;
					dfl = dfr;

					fromIterator++;
					// At the final sample there is no right neighbour, so fr and dfr keep their
					// previous values for any remaining pass.
					if (fromIterator + 1 < f.Length)
					{
						fr = f[fromIterator + 1];
						dfr = slopes[fromIterator + 1];
					}
				}
				return toIterator;
			}
			catch (Exception ex)
			{
				if (f == null)
					throw new ArgumentNullException("f", ex);
				if (result == null)
					throw new ArgumentNullException("result", ex);
				if (fromIterator + 1 >= f.Length)
					throw new ArgumentException("f Must be longer than 'from'.", "f");
				throw ex;
			}
		}

		/// <summary>Calculates a sloping curvature guess for all points in <paramref name="f"/> with specified distance between points <paramref name="step"/>.</summary>
		/// <returns>An array slope (change in sample values) for each sample (per "step").</returns>
		/// <exception cref="ArgumentException">If f.Length == 0.</exception>
		private static double[] guessSlopes(double[] f, int step, bool useZeroConsiderations)
		{
			try
			{
				if (f.Length == 0)
					throw new ArgumentException("f Must contain multiple elements.", "f");
				if (0 >= step)
					throw new ArgumentOutOfRangeException("step", step, "step Must exceed zero.");
				// One value -> zero out slope.
				if (f.Length == 1)
					return new double[1];
				// Each difference is divided by step, so slopes are per unit of wavelength and not
				// per sample. Example: f = [0, 10] with step 5 gives 2.
				var diff = new double[f.Length - 1];
				for (int i = 0; i < diff.Length; i++)
					diff[i] = (f[i + 1] - f[i]) / step;
				// With exactly two samples there is a single difference, and both points take it
				// as their slope, so the curve between them is a straight line.
				if (diff.Length == 1)
					return new double[2] { diff[0], diff[0] };
				var slopes = new double[f.Length];
				int lastSlope = f.Length - 1, lastDiff = diff.Length - 1;
				// The interior slope is the mean of the two neighbouring differences. With zero
				// considerations a sign change or a zero difference (a local peak or trough) gives
				// slope 0, so the cubic does not overshoot the sample there. Example: f = [0, 2,
				// 1] with step 1 gives diffs [2, -1]; the middle slope is 0 instead of 0.5.
				for (int i = 1; i < lastSlope; i++)
					slopes[i] = useZeroConsiderations ? diff[i - 1] * diff[i] <= 0 ? 0F : (diff[i - 1] + diff[i]) / 2F : (diff[i - 1] + diff[i]) / 2F;
				// The end slope is extrapolated as (3·d0 − d1) / 2. Example: diffs [2, 4] give (6
				// − 4) / 2 = 1.
				slopes[0] = (3 * diff[0] - diff[1]) / 2;
				// Limit the endpoint slopes.
				if (useZeroConsiderations && slopes[0] * diff[0] < 0)
					slopes[0] = 0;
				else if (diff[0] * diff[1] < 0 && Math.Abs(slopes[0]) > Math.Abs(3 * diff[0]))
					slopes[0] = 3 * diff[0];
				// Mirrors the start-point rule at the far end: the slope is set to 0 if its sign
				// opposes the last difference under zero considerations, or limited to 3 times
				// that difference when the last two differences change sign.
				slopes[lastSlope] = (3 * diff[lastDiff] - diff[lastDiff - 1]) / 2;
				if (useZeroConsiderations && slopes[lastSlope] * diff[lastDiff] < 0)
					slopes[lastSlope] = 0;
				else if (diff[lastDiff] * diff[lastDiff - 1] < 0 && Math.Abs(slopes[lastSlope]) > Math.Abs(3 * diff[lastDiff]))
					slopes[lastSlope] = 3 * diff[lastDiff];
				return slopes;
			}
			catch (Exception ex)
			{
				if (f == null)
					throw new ArgumentNullException("f", ex);
				throw ex;
			}
		}

		#endregion Spectral Plotting

		#region Virtual Monochrome Original

		/// <summary>Gets a copy of the spectrum at the specified offset shift in wavelength.</summary>
		/// <exception cref="ArgumentOutOfRangeException">If the shift resulted in an out of range offset [0-4095].</exception>
		public Spectrum Shift(int shift)
		{
			// The offset must stay within 0 to 4095 after the shift.
			if (Range.Offset + shift < 0)
				throw new ArgumentOutOfRangeException("shift", shift, "Range.Offset + shift must equal or exceed zero.");
			if (Range.Offset + shift > 4095)
				throw new ArgumentOutOfRangeException("shift", shift, "Range.Offset + shift must not exceed 4095.");
			// Values are copied by index, so each sample keeps its value and only its wavelength
			// moves by shift.
			Spectrum result = new Spectrum(new Range(Range.Offset + shift, Range.Count, Range.Step, false));
			for (int i = 0; i < values.Length && i < result.values.Length; ++i)
				result.values[i] = values[i];
			return result;
		}

		/// <summary>Gets an R function for this spectrum at the specified gloss value.</summary>
		public R R(double gloss)
		{
			if (gloss < 0)
				throw new ArgumentOutOfRangeException("gloss", gloss, "gloss Must be positive.");
			// The values are cloned so that R does not share storage with this spectrum.
			return new R(gloss, Range, (double[])values.Clone());
		}

		#endregion Virtual Monochrome Original

		#region Miscellaneous operations

		/// <summary>Returns the values from the specified spectrum without copying.</summary>
		public static implicit operator double[](Spectrum a)
		{
			// Returns the internal array itself, so writes through it change this spectrum; a null
			// spectrum maps to a null array.
			if (a == null)
				return null;
			return a.values;
		}

		/// <summary>
		///   Creates a clone of the spectrum.
		/// </summary>
		public object Clone()
		{
			// The values array is cloned; Range is assigned as it stands.
			return new Spectrum(Range, (double[])values.Clone());
		}

		#region Enumerators

		/// <summary>Gets an enumerator for this spectrum.</summary>
		public IEnumerator<double> GetEnumerator()
		{
			foreach (var v in values)
				yield return v;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			foreach (var v in values)
				yield return v;
		}

		#endregion Enumerators

		#region String conversions

		/// <summary>Gets a string representation of the current spectrum.</summary>
		public override string ToString()
		{
			return SpectrumTypeDescriptor.ToString(Range, this);
		}

		#endregion String conversions

		#endregion Miscellaneous operations

		#region Hashing and Streaming

		/// <summary>Decodes a spectrum from the specified stream.</summary>
		public static Spectrum Decode(DecodeContext context)
		{
			try
			{
				// The value count is not stored separately: it comes from the decoded range, so
				// Encode must write the range first and then exactly Range.Count doubles.
				var range = Range.Decode(context);
				var values = new double[range.Count];
				for (var i = 0; i < values.Length; i++)
					values[i] = context.ReadDouble();
				return new Spectrum(range, values);
			}
			catch (Exception ex)
			{
				if (context == null)
					throw new ArgumentNullException("context", ex);
				throw ex;
			}
		}

		/// <summary>Encodes a spectrum to the specified stream.</summary>
		/// <returns>Always false.</returns>
		public bool Encode(EncodeContext context)
		{
			try
			{
				// The order here (range, then each value) must match Decode.
				Range.Encode(context);
				for (var i = 0; i < values.Length; i++)
					context.Write(values[i]);
				return false;
			}
			catch (Exception ex)
			{
				if (context == null)
					throw new ArgumentNullException("context", ex);
				throw ex;
			}
		}

		#endregion Hashing and Streaming

		#region Debug Inspector

		/// <summary>Creates a temporary inspector view for the debugger.</summary>
		[DebuggerDisplay("Spectrum (Count = {Count})", Name = "{Range}")]
		internal class DebugView
		{
			private readonly Spectrum spectrum;

			#region Status properties

			/// <summary>Gets the number of items inside the spectrum.</summary>
			public int Count { get { return spectrum.Count; } }

			#endregion Status properties

			#region Data

			/// <summary>Creates a new debugger view on the spectrum.</summary>
			public DebugView(Spectrum s)
			{
				if (s == null)
					throw new ArgumentNullException("s");
				spectrum = s;
			}

			/// <summary>Gets a list of the items in the spectrum.</summary>
			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public Wavelength[] Items { get { var result = new Wavelength[spectrum.Count]; for (int i = 0; i < spectrum.Range.Count; ++i) result[i] = new Wavelength(spectrum.Range[i], spectrum[i]); return result; } }

			/// <summary>A structure holding all spectrum data.</summary>
			[DebuggerDisplay("{value}", Name = "[{wave} nm]")]
			internal struct Wavelength
			{
				[DebuggerBrowsable(DebuggerBrowsableState.Never)]
				private readonly int wave;
				[DebuggerBrowsable(DebuggerBrowsableState.Never)]
				private readonly double value;

				/// <summary>Creates a new structure.</summary>
				public Wavelength(int wavelength, double value)
				{
					// Assigning a fresh default first initialises every field before the
					// constructor sets them.
					this = new Wavelength();
					this.wave = wavelength;
					this.value = value;
				}
			}

			#endregion Data
		}

		#endregion Debug Inspector

	}
}
