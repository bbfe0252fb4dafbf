/*
 * Keeps R, G and B on the shared Coordinate base with a CMF and converts through Conversions to
 * XYZ and to the HSI, HSL and HSV types. Its default XYZ uses the same direct conversion as the
 * XYZ property. Subtraction produces Compair or Compairs values, adding or subtracting a Compair
 * shifts each channel, and Decode rebuilds an instance from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	public class RGB : Coordinate
	{
		#region: Base Members :

		/// <summary>
		/// All three channel labels carry the value 1 under the name CIE.
		/// </summary>
		public override DimensionNaming Meta => new(nameof(CIE), new("R", 1), new("G", 1), new("B", 1));
		public RGB(CMF cmf) : this(0, 0, 0, cmf) { }
		public RGB(double R, double G, double B, CMF cmf) : base(R, G, B, cmf) { }

		public double R => c0;
		public double G => c1;
		public double B => c2;

		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.RGB; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		protected override XYZ Default => Conversions.XYZ(this);

		#endregion

		#region: Converters :

		public override XYZ XYZ => Conversions.XYZ(this);
		public override HSI HSI => Conversions.HSI(this);
		public override HSL HSL => Conversions.HSL(this);
		public override HSV HSV => Conversions.HSV(this);

		#endregion

		#region: Operators :

		public static Compair<RGB> operator -(RGB sample, RGB reference) => new(sample, reference);
		public static Compairs<RGB> operator -(IEnumerable<RGB> samples, RGB reference) => new(samples, reference);
		/// <summary>
		/// Adds per channel and keeps the sample's CMF: 0.2, 0.5, 0.8 plus 0.1, 0, -0.3 gives 0.3,
		/// 0.5, 0.5.
		/// </summary>
		public static RGB operator +(RGB sample, Compair<RGB> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		public static RGB operator -(RGB sample, Compair<RGB> delta)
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

		protected RGB(DecodeContext context) : base(context) { }
		public static RGB Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// A non-negative Int32 selects an existing context entry cast to RGB; a negative
				// one constructs a new RGB from the context.
				return i >= 0 ? (RGB)context[i] : new(context);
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
