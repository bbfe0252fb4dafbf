/*
 * Wraps a geometry-keyed collection as a typed Selvera 800 In set. The public constructor rejects
 * any collection whose geometries differ from Selvera800InFactory.Geometries. Decode rebuilds an
 * instance or reuses one decoded earlier.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	//Selvera 800 -  Including Instrument (inc) part measured
	//Typed geometries for serialization
	[Serializable]
	public class Selvera800In<T> : GeometriesTyped<T>
	{
		public Selvera800In(GeometriesBase<T> geometries) : base(geometries)
		{
			if (!Is(Selvera800InFactory.Geometries))
				throw new ArgumentException("Supplied geometries don't match Selvera 800 In geometries.", nameof(geometries));
		}

		protected Selvera800In(DecodeContext context) : base(context)
		{
		}

		public static Selvera800In<T> Decode(DecodeContext context)
		{
			try
			{
				// A negative value means a new object follows in the stream. Any other value
				// indexes an earlier decoded object, and the cast throws if that entry has another
				// type.
				int reference = context.ReadInt32();
				return reference < 0 ?
					new Selvera800In<T>(context) :
					(Selvera800In<T>)context[reference];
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
			return "Selvera 800 In";
		}
	}
}
