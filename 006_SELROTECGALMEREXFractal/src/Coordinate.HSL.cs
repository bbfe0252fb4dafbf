using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Encode;

namespace SELROTEC.GALMEREX.Fractal {
	/// <summary>A coordinate in the Hue, Saturation, Luminance coordinate space.</summary>
	/// <remarks>This space is also known as HLS. It is defined by Travis.</remarks>
	public class HSL : Coordinate {
		/// <summary>
		/// Converts any space to HSL; a null value fails on the property access and is reported as
		/// ArgumentNullException.
		/// </summary>
		public override Coordinate MakeSame(Coordinate value) {
            try {
                return value.HSL;
            }
            catch (Exception ex) {
                if (value == null) throw new ArgumentNullException("value", ex);
                throw ex;
            }
        }
		/// <summary>
		/// Scales H by 1 and S and L by 0.01, so L = 0.25 reads as 25.
		/// </summary>
		public override DimensionNaming Meta { get { return new DimensionNaming("Travis",
			new KeyValuePair<string, double>("H", 1), // wikipedia says 360°
			new KeyValuePair<string, double>("S", 0.01), // wikipedia says 100%
			new KeyValuePair<string, double>("L", 0.01)); } } // wikipedia says 100%
		// See Wikipedia or the original publications for another "HSL coordinate space.

		public HSL(CMF cmf) : this(0, 0, 0, cmf) { }
		public HSL(double H, double S, double L, CMF cmf) : base(H, S, L, cmf) { }

		public double H { get { return c0; } }
		public double S { get { return c1; } }
		public double L { get { return c2; } }

		/// <summary>
		/// Overridden so RGB comes straight from HSL; Default reads this property, so leaving it to
		/// the base would recurse forever.
		/// </summary>
		public override RGB RGB { get { return Conversions.RGB(this); } }
		/// <summary>
		/// Direct HSL to HSV conversion, so the trip does not go through RGB and XYZ.
		/// </summary>
		public override HSV HSV { get { return Conversions.HSV(this); } }

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override XYZ Default { get { return this.RGB.XYZ; } }

		/// <summary>
		/// Both sides are already HSL, so no conversion is done.
		/// </summary>
		public static Compair<HSL> operator -(HSL sample, HSL reference) { return new Compair<HSL>(sample, reference); }
		public static Compairs<HSL> operator -(IEnumerable<HSL> samples, HSL reference) { return new Compairs<HSL>(samples, reference); }
		/// <summary>
		/// The result keeps the sample's CMF; hue is added as a plain number, with no wrapping.
		/// </summary>
		public static HSL operator +(HSL sample, Compair<HSL> delta) {
			try { return new HSL(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}
		public static HSL operator -(HSL sample, Compair<HSL> delta) {
			try { return new HSL(sample.c0 - delta.d0, sample.c1 - delta.d1, sample.c2 - delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}

		/// <summary>Initializes a new instance of the <see cref="HSL" /> class from an encoded context.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		protected HSL(DecodeContext context) : base(context) { }

		/// <summary>Decodes the object.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		/// <returns>The decoded object.</returns>
		public static new HSL Decode(DecodeContext context) {
            try {
                int first = context.ReadInt32();
                // A negative marker means a new object follows in the stream; otherwise it is an
                // index to an object already decoded, and the cast throws if that object is not
                // HSL.
                return first < 0 ? new HSL(context) : (HSL)context[first];
            }
            catch (Exception ex) {
                if (context == null) throw new ArgumentNullException("context", ex);
                throw ex;
            }
		}
	}
}
