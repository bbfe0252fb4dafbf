/*
 * Wraps a geometry-keyed collection as a typed DF100 In set, accepting only collections that match
 * DF100InFactory.Geometries. Decode rebuilds an instance from a DecodeContext or reuses one
 * decoded earlier.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	//Selvera DF100 -  Including Instrument (inc) part measured
	//Typed geometries for serialization
	[Serializable]
	public class DF100In<T> : GeometriesTyped<T>
	{
		public DF100In(GeometriesBase<T> geometries) : base(geometries)
		{
			if (!Is(DF100InFactory.Geometries))
				throw new ArgumentException("Supplied geometries don't match Selvera DF100 In geometries.", nameof(geometries));
		}

		protected DF100In(DecodeContext context) : base(context)
		{
		}

		public static DF100In<T> Decode(DecodeContext context)
		{
			try
			{
				// A negative value means a new object follows in the stream. Any other value
				// indexes an object decoded earlier, and the cast throws if that entry has another
				// type.
				int reference = context.ReadInt32();
				return reference < 0 ?
					new DF100In<T>(context) :
					(DF100In<T>)context[reference];
			}
			catch (Exception ex)
			{
				if (context == null)
					throw new ArgumentNullException(nameof(context), ex);
				throw;
			}
		}

		public override string ToString()
		{
			return "Selvera DF100 In";
		}
	}
}
