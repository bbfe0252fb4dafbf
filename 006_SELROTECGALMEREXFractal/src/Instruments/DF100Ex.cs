/*
 * Wraps a geometry-keyed value collection as a typed DF100 Ex set. The public constructor accepts
 * only collections whose geometries match DF100ExFactory.Geometries. Decode either rebuilds an
 * instance from a DecodeContext or returns one that was decoded earlier.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	//DF100 - Excluding Instrument (ex) part measured
	//Typed geometries for serialization
	[Serializable]
	public class DF100Ex<T> : GeometriesTyped<T>
	{
		public DF100Ex(GeometriesBase<T> geometries) : base(geometries)
		{
			if (!Is(DF100ExFactory.Geometries))
				throw new ArgumentException("Supplied geometries don't match Selvera DF100 Ex geometries.", nameof(geometries));
		}

		protected DF100Ex(DecodeContext context) : base(context)
		{
		}

		public static DF100Ex<T> Decode(DecodeContext context)
		{
			try
			{
				// A negative value means a new object follows in the stream. Any other value
				// indexes an object decoded earlier, and the cast throws if that entry has another
				// type.
				int reference = context.ReadInt32();
				return reference < 0 ?
					new DF100Ex<T>(context) :
					(DF100Ex<T>)context[reference];
			}
			catch (Exception ex)
			{
				// Any failure with a null context is reported as ArgumentNullException, with the
				// original error as its inner exception.
				if (context == null)
					throw new ArgumentNullException(nameof(context), ex);
				throw;
			}
		}

		public override string ToString()
		{
			return "Selvera DF100 Ex";
		}
	}
}
