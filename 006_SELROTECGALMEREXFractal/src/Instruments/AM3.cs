using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// AM3 geometries.
    /// </summary>
    [Serializable]
    public class AM3<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Construct a typed geometry collection for the AM3 that matches <paramref name="geometries"/>.
        /// </summary>
        public AM3(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // The supplied collection must match the AM3 geometry set exactly. Otherwise
            // construction fails.
            if (Is(AM3Factory.Geometries) == false) throw new ArgumentException("Supplied geometries don't match AM3 geometries.", "geometries");
        }

        /// <summary>
        /// Deserialize this geometry collection.
        /// </summary>
        protected AM3(DecodeContext context)
            : base(context)
        {
            //Nothing to do.
        }

        /// <summary>
        /// Decode this instrument-specification for measurements from <paramref name="context"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> equals null.</exception>
        public static AM3<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative id means the object's data follows in the stream. Any other id refers
                // to an object already decoded in this context.
                int id = context.ReadInt32();
                return id < 0 ? new AM3<T>(context) : (AM3<T>)context[id];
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
            return "AM3";
        }
    }
}
