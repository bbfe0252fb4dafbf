using System;
namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// This interface serves to mark a class as being encodable and decodable.
    /// </summary>
    public partial interface IStreamable
    {
        /// <summary>
        /// Serializes an object into an output stream.
        /// </summary>
        /// <remarks>
        /// This method must be overridden by derived classes to serialize the object for persistence.
        /// 
        /// Derived classes should override this method to pass context to a deserialization constructor.
        /// </remarks>
        /// <param name="context">The location where to serialize.</param>
        /// <returns>Whether the full object contents were encoded (i.e. object reference was not previously encoded).</returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// context is <see langword="null"/> (C# and Visual Basic) or <see langword="Nothing"/> (Visual Basic).
        /// </exception>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs.
        /// </exception>
        bool Encode(EncodeContext context);
    }
}
