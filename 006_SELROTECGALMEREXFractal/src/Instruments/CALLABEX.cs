/*
 * CALLABEX provides construction from an existing set plus a checked identity test, decoding from
 * a DecodeContext, and a fixed display name. Decoding reads an int index first, then either builds
 * a new instance from the stream or returns one obtained through the context's indexer.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Geometry set checked on construction against the fixed CALLABEX geometries; any other set throws
    /// ArgumentException.
    /// </summary>
    [Serializable]
    public class CALLABEX<T> : GeometriesTyped<T>
    {
        public CALLABEX(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!this.Is(CALLABEXFactory.Geometries))
                throw new ArgumentException("Supplied geometries don't match CALLABEX geometries.");
        }

        protected CALLABEX(DecodeContext context) : base(context) {}

        /// <summary>
        /// A negative index means the geometry data follows inline and is read by the protected
        /// constructor. A non-negative index is resolved through context[index], and an object of
        /// another type there throws InvalidCastException.
        /// </summary>
        public static new CALLABEX<T> Decode(DecodeContext context)
        {
            try
            {
                var index = context.ReadInt32();
                if (index < 0)
                    return new CALLABEX<T>(context);

                return (CALLABEX<T>)context[index];
            }
            catch (Exception e)
            {
                // A null context fails on ReadInt32 and is rethrown as ArgumentNullException. Any
                // other failure is rethrown as it is.
                if (context == null)
                    throw new ArgumentNullException("context", e);
                throw e;
            }
        }

        public override string ToString()
        {
            return "CALLABEX";
        }
    }
}
