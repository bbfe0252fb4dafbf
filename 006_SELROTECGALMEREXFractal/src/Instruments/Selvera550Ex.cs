using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// A Selvera 550 Ex measurement geometry description.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class Selvera550Ex<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Initialize a new instance of Selvera550Ex from an existing instance.
        /// </summary>
        /// <param name="geometries">An existing instance.</param>
        public Selvera550Ex(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!Is(Selvera550ExFactory.Geometries))
                throw new ArgumentException(
                    "Supplied geometries don't match Selvera 550 Ex geometries.", "geometries");
        }

        /// <summary>
        /// Deserializes a <c>Selvera550Ex</c>
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera550Ex</c>.</param>
        protected Selvera550Ex(DecodeContext context)
            : base(context) { }

        /// <summary>
        /// Deserialize a <c>Selvera550Ex</c> in a depth-safe manner.
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera550Ex</c>.</param>
        /// <returns>A <c>Selvera550Ex</c> at the
        /// current position in the context, or <c>Null</c>
        /// if one could not be determined.</returns>
        /// <remarks>Using this method is preferable to using
        /// the constructor taking a <c>DecodeContext</c> directly
        /// for top-level deserialization.</remarks>
        public static new Selvera550Ex<T> Decode(DecodeContext context)
        {
            try
            {
                int i = context.ReadInt32();
                return i < 0 ? new Selvera550Ex<T>(context) :
                    (Selvera550Ex<T>)context[i];
            }
            catch (Exception e)
            {
                if (context == null)
                    throw new ArgumentNullException("context", e);
                throw;
            }
        }

        /// <summary>
        /// Name of measurement geometries description.
        /// </summary>
        /// <returns>Name of geometries description.</returns>
        public override string ToString()
        {
            return "Selvera 550 Ex";
        }
    }
}
