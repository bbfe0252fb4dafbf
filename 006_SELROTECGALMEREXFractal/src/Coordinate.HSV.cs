using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Encode;

namespace SELROTEC.GALMEREX.Fractal {
	/// <summary>A coordinate in the Hue, Saturation, Value coordinate space.</summary>
	/// <remarks>This space is also known as HSB and HCI. It is defined by both Smith and Travis.</remarks>
	public class HSV : Coordinate {
		/// <summary>
		/// Converts any space to HSV; a null value fails on the property access and is reported as
		/// ArgumentNullException.
		/// </summary>
		public override Coordinate MakeSame(Coordinate value) {
            try {
                return value.HSV;
            }
            catch (Exception ex) {
                if (value == null) throw new ArgumentNullException("value", ex);
                throw ex;
            }
        }
		/// <summary>
		/// Scales H by 1 and S and V by 0.01, so V = 1 reads as 100.
		/// </summary>
		public override DimensionNaming Meta { get { return new DimensionNaming("Alvy Ray Smith",
			new KeyValuePair<string, double>("H", 1), // wikipedia says 360°
			new KeyValuePair<string, double>("S", 0.01), // wikipedia says 100%
			new KeyValuePair<string, double>("V", 0.01)); } } // wikipedia says 100%
		// See Wikipedia or Travis for another "HSV coordinate space.

		public HSV(CMF cmf) : this(0, 0, 0, cmf) { }
		public HSV(double H, double S, double V, CMF cmf) : base(H, S, V, cmf) { }

		public double H { get { return c0; } }
		public double S { get { return c1; } }
		public double V { get { return c2; } }

		/// <summary>
		/// Overridden so RGB comes straight from HSV; Default reads this property, so leaving it to
		/// the base would recurse forever.
		/// </summary>
		public override RGB RGB { get { return Conversions.RGB(this); } }
		/// <summary>
		/// Direct HSV to HSL conversion, mirroring HSL.HSV.
		/// </summary>
		public override HSL HSL { get { return Conversions.HSL(this); } }

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override XYZ Default { get { return this.RGB.XYZ; } }

		/// <summary>
		/// Both sides are already HSV, so no conversion is done.
		/// </summary>
		public static Compair<HSV> operator -(HSV sample, HSV reference) { return new Compair<HSV>(sample, reference); }
		public static Compairs<HSV> operator -(IEnumerable<HSV> samples, HSV reference) { return new Compairs<HSV>(samples, reference); }
		/// <summary>
		/// The result keeps the sample's CMF; hue is added as a plain number, with no wrapping.
		/// </summary>
		public static HSV operator +(HSV sample, Compair<HSV> delta) {
			try { return new HSV(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}
		public static HSV operator -(HSV sample, Compair<HSV> delta) {
			try { return new HSV(sample.c0 - delta.d0, sample.c1 - delta.d1, sample.c2 - delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}

		/// <summary>Initializes a new instance of the <see cref="HSV" /> class from an encoded context.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		protected HSV(DecodeContext context) : base(context) { }

		/// <summary>Decodes the object.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		/// <returns>The decoded object.</returns>
		public static new HSV Decode(DecodeContext context) {
            try {
                int first = context.ReadInt32();
                // A negative marker means a new object follows in the stream; otherwise it is an
                // index to an object already decoded, and the cast throws if that object is not
                // HSV.
                return first < 0 ? new HSV(context) : (HSV)context[first];
            }
            catch (Exception ex) {
                if (context == null) throw new ArgumentNullException("context", ex);
                throw ex;
            }
		}
	}
}
