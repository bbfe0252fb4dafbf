using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Encode;

namespace SELROTEC.GALMEREX.Fractal {
	/// <summary>A coordinate in the Hue, Saturation, Intensity coordinate space.</summary>
	/// <remarks>It is defined by Gonzales and Woods.</remarks>
	public class HSI : Coordinate {
		/// <summary>
		/// Converts any space to HSI; a null value fails on the property access and is reported as
		/// ArgumentNullException.
		/// </summary>
		public override Coordinate MakeSame(Coordinate value) {
            try {
                return value.HSI;
            }
            catch (Exception ex) {
                if (value == null) throw new ArgumentNullException("value", ex);
                throw ex;
            }
        }
		public override DimensionNaming Meta { get { return new DimensionNaming("Gonzales & Woods'",
			new KeyValuePair<string, double>("H", 1), // wikipedia says 360°
			new KeyValuePair<string, double>("S", 0.01), // wikipedia says 100%
			new KeyValuePair<string, double>("I", 0.01)); } } // wikipedia says 100%
		// See Wikipedia or Travis or Smith for another "Hsi coordinate space.

		public HSI(CMF cmf) : this(0, 0, 0, cmf) { }
		public HSI(double H, double S, double L, CMF cmf) : base(H, S, L, cmf) { }

		public double H { get { return c0; } }
		public double S { get { return c1; } }
		public double I { get { return c2; } }

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		protected override XYZ Default { get { return this.RGB.XYZ; } }
		/// <summary>
		/// Overridden so RGB comes straight from the HSI conversion; otherwise the base would go
		/// through Default, which reads this property, and recurse forever.
		/// </summary>
		public override RGB RGB { get { return Conversions.RGB(this); } }


		/// <summary>
		/// Both sides are already HSI, so unlike the base operator no conversion is done.
		/// </summary>
		public static Compair<HSI> operator -(HSI sample, HSI reference) { return new Compair<HSI>(sample, reference); }
		public static Compairs<HSI> operator -(IEnumerable<HSI> samples, HSI reference) { return new Compairs<HSI>(samples, reference); }
		/// <summary>
		/// The result keeps the sample's CMF; the delta's values are added dimension by dimension
		/// with no wrapping of hue.
		/// </summary>
		public static HSI operator +(HSI sample, Compair<HSI> delta) {
			try { return new HSI(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}
		public static HSI operator -(HSI sample, Compair<HSI> delta) {
			try { return new HSI(sample.c0 - delta.d0, sample.c1 - delta.d1, sample.c2 - delta.d2, sample.CMF); }
            catch (Exception ex) {
                if (sample == null) throw new ArgumentNullException("sample", ex);
                throw ex;
            }
		}

		/// <summary>Initializes a new instance of the <see cref="HSI" /> class from an encoded context.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		protected HSI(DecodeContext context) : base(context) { }

		/// <summary>Decodes the object.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		/// <returns>The decoded object.</returns>
		public static new HSI Decode(DecodeContext context) {
            try {
                int first = context.ReadInt32();
                // A negative marker means a new object follows in the stream; otherwise the value
                // is an index to an object already decoded, and the cast throws if that object is
                // not HSI.
                return first < 0 ? new HSI(context) : (HSI)context[first];
            }
            catch (Exception ex) {
                if (context == null) throw new ArgumentNullException("context", ex);
                throw ex;
            }
		}
	}
}
