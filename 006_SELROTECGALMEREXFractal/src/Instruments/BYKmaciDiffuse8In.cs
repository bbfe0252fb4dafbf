using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// BYK-mac i Diffuse/8°In geometries.
    /// </summary>
    [Serializable]
    public class BYKmaciDiffuse8In<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Construct a typed geometry collection for the BYK-mac i Diffuse/8°In that matches <paramref name="geometries"/>.
        /// </summary>
        public BYKmaciDiffuse8In(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // The supplied collection must match the BYK-mac i Diffuse/8°In geometry set exactly. Otherwise
            // construction fails.
            if (Is(BYKmaciDiffuse8InFactory.Geometries) == false) throw new ArgumentException("Supplied geometries don't match BYK-mac i Diffuse/8°In geometries.", "geometries");
        }

        /// <summary>
        /// Deserialize this geometry collection.
        /// </summary>
        protected BYKmaciDiffuse8In(DecodeContext context)
            : base(context)
        {
            //Nothing to do.
        }

        /// <summary>
        /// Decode this instrument-specification for measurements from <paramref name="context"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> equals null.</exception>
        public static BYKmaciDiffuse8In<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative id means the object's data follows in the stream. Any other id refers
                // to an object already decoded in this context.
                int id = context.ReadInt32();
                return id < 0 ? new BYKmaciDiffuse8In<T>(context) : (BYKmaciDiffuse8In<T>)context[id];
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
            return "BYK-mac i Diffuse/8°In";
        }
    }
}
