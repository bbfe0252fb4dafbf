using System;

namespace SELROTEC.GALMEREX.Fractal.Exceptions
{
	/// <summary>
	/// An error of the Fractal library (invalid product, model, colour group or calculation input).
	/// </summary>
	public class FractalException : Exception
	{
		public FractalException(string message) : base(message) { }

		public FractalException(string message, Exception innerException) : base(message, innerException) { }
	}
}
