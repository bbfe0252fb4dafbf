using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// A Selvera 550 In measurement geometry description.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class Selvera550In<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Initialize a new instance of Selvera550In from an existing instance.
        /// </summary>
        /// <param name="geometries">An existing instance.</param>
        public Selvera550In(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!Is(Selvera550InFactory.Geometries))
                throw new ArgumentException(
                    "Supplied geometries don't match Selvera 550 In geometries.", "geometries");
        }

        /// <summary>
        /// Deserializes a <c>Selvera550In</c>
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera550In</c>.</param>
        protected Selvera550In(DecodeContext context)
            : base(context) { }

        /// <summary>
        /// Deserialize a <c>Selvera550In</c> in a depth-safe manner.
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera550In</c>.</param>
        /// <returns>A <c>Selvera550In</c> at the
        /// current position in the context, or <c>Null</c>
        /// if one could not be determined.</returns>
        /// <remarks>Using this method is preferable to using
        /// the constructor taking a <c>DecodeContext</c> directly
        /// for top-level deserialization.</remarks>
        public static new Selvera550In<T> Decode(DecodeContext context)
        {
            try
            {
                int i = context.ReadInt32();
                return i < 0 ? new Selvera550In<T>(context) :
                    (Selvera550In<T>)context[i];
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
            return "Selvera 550 In";
        }
    }
}
