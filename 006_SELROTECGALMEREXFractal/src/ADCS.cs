/*
 * Represents a three-component color coordinate whose depth, chroma and hue are stored in the base
 * fields c0, c1 and c2 and read through properties. Both XYZ and Default come from
 * Conversions.XYZ. Subtraction pairs a sample with a reference into a Compair, or pairs a sequence
 * of samples with one reference into Compairs. Adding or subtracting a Compair shifts each
 * component and returns the shifted value as Lab. Decode first reads an integer: a negative value
 * means the coordinate's data follows in the context, and any other value indexes an object the
 * context already holds.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
    public class ADCS : Coordinate
    {
        /// <summary>
        /// Each of the three dimension names is paired with the value 1.
        /// </summary>
        public override DimensionNaming Meta => new DimensionNaming("Aesthetic design color space", new KeyValuePair<string, double>("Depth", 1), new KeyValuePair<string, double>("Chroma", 1), new KeyValuePair<string, double>("Hue", 1));

        public ADCS(CMF cmf) : this(0, 0, 0, cmf) {}
        
        public ADCS(double depth, double chroma, double hue, CMF cmf) : base(depth, chroma, hue, cmf) { }

        public double Depth { get { return c0; } }

        public double Chroma { get { return c1; } }

        public double Hue { get { return c2; } }

        /// <summary>
        /// Conversion goes through the value's ADCS property; a null value is reported as
        /// ArgumentNullException, with the caught exception as its inner exception.
        /// </summary>
        public override Coordinate MakeSame(Coordinate value)
        {
            try 
            {
                return value.ADCS;
            } 
            catch (System.Exception ex)
            {
                if (value == null)
                    throw new System.ArgumentNullException(nameof(value), ex);
                else throw ex;
            }
        }

        protected override XYZ Default { get { return Conversions.XYZ(this); } }

        public override XYZ XYZ { get { return Conversions.XYZ(this); } }

        public static Compair<ADCS> operator -(ADCS sample, ADCS reference)
        {
            return new Compair<ADCS>(sample, reference);
        }

        public static Compairs<ADCS> operator -(IEnumerable<ADCS> samples, ADCS reference)
        {
            return new Compairs<ADCS>(samples, reference);
        }

        /// <summary>
        /// As for HunterLab, the shifted ADCS value is converted to CIE Lab; that conversion is not
        /// available, so this throws NotSupportedException.
        /// </summary>
        public static Lab operator +(ADCS sample, Compair<ADCS> delta)
        {
            try
            {
                // Each component is shifted by d0, d1 or d2 and the sample's CMF is kept, so depth
                // 10 with d0 = 2 gives depth 12.
                return new ADCS(sample.c0 + delta.d0, sample.c1 + delta.d1, sample.c2 + delta.d2, sample.CMF).Lab;
            }
            catch (System.Exception ex)
            {
                if (sample == null)
                    throw new System.ArgumentNullException(nameof(sample), ex);
                else throw ex;
            }
        }

        public static Lab operator -(ADCS sample, Compair<ADCS> delta)
        {
            try
            {
                return new ADCS(sample.c0 - delta.d0, sample.c1 - delta.d1, sample.c2 - delta.d2, sample.CMF).Lab;
            }
            catch (System.Exception ex)
            {
                if (sample == null)
                    throw new System.ArgumentNullException(nameof(sample), ex);
                else throw ex;
            }
        }
        protected ADCS(DecodeContext context) : base(context) { }

        public static new ADCS Decode(DecodeContext context)
        {
            try
            {
                var reff = context.ReadInt32();
                // For example, a read of -1 builds a new ADCS from the data that follows, while 3
                // casts the context's entry 3 to ADCS.
                return reff < 0 ? new ADCS(context) : (ADCS)context[reff];
            }
            catch (System.Exception ex)
            {
                if (context == null)
                    throw new System.ArgumentNullException(nameof(context), ex);
                else throw ex;
            }
        }
    }
}
