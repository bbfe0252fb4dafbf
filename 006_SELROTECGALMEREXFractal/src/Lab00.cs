/*
 * Stores a colour as L, a and b components on the shared Coordinate base with its CMF, labelled
 * under CIE2000, and reaches XYZ by converting to Lab first. The operators turn two values into a
 * Compair and apply a Compair back, and Decode restores an instance from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>䄄襺閚 [0, 100]</summary>
	public class Lab00 : Coordinate
	{
		#region: Base Members :

		/// <summary>
		/// Each axis label L', a' and b' carries the value 1.
		/// </summary>
		public override DimensionNaming Meta => new("CIE2000", new("L'", 1), new("a'", 1), new("b'", 1));
		public Lab00(CMF cmf) : this(0, 0, 0, cmf) { }
		public Lab00(double L, double a, double b, CMF cmf) : base(L, a, b, cmf) { }

		public double L => c0;
		public double a => c1;
		public double b => c2;

		public override Coordinate MakeSame(Coordinate value)
		{
			// Any exception from reading value.Lab00 is caught; only a null value changes it into
			// ArgumentNullException, keeping the original as inner exception.
			try { return value.Lab00; }
			catch (Exception e) 
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		protected override XYZ Default => Lab.XYZ;

		#endregion

		#region: Converters :

		public override Lab Lab => Conversions.Lab(this);

		#endregion

		#region: Operators :

		public static Compair<Lab00> operator -(Lab00 sample, Lab00 reference) => new(sample, reference);
		public static Compairs<Lab00> operator -(IEnumerable<Lab00> samples, Lab00 reference) => new(samples, reference);
		public static Lab00 operator +(Lab00 sample, Compair<Lab00> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		/// <summary>
		/// Subtracts the delta per component and keeps the sample's CMF, so L 60, a 5, b -3 minus
		/// deltas 10, 5, 1 gives 50, 0, -4.
		/// </summary>
		public static Lab00 operator -(Lab00 sample, Compair<Lab00> delta)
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

		protected Lab00(DecodeContext context) : base(context) { }
		public static Lab00 Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				return i >= 0 ? (Lab00)context[i] : new(context);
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
