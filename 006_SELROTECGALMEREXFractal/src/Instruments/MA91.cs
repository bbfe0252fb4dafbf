/*
 * Holds one value of type T for each Xrite MA91 geometry. The public constructor rejects any set
 * whose geometries differ from MA91Factory.Geometries, while the decode path rebuilds a set from a
 * stream without that check.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class MA91<T> : GeometriesTyped<T>
    {
        public MA91(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!Is(MA91Factory.Geometries))
                throw new ArgumentException("Supplied geometries don't match Xrite MA91 geometries.", "geometries");
        }

        protected MA91(DecodeContext context)
            : base(context)
        {
        }

        public static MA91<T> Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                // A negative id means a fresh object follows; otherwise it is a back-reference to
                // one this context already decoded.
                return id < 0 ? new MA91<T>(context) : (MA91<T>)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }

        public override string ToString()
        {
            return "Xrite MA91";
        }
    }
}
