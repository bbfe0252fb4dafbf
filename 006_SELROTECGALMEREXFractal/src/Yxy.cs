/*
 * Stores Y with x and y on the shared Coordinate base with a CMF and converts directly to Yuv and
 * XYZ through Conversions; its default XYZ uses the same direct call. Subtraction of two values or
 * of a sequence against a reference builds Compair or Compairs values, a Compair shifts each
 * component, and Decode restores an instance from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>閚 [0, 100]; ㍐ 切 [0, 1]</summary>
	public class Yxy : Coordinate
	{
		#region: Base Members :

		/// <summary>
		/// Y* carries 1, x* and y* carry 0.01, under the name CIE.
		/// </summary>
		public override DimensionNaming Meta => new(nameof(CIE), new("Y*", 1), new("x*", 0.01), new("y*", 0.01));
		public Yxy(CMF cmf) : this(0, 0, 0, cmf) { }
		public Yxy(double Y, double x, double y, CMF cmf) : base(Y, x, y, cmf) { }

		public double Ybig => c0;
		public double x => c1;
		public double y => c2;

		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.Yxy; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		protected override XYZ Default => Conversions.XYZ(this);

		#endregion

		#region: Converters :

		public override Yuv Yuv => Conversions.Yuv(this);
		public override XYZ XYZ => Conversions.XYZ(this);

		#endregion

		#region: Operators :

		public static Compair<Yxy> operator -(Yxy sample, Yxy reference) => new(sample, reference);
		public static Compairs<Yxy> operator -(IEnumerable<Yxy> samples, Yxy reference) => new(samples, reference);
		public static Yxy operator +(Yxy sample, Compair<Yxy> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		/// <summary>
		/// Subtracts per component, keeping the sample's CMF: 30, 0.31, 0.33 minus 10, 0.01, 0.03
		/// gives 20, 0.3, 0.3.
		/// </summary>
		public static Yxy operator -(Yxy sample, Compair<Yxy> delta)
		{
			try { return new(sample.c0 - delta.d0, sample.c1 - delta.d1, sample.c2 - delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}

		#endregion

		#region: Protocoling:

		protected Yxy(DecodeContext context) : base(context) { }
		public static Yxy Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// A negative Int32 reads a new Yxy through the protected constructor; otherwise
				// the existing context entry is cast.
				return i >= 0 ? (Yxy)context[i] : new(context);
			}
			catch (Exception e)
			{
				if (context == null) { throw new ArgumentNullException(nameof(context), e); }
				else throw e;
			}
		}

		#endregion
	}
}
