using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// AM6i Diffuse/8°In geometries.
    /// </summary>
    [Serializable]
    public class AM6iDiffuse8In<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Construct a typed geometry collection for the AM6i Diffuse/8°In that matches <paramref name="geometries"/>.
        /// </summary>
        public AM6iDiffuse8In(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // The supplied collection must match the AM6i Diffuse/8°In geometry set exactly. Otherwise
            // construction fails.
            if (Is(AM6iDiffuse8InFactory.Geometries) == false) throw new ArgumentException("Supplied geometries don't match AM6i Diffuse/8°In geometries.", "geometries");
        }

        /// <summary>
        /// Deserialize this geometry collection.
        /// </summary>
        protected AM6iDiffuse8In(DecodeContext context)
            : base(context)
        {
            //Nothing to do.
        }

        /// <summary>
        /// Decode this instrument-specification for measurements from <paramref name="context"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> equals null.</exception>
        public static AM6iDiffuse8In<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative id means the object's data follows in the stream. Any other id refers
                // to an object already decoded in this context.
                int id = context.ReadInt32();
                return id < 0 ? new AM6iDiffuse8In<T>(context) : (AM6iDiffuse8In<T>)context[id];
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
            return "AM6i Diffuse/8°In";
        }
    }
}
