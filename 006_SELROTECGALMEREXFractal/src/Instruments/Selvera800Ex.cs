using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// A Selvera 800 Ex measurement geometry description.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class Selvera800Ex<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Initialize a new instance of Selvera800Ex from an existing instance.
        /// </summary>
        /// <param name="geometries">An existing instance.</param>
        public Selvera800Ex(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!Is(Selvera800ExFactory.Geometries))
                throw new ArgumentException(
                    "Supplied geometries don't match Selvera 800 Ex geometries.", "geometries");
        }

        /// <summary>
        /// Deserializes a <c>Selvera800Ex</c>
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera800Ex</c>.</param>
        protected Selvera800Ex(DecodeContext context)
            : base(context) { }

        /// <summary>
        /// Deserialize a <c>Selvera800Ex</c> in a depth-safe manner.
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera800Ex</c>.</param>
        /// <returns>A <c>Selvera800Ex</c> at the
        /// current position in the context, or <c>Null</c>
        /// if one could not be determined.</returns>
        /// <remarks>Using this method is preferable to using
        /// the constructor taking a <c>DecodeContext</c> directly
        /// for top-level deserialization.</remarks>
        public static new Selvera800Ex<T> Decode(DecodeContext context)
        {
            try
            {
                int i = context.ReadInt32();
                return i < 0 ? new Selvera800Ex<T>(context) :
                    (Selvera800Ex<T>)context[i];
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
            return "Selvera 800 Ex";
        }
    }
}
