using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Geometries capture by an Selvera SF600 Ex instrument.
    /// Scope: Used by engine
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class SF600Ex<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SF600Ex{T}"/> class.
        /// </summary>
        /// <param name="geometries">Geometries to use.</param>
        public SF600Ex(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // Rejects any geometry set that does not match the SF600 Ex factory geometries.
            if (!Is(SF600ExFactory.Geometries))
            {
                throw new ArgumentException("Supplied geometries don't match Selvera SF600 Ex geometries.", "geometries");
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SF600Ex{T}"/> class by deserialising a stream.
        /// </summary>
        /// <param name="context">
        /// Deserialising stream.
        /// </param>
        protected SF600Ex(DecodeContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Factory method to construct an <see cref="SF600Ex{T}"/> instance from stream.
        /// </summary>
        /// <param name="context">
        /// Deserialising stream.
        /// </param>
        /// <returns>
        /// A new <see cref="SF600Ex{T}"/> object.
        /// </returns>
        public static SF600Ex<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative index means a new object follows in the stream. Otherwise, the index
                // refers to an object already decoded in the context.
                int index = context.ReadInt32();
                return index < 0
                           ? new SF600Ex<T>(context)
                           : (SF600Ex<T>)context[index];
            }
            catch (Exception innerException)
            {
                // A null context surfaces as ArgumentNullException wrapping the original error.
                // Any other failure is rethrown unchanged.
                if (context == null)
                {
                    throw new ArgumentNullException("context", innerException);
                }

                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return "Selvera SF600 Ex";
        }
    }
}
