using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// AM3 Diffuse/8°In geometries.
    /// </summary>
    [Serializable]
    public class AM3Diffuse8In<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Construct a typed geometry collection for the AM3 Diffuse/8°In that matches <paramref name="geometries"/>.
        /// </summary>
        public AM3Diffuse8In(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // Only a collection matching the AM3 Diffuse/8°In geometry set is accepted.
            if (Is(AM3Diffuse8InFactory.Geometries) == false) throw new ArgumentException("Supplied geometries doesn't match AM3 Diffuse/8°In geometry.");
        }

        /// <summary>
        /// Deserialize this geometry collection.
        /// </summary>
        protected AM3Diffuse8In(DecodeContext context)
            : base(context)
        {
            //Nothing to do.
        }

        /// <summary>
        /// Decode this instrument-specification for measurements from <paramref name="context"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> equals null.</exception>
        public static AM3Diffuse8In<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative id starts a new object read from the stream. A non-negative id
                // returns the instance already registered under that id.
                int id = context.ReadInt32();
                return id < 0 ? new AM3Diffuse8In<T>(context) : (AM3Diffuse8In<T>)context[id];
            }
            catch (Exception e)
            {
                // A null context is reported as ArgumentNullException, wrapping the original
                // error. Every other failure propagates as thrown.
                if (context == null) throw new ArgumentNullException("context", e);
                throw;
            }
        }

        /// <summary>
        /// Gives the name of the instrument.
        /// </summary>
        public override string ToString()
        {
            return "AM3 Diffuse/8°In";
        }
    }
}
