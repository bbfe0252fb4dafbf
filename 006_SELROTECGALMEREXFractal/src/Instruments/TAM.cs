/*
 * A geometry set typed by T that can only be built from geometries matching TAMFactory.Geometries.
 * Decode either reads a new instance or returns one the context already holds.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;
    using Fractal;

    /// <summary>
    /// Total Appearance Measurement.
    /// </summary>
    [Serializable]
    public class TAM<T> : GeometriesTyped<T>
    {
        public TAM(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!Is(TAMFactory.Geometries))
                throw new ArgumentException("Supplied geometries don't match TotalAppearanceMeasurement geometries.");
        }

        protected TAM(DecodeContext context)
            : base(context)
        {
        }

        public static TAM<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative index means a new instance follows in the stream. Otherwise the index
                // refers to an object already decoded in the context, and the cast throws if that
                // object is not a TAM<T>.
                var index = context.ReadInt32();
                return index < 0 ? new TAM<T>(context) : (TAM<T>)context[index];
            }
            catch (Exception ex)
            {
                // A null context fails inside ReadInt32 and is rethrown as ArgumentNullException,
                // wrapping the original error.
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                throw;
            }
        }

        public override string ToString()
        {
            return "TotalAppearanceMeasurement";
        }
    }
}
