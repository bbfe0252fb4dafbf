/*
 * Holds a colour in CIE L*a*b* as three base values plus a CMF, and is the hub from which LCh,
 * Lab9, Lab00 and the ACC, ExternalACC and MasterPalette labels are computed. The inherited views
 * in other spaces reach these through Default.Lab, so the overrides here call Conversions directly
 * and end that chain. Unlike HunterLab, + and - with a Compair stay in this same space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Encode;

namespace SELROTEC.GALMEREX.Fractal {
	/// <summary>A coordinate in the Lab, that is, CIE L*a*b* coordinate space.</summary>
	public class Lab : Coordinate {
        public override Coordinate MakeSame(Coordinate value) {
            try {
                return value.Lab;
            }
            catch (Exception ex) {
                if (value == null) throw new ArgumentNullException("value", ex);
                throw ex;
            }
        }
		public override DimensionNaming Meta { get { return new DimensionNaming("CIE",
			new KeyValuePair<string, double>("L*", 1), new KeyValuePair<string, double>("a*", 1), new KeyValuePair<string, double>("b*", 1)); } }

		public Lab(CMF cmf) : this(0, 0, 0, cmf) { }
		public Lab(double L, double a, double b, CMF cmf) : base(L, a, b, cmf) { }

		public double L { get { return c0; } }
		public double a { get { return c1; } }
		public double b { get { return c2; } }

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override XYZ Default { get { return Conversions.XYZ(this); } }
		public override XYZ XYZ { get { return Conversions.XYZ(this); } }
		/// <summary>
		/// Each base version of these members returns Default.Lab followed by the same member. For
		/// a Lab, Default.Lab is another Lab, so without these overrides the call would convert to
		/// XYZ and back without end.
		/// </summary>
		public override LCh LCh { get { return Conversions.LCh(this); } }
		public override Lab9 Lab9 { get { return Conversions.Lab9(this); } }
		public override Lab00 Lab00 { get { return Conversions.Lab00(this); } }
		public override string ACC { get { return Conversions.ACC(this); } }
		public override string ExternalACC { get { return Conversions.ExternalACC(this); } }
		public override string MasterPalette { get { return Conversions.MasterPalette(this); } }

		public static Compair<Lab> operator -(Lab sample, Lab reference) { return new Compair<Lab>(sample, reference); }
		public static Compairs<Lab> operator -(IEnumerable<Lab> samples, Lab reference) { return new Compairs<Lab>(samples, reference); }
		/// <summary>
		/// Moves each value by the matching delta and keeps the sample's CMF. For example, Lab (60,
		/// 5, 20) plus deltas (-10, 5, 0) gives Lab (50, 10, 20).
		/// </summary>
		public static Lab operator +(Lab sample, Compair<Lab> delta) {
			try { return new Lab(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}
		public static Lab operator -(Lab sample, Compair<Lab> delta) {
			try { return new Lab(sample.c0 - delta.d0, sample.c1 - delta.d1, sample.c2 - delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}

		/// <summary>Initializes a new instance of the <see cref="Lab" /> class from an encoded context.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		protected Lab(DecodeContext context) : base(context) { }

		/// <summary>Decodes the object.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		/// <returns>The decoded object.</returns>
		public static new Lab Decode(DecodeContext context) {
            try {
                // A negative marker means the fields follow and are read by the protected
                // constructor. A non-negative one indexes an object the context has already
                // decoded, so a repeated reference yields that same instance.
                int first = context.ReadInt32();
                return first < 0 ? new Lab(context) : (Lab)context[first];
            }
            catch (Exception ex) {
                if (context == null) throw new ArgumentNullException("context", ex);
                throw ex;
            }
		}
	}
}
