/*
 * Holds a colour as three Hunter Lab values in the base c0, c1 and c2 slots, together with a CMF.
 * Every conversion out of this space goes through XYZ from Conversions.XYZ, which serves as both
 * the Default behind the inherited views and the XYZ view. Subtracting two values gives a Compair.
 * Applying a Compair back with + or - shifts the values but returns a CIE Lab, not a HunterLab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Encode;

namespace SELROTEC.GALMEREX.Fractal {
	/// <summary>A coordinate in the Hunter Lab coordinate space.</summary>
	public class HunterLab : Coordinate {
        /// <summary>
        /// A HunterLab gets itself back through the inherited view, while other spaces are
        /// converted via their Default. If value is null, the property access throws, and that
        /// exception is rethrown as an ArgumentNullException that wraps it.
        /// </summary>
        public override Coordinate MakeSame(Coordinate value) {
            try {
                return value.HunterLab;
            }
            catch (Exception ex) {
                if (value == null) throw new ArgumentNullException("value", ex);
                throw ex;
            }
        }
		public override DimensionNaming Meta { get { return new DimensionNaming("Hunter",
			new KeyValuePair<string, double>("L*", 1), new KeyValuePair<string, double>("a*", 1), new KeyValuePair<string, double>("b*", 1)); } }

		public HunterLab(CMF cmf) : this(0, 0, 0, cmf) { }
		public HunterLab(double L, double a, double b, CMF cmf) : base(L, a, b, cmf) { }

		public double L { get { return c0; } }
		public double a { get { return c1; } }
		public double b { get { return c2; } }

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override XYZ Default { get { return Conversions.XYZ(this); } }
		public override XYZ XYZ { get { return Conversions.XYZ(this); } }

		public static Compair<HunterLab> operator -(HunterLab sample, HunterLab reference) { return new Compair<HunterLab>(sample, reference); }
		public static Compairs<HunterLab> operator -(IEnumerable<HunterLab> samples, HunterLab reference) { return new Compairs<HunterLab>(samples, reference); }
		/// <summary>
		/// Adds the deltas component by component and keeps the sample's CMF, then converts the
		/// result through XYZ. For example, sample (50, 10, -5) plus deltas (2, 0, 1) gives
		/// HunterLab (52, 10, -4), which is returned as its Lab.
		/// </summary>
		public static Lab operator +(HunterLab sample, Compair<HunterLab> delta) {
			try { return new HunterLab(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF).Lab; }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}
		public static Lab operator -(HunterLab sample, Compair<HunterLab> delta) {
			try { return new HunterLab(sample.c0 - delta.d0, sample.c1 - delta.d1, sample.c2 - delta.d2, sample.CMF).Lab; }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}

		/// <summary>Initializes a new instance of the <see cref="HunterLab" /> class from an encoded context.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		protected HunterLab(DecodeContext context) : base(context) { }

		/// <summary>Decodes the object.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		/// <returns>The decoded object.</returns>
		public static new HunterLab Decode(DecodeContext context) {
            try {
                // A negative marker means the coordinate's fields follow in the stream. Otherwise
                // the number is the index of an object already in the context, and the cast fails
                // if that entry is not a HunterLab.
                int first = context.ReadInt32();
                return first < 0 ? new HunterLab(context) : (HunterLab)context[first];
            }
            catch (Exception ex) {
                if (context == null) throw new ArgumentNullException("context", ex);
                throw ex;
            }
		}
	}
}
