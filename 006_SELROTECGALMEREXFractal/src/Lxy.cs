/*
 * Represents a colour as L together with x and y on the shared Coordinate base with a CMF,
 * converting directly to XYZ through Conversions. Differences between two values become a Compair,
 * a Compair can be added or subtracted per component, and Decode either reuses an entry in a
 * DecodeContext or reads a new instance.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>閚 [0, 100]; ㍐ 切 [0, 1]</summary>
	public class Lxy : Coordinate
	{
		#region: Base Members :

		/// <summary>
		/// L* carries 1 while x* and y* carry 0.01 in their labels.
		/// </summary>
		public override DimensionNaming Meta => new(nameof(CIE), new("L*", 1), new("x*", 0.01), new("y*", 0.01));
		public Lxy(CMF cmf) : this(0, 0, 0, cmf) { }
		public Lxy(double L, double x, double y, CMF cmf) : base(L, x, y, cmf) { }

		public double L => c0;
		public double x => c1;
		public double y => c2;

		/// <summary>
		/// Reads value.Lxy; only when value is null is the caught exception wrapped in
		/// ArgumentNullException.
		/// </summary>
		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.Lxy; }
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

		#endregion

		#region: Operators :

		public static Compair<Lxy> operator -(Lxy sample, Lxy reference) => new(sample, reference);
		public static Compairs<Lxy> operator -(IEnumerable<Lxy> samples, Lxy reference) => new(samples, reference);
		public static Lxy operator +(Lxy sample, Compair<Lxy> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		/// <summary>
		/// Subtracts per component, keeping the sample's CMF: 50, 0.3, 0.4 minus 0, 0.01, 0.02
		/// gives 50, 0.29, 0.38.
		/// </summary>
		public static Lxy operator -(Lxy sample, Compair<Lxy> delta)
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

		protected Lxy(DecodeContext context) : base(context) { }
		public static Lxy Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				return i >= 0 ? (Lxy)context[i] : new(context);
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
