/*
 * Typed geometry set for Spectro2Guide45. The public constructor throws ArgumentException unless
 * the set matches Spectro2Guide45Factory.Geometries. Decode builds a new set from the context on a
 * negative index, or otherwise returns the object held at that index; a null context becomes an
 * ArgumentNullException.
 */
using SELROTEC.GALMEREX.Fractal;
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class Spectro2Guide45<T> : GeometriesTyped<T>
    {
        public Spectro2Guide45(GeometriesBase<T> geometries)
          : base(geometries)
        {
            if (!Is(Spectro2Guide45Factory.Geometries))
                throw new ArgumentException("Supplied geometries don't match Spectro2Guide45 geometries.", "geometries");
        }

        protected Spectro2Guide45(DecodeContext context)
          : base(context)
        { }

        public static Spectro2Guide45<T> Decode(DecodeContext context)
        {
            try
            {
                int index = context.ReadInt32();
                return index < 0 ? new Spectro2Guide45<T>(context) : (Spectro2Guide45<T>)context[index];
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                throw;
            }
        }

        public override string ToString()
        {
            return "Spectro2Guide45";
        }
    }
}
