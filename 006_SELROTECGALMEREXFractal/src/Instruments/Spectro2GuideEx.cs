/*
 * Typed geometry set for Spectro2GuideEx. The public constructor throws ArgumentException unless
 * the set matches Spectro2GuideExFactory.Geometries. Decode reads an index from the context: a
 * negative value builds a new set, any other value returns the object held at that index, and a
 * null context is reported as ArgumentNullException.
 */
using SELROTEC.GALMEREX.Fractal;
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class Spectro2GuideEx<T> : GeometriesTyped<T>
    {
        public Spectro2GuideEx(GeometriesBase<T> geometries)
          : base(geometries)
        {
            if (!Is(Spectro2GuideExFactory.Geometries))
                throw new ArgumentException("Supplied geometries don't match Spectro2GuideEx geometries.", "geometries");
        }

        protected Spectro2GuideEx(DecodeContext context)
          : base(context)
        { }

        public static Spectro2GuideEx<T> Decode(DecodeContext context)
        {
            try
            {
                int index = context.ReadInt32();
                return index < 0 ? new Spectro2GuideEx<T>(context) : (Spectro2GuideEx<T>)context[index];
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
            return "Spectro2GuideEx";
        }
    }
}
