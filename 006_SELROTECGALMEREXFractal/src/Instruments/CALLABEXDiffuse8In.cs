/*
 * CALLABEXDiffuse8In decodes from a DecodeContext with the same scheme as CALLABEX: an int index
 * is read first, a negative index builds a new instance from the following data, and any other
 * index is resolved through the context's indexer and cast. ToString gives a fixed display name.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Single diffuse/8° geometry set; construction throws unless the supplied geometries match the
    /// CALLABEXDiffuse8In factory set.
    /// </summary>
    [Serializable]
    public class CALLABEXDiffuse8In<T> : GeometriesTyped<T>
    {
        public CALLABEXDiffuse8In(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!this.Is(CALLABEXDiffuse8InFactory.Geometries))
                throw new ArgumentException("Supplied geometries doesn't match CALLABEX Diffuse/8°In geometry.");
        }

        protected CALLABEXDiffuse8In(DecodeContext context) : base(context) {}

        public static new CALLABEXDiffuse8In<T> Decode(DecodeContext context)
        {
            try
            {
                var index = context.ReadInt32();
                // A negative index means the data is inline. A non-negative index is looked up and
                // cast, and the cast throws InvalidCastException if the stored object is another
                // type.
                if (index < 0)
                    return new CALLABEXDiffuse8In<T>(context);

                return (CALLABEXDiffuse8In<T>)context[index];
            }
            catch (Exception e)
            {
                // A null context is reported as ArgumentNullException wrapping the original error.
                if (context == null)
                    throw new ArgumentNullException("context", e);
                throw e;
            }
        }

        public override string ToString()
        {
            return "CALLABEX Diffuse/8°In";
        }
    }
}
