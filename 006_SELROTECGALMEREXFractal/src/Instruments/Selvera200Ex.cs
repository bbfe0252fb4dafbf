using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Geometry set of a Selvera 200 Ex, made of the single gloss-excluded geometry; construction
    /// rejects any other set.
    /// </summary>
    [Serializable]
    public class Selvera200Ex<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Selvera200Ex(GeometriesBase<T> geometries) : base(geometries)
        {
#pragma warning disable CS8620 // Argument cannot be used for parameter due to differences in the nullability of reference types.
            // Any set that differs from the factory's single geometry throws, so every instance
            // holds exactly that geometry.
            if (!Is(Selvera200ExFactory.Geometries))
                throw new ArgumentException("Supplied geometries don't match Selvera 200 Ex geometries.", nameof(geometries));
#pragma warning restore CS8620 // Argument cannot be used for parameter due to differences in the nullability of reference types.
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected Selvera200Ex(DecodeContext context) : base(context) { }

        /// <summary>
        /// Retrieves a Selvera200Ex object from a decode context.
        /// </summary>
        /// <param name="context">The <see cref="DecodeContext"/> with the encoded data.</param>
        /// <returns>The decoded value.</returns>
        public static Selvera200Ex<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative reference id means a fresh object follows in the stream; otherwise
                // the id points to an object already decoded.
                var refId = context.ReadInt32();
                if (refId < 0)
                    return new Selvera200Ex<T>(context);
                else
                    return (Selvera200Ex<T>)context[refId];
            }
            catch (Exception ex)
            {
                // A null context fails on the first read, so that failure is reported as an
                // argument null error wrapping the original one.
                if (context is null)
                    throw new ArgumentNullException(nameof(context), ex);
                throw ex;
            }
        }

        public override string ToString()
        {
            return "Selvera 200 Ex";
        }
    }
}
