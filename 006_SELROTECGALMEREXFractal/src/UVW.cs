/*
 * Stores U, V and W on the shared Coordinate base with a CMF and converts only to Yuv itself, so
 * its XYZ is reached through Yuv. Subtraction of two values gives a Compair or, for a sequence, a
 * Compairs; a Compair applied by plus or minus shifts each component, and Decode reads an instance
 * from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>Luv 麒薹 uv蜈膣ⅸ嶸 襷㎛ 滌胙</summary>
	public class UVW : Coordinate
	{
		#region: Base Members :

		/// <summary>
		/// Labels U*, V* and W* each carry 1 under the name CIE(1964).
		/// </summary>
		public override DimensionNaming Meta => new("CIE(1964)", new("U*", 1), new("V*", 1), new("W*", 1));
		public UVW(CMF cmf) : this(0, 0, 0, cmf) { }
		public UVW(double U, double V, double W, CMF cmf) : base(U, V, W, cmf) { }

		public double U => c0;
		public double V => c1;
		public double W => c2;

		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.UVW; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		public override Yuv Yuv => Conversions.Yuv(this);
		/// <summary>
		/// Chains UVW to Yuv, then Yuv to XYZ.
		/// </summary>
		protected override XYZ Default => Yuv.XYZ;

		#endregion

		#region: Operators :

		public static Compair<UVW> operator -(UVW sample, UVW reference) => new(sample, reference);
		public static Compairs<UVW> operator -(IEnumerable<UVW> samples, UVW reference) => new(samples, reference);
		/// <summary>
		/// New UVW of the summed components with the sample's CMF: 20, -5, 60 plus 1, 1, -10 gives
		/// 21, -4, 50.
		/// </summary>
		public static UVW operator +(UVW sample, Compair<UVW> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		public static UVW operator -(UVW sample, Compair<UVW> delta)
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

		protected UVW(DecodeContext context) : base(context) { }
		public static UVW Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				return i >= 0 ? (UVW)context[i] : new(context);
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
