/*
 * Stores a colour as L, C and h on the shared Coordinate base with its CMF and delegates
 * conversion to Conversions, reaching XYZ by way of Lab. Subtracting two values gives a Compair, a
 * Compair shifts a value back or forward, and Decode rebuilds one from a DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	using System;
	using System.Collections.Generic;

	/// <summary>䄄襺閚 [0, 100]</summary>
	public class LCh : Coordinate
	{
		#region: Base Members :

		public override DimensionNaming Meta => new(nameof(CIE), new("L*", 1), new("C*ab", 1), new("h°", 1));
		public LCh(CMF cmf) : this(0, 0, 0, cmf) { }
		public LCh(double L, double C, double h, CMF cmf) : base(L, C, h, cmf) { }

		public double L => c0;
		public double C => c1;
		public double h => c2;

		public override string Trimetal => Conversions.Trimetal(this);
		/// <summary>
		/// A null value fails inside the try and is rethrown as ArgumentNullException wrapping that
		/// failure; other failures are rethrown.
		/// </summary>
		public override Coordinate MakeSame(Coordinate value)
		{
			try { return value.LCh; }
			catch (Exception e)
			{
				if (value == null) { throw new ArgumentNullException(nameof(value), e); }
				else throw e;
			}
		}
		/// <summary>
		/// Converts to Lab first, then Lab to XYZ.
		/// </summary>
		protected override XYZ Default => Lab.XYZ;

		#endregion

		#region: Converters :

		public override Lab Lab => Conversions.Lab(this);

		#endregion

		#region: Operators :

		public static Compair<LCh> operator -(LCh sample, LCh reference) => new(sample, reference);
		public static Compairs<LCh> operator -(IEnumerable<LCh> samples, LCh reference) => new(samples, reference);
		/// <summary>
		/// Adds component by component and keeps the sample's CMF: L 50, C 20, h 30 plus deltas 1,
		/// 2, 3 gives 51, 22, 33.
		/// </summary>
		public static LCh operator +(LCh sample, Compair<LCh> delta)
		{
			try { return new(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
			catch (Exception e)
			{
				if (sample == null) { throw new ArgumentNullException(nameof(sample), e); }
				else throw e;
			}
		}
		public static LCh operator -(LCh sample, Compair<LCh> delta)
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

		protected LCh(DecodeContext context) : base(context) { }
		public static LCh Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// A non-negative index returns the context entry at that index cast to LCh; a
				// negative one reads a new instance through the protected constructor.
				return i >= 0 ? (LCh)context[i] : new(context);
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
