using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Represents data measured with a ColorChecker.
    /// </summary>
    [Serializable]
    public class ColorChecker<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorChecker{T}" /> class.
        /// </summary>
        /// <param name="geometries">The geometric datasets to wrap.</param>
        /// <exception cref="System.ArgumentException">
        /// A required geometry is missing
        /// or
        /// Supplied geometries don't match ColorChecker geometries
        /// </exception>
        public ColorChecker(GeometriesBase<T> geometries) : base(geometries)
        {
            // Every instance is checked against ColorCheckerFactory.Geometries, so a dataset with
            // a missing or extra geometry cannot be wrapped.
            if (!Is(ColorCheckerFactory.Geometries))
            {
                throw new ArgumentException("Supplied geometries don't match ColorChecker geometries.");
            }
        }
        /// <summary>
        /// Initializes a encoded instance of the <see cref="ColorChecker{T}"/> class.
        /// </summary>
        /// <param name="context">The description of the encoded data.</param>
        protected ColorChecker(DecodeContext context) : base(context) { }
        /// <summary>
        /// Decodes serialized data.
        /// </summary>
        /// <param name="context">The description of the encoded data to decode.</param>
        /// <returns>The deserialized original object.</returns>
        public new static ColorChecker<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative Int32 means the data follows inline; any other value is an index into
                // objects already decoded in this context.
                var refnr = context.ReadInt32();
                return refnr < 0 ? new ColorChecker<T>(context) : (ColorChecker<T>)context[refnr];
            }
            catch (Exception ex)
            {
                // A null context is reported as ArgumentNullException, and "throw ex" below resets
                // the stack trace.
                if (context == null) { throw new ArgumentNullException("context", ex); }
                throw ex;
            }
        }
        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>'ColorChecker'</returns>
        public override string ToString() { return "ColorChecker"; }
    }
}
