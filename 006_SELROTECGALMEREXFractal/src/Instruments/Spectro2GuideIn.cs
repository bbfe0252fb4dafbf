using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Spectro2GuideIn geometries.
    /// </summary>
    [Serializable]
    public class Spectro2GuideIn<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Construct a typed geometry collection for the Spectro2GuideIn that matches <paramref name="geometries"/>.
        /// </summary>
        public Spectro2GuideIn(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // The supplied collection must match the Spectro2GuideIn geometry set exactly. Otherwise
            // construction fails.
            if (Is(Spectro2GuideInFactory.Geometries) == false) throw new ArgumentException("Supplied geometries don't match Spectro2GuideIn geometries.", "geometries");
        }

        /// <summary>
        /// Deserialize this geometry collection.
        /// </summary>
        protected Spectro2GuideIn(DecodeContext context)
            : base(context)
        {
            //Nothing to do.
        }

        /// <summary>
        /// Decode this instrument-specification for measurements from <paramref name="context"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> equals null.</exception>
        public static Spectro2GuideIn<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative id means the object's data follows in the stream. Any other id refers
                // to an object already decoded in this context.
                int id = context.ReadInt32();
                return id < 0 ? new Spectro2GuideIn<T>(context) : (Spectro2GuideIn<T>)context[id];
            }
            catch (Exception e)
            {
                // A null context surfaces as a failure from ReadInt32 and is turned into
                // ArgumentNullException here. Other errors are rethrown unchanged, with their
                // stack kept.
                if (context == null) throw new ArgumentNullException("context", e);
                throw;
            }
        }

        /// <summary>
        /// Gives the name of the instrument.
        /// </summary>
        public override string ToString()
        {
            return "Spectro2GuideIn";
        }
    }
}
