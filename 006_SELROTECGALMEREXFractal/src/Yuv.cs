/*
 * Keeps Y, u and v on the shared Coordinate base with a CMF and converts directly to XYZ, Luv, UVW
 * and Yxy through Conversions. Its default XYZ, however, takes the path through Yxy instead of the
 * direct XYZ conversion. Subtraction builds Compair and Compairs values, a Compair shifts each
 * component, and Decode reads an instance from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>閚 [0, 100]; 崺 切 [0, 1]</summary>
	public class Yuv : Coordinate
	{
		#region: Base Members :

		/// <summary>
		/// Named CIE(1976); Y' carries 1, u' and v' carry 0.01.
		/// </summary>
		public override DimensionNaming Meta => new("CIE(1976)", new("Y'", 1), new("u'", 0.01), new("v'", 0.01));
		public Yuv(CMF cmf) : this(0, 0, 0, cmf) { }
		public Yuv(double Y, double u, double v, CMF cmf) : base(Y, u, v, cmf) { }

		public double Y => c0;
		public double u => c1;
		public double v => c2;

		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.Yuv; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		public override XYZ XYZ => Conversions.XYZ(this);
		public override Luv Luv => Conversions.Luv(this);
		public override UVW UVW => Conversions.UVW(this);
		public override Yxy Yxy => Conversions.Yxy(this);
		/// <summary>
		/// Two steps: this value's Yxy, then that Yxy's XYZ.
		/// </summary>
		protected override XYZ Default => Yxy.XYZ;

		#endregion

		#region: Operators :

		public static Compair<Yuv> operator -(Yuv sample, Yuv reference) => new(sample, reference);
		public static Compairs<Yuv> operator -(IEnumerable<Yuv> samples, Yuv reference) => new(samples, reference);
		/// <summary>
		/// Sums per component with the sample's CMF: 50, 0.2, 0.45 plus 0, 0.01, -0.05 gives 50,
		/// 0.21, 0.4.
		/// </summary>
		public static Yuv operator +(Yuv sample, Compair<Yuv> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		public static Yuv operator -(Yuv sample, Compair<Yuv> delta)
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

		protected Yuv(DecodeContext context) : base(context) { }
		public static Yuv Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// Index 0 or above returns that context entry cast to Yuv; a negative index
				// decodes a new one.
				return i >= 0 ? (Yuv)context[i] : new(context);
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
