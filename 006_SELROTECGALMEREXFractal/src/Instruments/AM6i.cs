using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// AM6i geometries.
    /// </summary>
    [Serializable]
    public class AM6i<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Construct a typed geometry collection for the AM6i that matches <paramref name="geometries"/>.
        /// </summary>
        public AM6i(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // The supplied collection must match the AM6i geometry set exactly. Otherwise
            // construction fails.
            if (Is(AM6iFactory.Geometries) == false) throw new ArgumentException("Supplied geometries don't match AM6i geometries.", "geometries");
        }

        /// <summary>
        /// Deserialize this geometry collection.
        /// </summary>
        protected AM6i(DecodeContext context)
            : base(context)
        {
            //Nothing to do.
        }

        /// <summary>
        /// Decode this instrument-specification for measurements from <paramref name="context"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> equals null.</exception>
        public static AM6i<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative id means the object's data follows in the stream. Any other id refers
                // to an object already decoded in this context.
                int id = context.ReadInt32();
                return id < 0 ? new AM6i<T>(context) : (AM6i<T>)context[id];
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
            return "AM6i";
        }
    }
}
