/*
 * Wraps a colour with components L, a and b, named under DIN99, on the shared Coordinate base with
 * a CMF; conversion to XYZ passes through Lab. Subtraction creates Compair and Compairs values, a
 * Compair is applied per component, and Decode reads an instance from a DecodeContext, the same
 * pattern as the other coordinate types here.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>䄄襺閚 [0, 100]</summary>
	public class Lab9 : Coordinate
	{
		#region: Base Members :

		public override DimensionNaming Meta => new(nameof(DIN99), new("L99", 1), new("a99", 1), new("b99", 1));
		/// <summary>
		/// Only a CMF given: all three components start at zero.
		/// </summary>
		public Lab9(CMF cmf) : this(0, 0, 0, cmf) { }
		public Lab9(double L, double a9, double b9, CMF cmf) : base(L, a9, b9, cmf) { }

		public double L => c0;
		public double a => c1;
		public double b => c2;

		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.Lab9; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		/// <summary>
		/// Two steps: this value's Lab, then that Lab's XYZ.
		/// </summary>
		protected override XYZ Default => Lab.XYZ;

		#endregion

		#region: Converters :

		public override Lab Lab => Conversions.Lab(this);

		#endregion

		#region: Operators :

		public static Compair<Lab9> operator -(Lab9 sample, Lab9 reference) => new(sample, reference);
		/// <summary>
		/// Pairs every sample in the sequence with the same reference inside one Compairs.
		/// </summary>
		public static Compairs<Lab9> operator -(IEnumerable<Lab9> samples, Lab9 reference) => new(samples, reference);
		public static Lab9 operator +(Lab9 sample, Compair<Lab9> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		public static Lab9 operator -(Lab9 sample, Compair<Lab9> delta)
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

		protected Lab9(DecodeContext context) : base(context) { }
		public static Lab9 Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// Index 3 returns context[3] cast to Lab9, which throws InvalidCastException if
				// that entry is another type; -1 decodes a new Lab9 from the context.
				return i >= 0 ? (Lab9)context[i] : new(context);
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
