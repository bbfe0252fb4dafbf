using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Represents a single dataset measured with a Diffuse/8°In spectrophotometer.
    /// </summary>
    [Serializable]
    public class ColorCheckerDiffuse8In<T> : GeometriesTyped<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorCheckerDiffuse8In{T}" /> class.
        /// </summary>
        /// <param name="geometries">The geometric datasets to wrap.</param>
        /// <exception cref="System.ArgumentException">
        /// A required geometry is missing
        /// or
        /// supplied geometries doesn't match ColorChecker Diffuse/8°In geometry.
        /// </exception>
        public ColorCheckerDiffuse8In(GeometriesBase<T> geometries) : base(geometries)
        {
            // The dataset must match ColorCheckerDiffuse8InFactory.Geometries; a mismatch throws
            // here, after the base constructor has already wrapped the data.
            if (!Is(ColorCheckerDiffuse8InFactory.Geometries))
            {
                throw new ArgumentException("Supplied geometries doesn't match ColorChecker Diffuse/8°In geometry.");
            }
        }
        /// <summary>
        /// Initializes a encoded instance of the <see cref="ColorCheckerDiffuse8In{T}"/> class.
        /// </summary>
        /// <param name="context">The description of the encoded data.</param>
        protected ColorCheckerDiffuse8In(DecodeContext context) : base(context) { }
        /// <summary>
        /// Decodes serialized data.
        /// </summary>
        /// <param name="context">The description of the encoded data to decode.</param>
        /// <returns>The deserialized original object.</returns>
        public new static ColorCheckerDiffuse8In<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative Int32 means the data follows inline; any other value refers back to
                // an object already decoded in this context.
                var refnr = context.ReadInt32();
                // A back-reference of another type throws InvalidCastException.
                return refnr < 0 ? new ColorCheckerDiffuse8In<T>(context) : (ColorCheckerDiffuse8In<T>)context[refnr];
            }
            catch (Exception ex)
            {
                // A null context is reported as ArgumentNullException with the first failure as
                // its inner exception; rethrowing with "throw ex" loses the original stack trace.
                if (context == null) { throw new ArgumentNullException("context", ex); }
                throw ex;
            }
        }
        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>'ColorChecker Diffuse/8°In'</returns>
        public override string ToString() { return "ColorChecker Diffuse/8°In"; }
    }
}
