/*
 * Holds X, Y and Z on the shared Coordinate base with a CMF and converts directly to RGB, Luv,
 * Yxy, Yuv, Lxy, Lab, HunterLab and ADCS, while its default XYZ is itself. Two values subtract
 * into a Compair, a sequence against one reference into a Compairs, a Compair shifts X, Y and Z,
 * and Decode restores an instance from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>XYZ荐</summary>
	public class XYZ : Coordinate
	{
		#region: Base Members :

		public override DimensionNaming Meta => new(nameof(CIE), new("X*", 1), new("Y*", 1), new("Z*", 1));
		public XYZ(CMF cmf) : this(0, 0, 0, cmf) { }
		public XYZ(double X, double Y, double Z, CMF cmf) : base(X, Y, Z, cmf) { }

		/// <summary>原 z荻㎙ ⅹ</summary>
		public double X => c0;
		/// <summary>原 z荻㎙ Y</summary>
		public double Y => c1;
		/// <summary>원 z荻㎙ Z</summary>
		public double Z => c2;

		/// <summary>㉺難 滌胙檣 蜈ⅳ 殓ण瓣 㐀霳媼 螳 瑙癤</summary>
		public override Coordinate MakeSame(Coordinate value)
		{
			// A null value fails when its XYZ property is read; that failure becomes the inner
			// exception of an ArgumentNullException.
			try { return value.XYZ; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}

		#endregion

		#region: Converters :

		public override RGB RGB => Conversions.RGB(this);
		public override Luv Luv => Conversions.Luv(this);
		public override Yxy Yxy => Conversions.Yxy(this);
		public override Yuv Yuv => Conversions.Yuv(this);
		public override Lxy Lxy => Conversions.Lxy(this);
		public override Lab Lab => Conversions.Lab(this);
		public override HunterLab HunterLab => Conversions.HunterLab(this);
		public override ADCS ADCS => Conversions.ADCS(this);
		/// <summary>
		/// Returns this instance itself, so no conversion step takes place.
		/// </summary>
		protected override XYZ Default => this;

		#endregion

		#region: Operators :

		public static Compair<XYZ> operator -(XYZ sample, XYZ reference) => new(sample, reference);
		public static Compairs<XYZ> operator -(IEnumerable<XYZ> samples, XYZ reference) => new(samples, reference);
		public static XYZ operator +(XYZ sample, Compair<XYZ> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		/// <summary>
		/// X 40, Y 50, Z 60 minus 4, 5, 6 gives 36, 45, 54, keeping the sample's CMF.
		/// </summary>
		public static XYZ operator -(XYZ sample, Compair<XYZ> delta)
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

		protected XYZ(DecodeContext context) : base(context) { }
		public static XYZ Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// Non-negative: an entry from the context cast to XYZ; negative: a new XYZ decoded
				// through the protected constructor.
				return i >= 0 ? (XYZ)context[i] : new(context);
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
