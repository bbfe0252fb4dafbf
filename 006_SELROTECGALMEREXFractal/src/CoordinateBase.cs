using System;
using System.Collections.Generic;
using System.Linq;
namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// the base class for coordinates
    /// </summary>
    public class CoordinateBase : IEquatable<CoordinateBase>, IEqualityComparer<CoordinateBase>, IStreamable
    {
        #region coordinates
        /// <summary>
        /// the first coordinate
        /// </summary>
        public readonly double c0;
        /// <summary>
        /// the second coordinate
        /// </summary>
        public readonly double c1;
        /// <summary>
        /// the third coordinate
        /// </summary>
        public readonly double c2;
        #endregion
        /// <summary>
        /// gets the transformation that produced the tuple
        /// </summary>
        public CMF CMF { get; private set; }
        /// <summary>
        /// constructs a new <see cref="CoordinateBase"/>
        /// </summary>
        /// <param name="c1">the value for the first coordinate</param>
        /// <param name="c2">the value for the second coordinate</param>
        /// <param name="c3">the value for the third coordinate</param>
        /// <param name="cmf">the <see cref="CMF"/> to use</param>
        public CoordinateBase(double c1, double c2, double c3, CMF cmf)
        {
            if (cmf == null)
                throw new ArgumentNullException("cmf");
            this.CMF = cmf;
            // The parameters are named from one but are stored in the zero-based fields: c1 goes
            // to c0, c2 to c1, and c3 to c2.
            this.c0 = c1;
            this.c1 = c2;
            this.c2 = c3;
        }
        /// <summary>
        /// gets the coordinate at a particular index
        /// </summary>
        /// <param name="index">the index of the coordinate to get; one of: 0, 1, or 2.</param>
        /// <returns>the indicated coordinate</returns>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return this.c0;
                    case 1:
                        return this.c1;
                    case 2:
                        return this.c2;
                    default:
                        // Only 0, 1 and 2 are valid. Any other index, including a negative one,
                        // throws.
                        throw new IndexOutOfRangeException("index must equal 1, 2, or 3.");
                }
            }
        }
        /// <summary>
        /// converts a <see cref="CoordinateBase"/> to a <see cref="Double"/> array of length 3 containing the coordinates; because this method converts from a more complex type to a less complex type, an explicit cast is required
        /// </summary>
        /// <param name="c">the value to convert</param>
        /// <returns>a <see cref="Double"/> array of length 3 containing [0]=<see cref="CoordinateBase.c0"/>, [1]=<see cref="CoordinateBase.c1"/>, and [2]=<see cref="CoordinateBase.c2"/>, respectively</returns>
        public static explicit operator double[](CoordinateBase c)
        {
            try
            {
                // A null c fails here with NullReferenceException. The handler turns that into
                // ArgumentNullException and keeps the original as the inner exception.
                return new double[] { c.c0, c.c1, c.c2 };
            }
            catch (Exception ex)
            {
                if (((object)c) == null)
                    throw new ArgumentNullException("c", ex);
                else
                    throw ex;
            }
        }
        /// <summary>
        /// converts a <see cref="CoordinateBase"/> to a <see cref="Single"/> array of length 3 containing the coordinates; because this method converts from a more complex type to a less complex type, an explicit cast is required
        /// </summary>
        /// <param name="c">the value to convert</param>
        /// <returns>a <see cref="Single"/> array of length 3 containing [0]=<see cref="CoordinateBase.c0"/>, [1]=<see cref="CoordinateBase.c1"/>, and [2]=<see cref="CoordinateBase.c2"/>, respectively</returns>
        public static explicit operator float[](CoordinateBase c)
        {
            try
            {
                // Each value is narrowed to float, which loses precision. Values beyond the float
                // range become infinity.
                return new float[] { (float)c.c0, (float)c.c1, (float)c.c2 };
            }
            catch (Exception ex)
            {
                if (((object)c) == null)
                    throw new ArgumentNullException("c", ex);
                else
                    throw ex;
            }
        }
        /// <summary>
        /// gets the text form of the object
        /// </summary>
        /// <returns>the three coordinates followed by the <see cref="CMF"/> in parentheses</returns>
        public override string ToString()
        {
            return String.Format("{0}, {1}, {2} ({3})", c0, c1, c2, CMF);
        }
        /// <summary>
        /// gets if the supplied value is equal to the current one
        /// </summary>
        /// <param name="other">the value to test</param>
        /// <returns><strong>true</strong> if it is equal, or <strong>false</strong>
        /// if it is not.  If <paramref name="other"/> is null, then the result is always false.</returns>
        public bool Equals(CoordinateBase other)
        {
            if (((object)other) == null)
                return false;
            else if (other.c0 != c0
                || other.c1 != c1
                || other.c2 != c2)
                return false;
            else
                return ((object)other.CMF) == ((object)CMF);
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // as yields null for objects of any other type, and they then compare unequal.
            CoordinateBase other = obj as CoordinateBase;
            if (((object)other) == null)
                return false;
            else if (other.c0 != c0
                || other.c1 != c1
                || other.c2 != c2)
                return false;
            else
                return ((object)other.CMF) == ((object)CMF);
        }
        /// <summary>
        /// returns if the values of <see cref="CoordinateBase.c0"/>, <see cref="CoordinateBase.c1"/>, and <see cref="CoordinateBase.c2"/> are the same by invoking <see cref="CoordinateBase.Equals(CoordinateBase)"/> (if <paramref name="x"/> is not null)
        /// </summary>
        /// <param name="x">this instance</param>
        /// <param name="y">the instance to compare to</param>
        /// <returns>if <paramref name="x"/> is null, then <strong>false</strong>;
        /// otherwise, the value of calling <c>x.Equals(y)</c></returns>
        public bool Equals(CoordinateBase x, CoordinateBase y)
        {
            // Unlike ==, a null x gives false even when y is also null.
            if (((object)x) == null)
                return false;
            else
                return x.Equals(y);
        }
        /// <summary>
        /// gets the hash code for the supplied object
        /// </summary>
        /// <param name="obj">the object whose hash is needed</param>
        /// <returns>if <paramref name="obj"/> is <strong>null</strong>, then <strong>0</strong>;
        /// otherwise, the value of <c>obj.GetHashCode()</c></returns>
        public int GetHashCode(CoordinateBase obj)
        {
            if (obj == null)
                return 0;
            else
                return obj.GetHashCode();
        }
        /// <summary>
        /// gets the hash code for the object
        /// </summary>
        /// <returns>combines the hash codes for <see cref="CoordinateBase.c0"/>, <see cref="CoordinateBase.c1"/>, and <see cref="CoordinateBase.c2"/> by exclusive or</returns>
        public override int GetHashCode()
        {
            // The CMF is left out of the hash, so equal coordinates under different CMFs collide.
            // Xor ignores order, so (1, 2, 3) and (3, 2, 1) hash alike, and two equal coordinates
            // cancel, giving (5, 5, 7) the same hash as (9, 9, 7).
            return c0.GetHashCode() ^ c1.GetHashCode() ^ c2.GetHashCode();
        }
        /// <summary>
        /// gets if two <see cref="CoordinateBase"/> instances are equal
        /// </summary>
        /// <param name="first">the first instance</param>
        /// <param name="second">the second instance</param>
        /// <returns>if <paramref name="first"/> is null, then if <paramref name="second"/> is null
        /// then <strong>true</strong>; otherwise, <strong>false</strong>.  Otherwise, effectively the result of
        /// <c>first.Equals(second);</c></returns>
        public static bool operator ==(CoordinateBase first, CoordinateBase second)
        {
            // Comparing as object avoids calling this operator again. It also makes two nulls, or
            // the same instance, equal without calling Equals.
            if (((object)first) == ((object)second))
                return true;
            else if (((object)first) == null)
                return false;
            else
                return first.Equals(second);
        }
        /// <summary>
        /// gets if two <see cref="CoordinateBase"/> instances are different
        /// </summary>
        /// <param name="first">the first instance</param>
        /// <param name="second">the second instance</param>
        /// <returns>if <paramref name="first"/> is null, then if <paramref name="second"/> is not null
        /// then <strong>true</strong>; otherwise, <strong>false</strong>.  Otherwise, effectively the result of <c>!first.Equals(second);</c></returns>
        public static bool operator !=(CoordinateBase first, CoordinateBase second)
        {
            // Defined through == so that the two operators always give opposite answers.
            return !(first == second);
        }
        /// <summary>
        /// decodes a <see cref="CoordinateBase"/> from a stream
        /// </summary>
        /// <param name="context">the <see cref="DecodeContext"/></param>
        protected CoordinateBase(DecodeContext context)
        {
            try
            {
                // The instance is registered before anything nested is read, so it takes the same
                // position in the context that Encode gave it when it called Add before encoding
                // the CMF. The reads below must stay in Encode's order: CMF, c0, c1, c2.
                context.Add(this);
                CMF = context.Decode<CMF>();
                c0 = context.ReadDouble();
                c1 = context.ReadDouble();
                c2 = context.ReadDouble();
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                else
                    throw ex;
            }
        }
        /// <summary>
        /// encodes a <see cref="CoordinateBase"/> to a stream
        /// </summary>
        /// <param name="context">the <see cref="EncodeContext"/></param>
        public virtual bool Encode(EncodeContext context)
        {
            try
            {
                // A negative index means this instance has not been written to this context yet.
                // Otherwise only the index is written, as a reference to the earlier copy, and
                // true is returned.
                int index = context[this];
                context.Write(index);
                if (index < 0)
                {
                    // Add comes before the CMF is encoded so that positions line up with the
                    // decoding constructor, which also adds itself first.
                    context.Add(this);
                    context.Encode<CMF>(CMF);
                    context.Write(c0);
                    context.Write(c1);
                    context.Write(c2);
                }
                return index >= 0;
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                else
                    throw ex;
            }
        }
    }
}
