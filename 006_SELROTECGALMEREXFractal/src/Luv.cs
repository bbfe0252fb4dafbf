/*
 * Holds L, u and v on the shared Coordinate base with a CMF and converts straight to XYZ and to
 * Yuv through Conversions. Unlike the Lab-based types, its default XYZ comes from a direct
 * conversion rather than an intermediate space. Operators build and apply Compair deltas, and
 * Decode restores an instance from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>䄄襺閚 [0, 100]</summary>
	public class Luv : Coordinate
	{
		#region: Base Members :

		public override DimensionNaming Meta => new(nameof(CIE), new("L*", 1), new("u*", 1), new("v*", 1));
		public Luv(CMF cmf) : this(0, 0, 0, cmf) { }
		public Luv(double L, double u, double v, CMF cmf) : base(L, u, v, cmf) { }

		public double L => c0;
		public double u => c1;
		public double v => c2;

		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.Luv; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		/// <summary>
		/// Same call as the XYZ override below, so both give the direct conversion.
		/// </summary>
		protected override XYZ Default => Conversions.XYZ(this);

		#endregion

		#region: Converters :

		public override XYZ XYZ => Conversions.XYZ(this);
		public override Yuv Yuv => Conversions.Yuv(this);

		#endregion

		#region: Operators :

		public static Compair<Luv> operator -(Luv sample, Luv reference) => new(sample, reference);
		public static Compairs<Luv> operator -(IEnumerable<Luv> samples, Luv reference) => new(samples, reference);
		/// <summary>
		/// Sums each component with the matching delta and keeps the sample's CMF: 70, 10, -20 plus
		/// 5, -10, 0 gives 75, 0, -20.
		/// </summary>
		public static Luv operator +(Luv sample, Compair<Luv> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		public static Luv operator -(Luv sample, Compair<Luv> delta)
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

		protected Luv(DecodeContext context) : base(context) { }
		public static Luv Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// The leading Int32 decides: 0 or above looks the value up in the context, below 0
				// reads a fresh Luv.
				return i >= 0 ? (Luv)context[i] : new(context);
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
