/*
 * Holds values of type T keyed by geometry for the SP64Factory instrument type. The constructor
 * rejects any set whose geometries differ from SP64Factory.Geometries. Decode either builds a new
 * instance from the context or looks one up by index.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Serializable()]
	public class SP64<T> : GeometriesTyped<T>
	{
		#region Constructors
		public SP64(GeometriesBase<T> geometries) : base(geometries)
		{
			// Reading SP64Factory.Geometries runs that factory's static constructor first if it
			// has not yet run.
			if (!this.Is(SP64Factory.Geometries))
			{
				throw new ArgumentException("Supplied geometries don't match Xrite SP64 geometries.", "geometries");
			}
		}
		#endregion //Constructors

		#region Serialization
		// Constructors
		protected SP64(DecodeContext context) : base(context) { }

		// Decoder
		new public static SP64<T> Decode(DecodeContext context)
		{
			try
			{
				int index = context.ReadInt32();
				// A negative index decodes a new instance from the context; any other index
				// returns the stored object at that position.
				return (index < 0) ? new SP64<T>(context) : (SP64<T>)context[index];
			}
			catch (Exception e)
			{
				if (context == null)
				{
					throw new ArgumentNullException("context", e);
				}
				throw e;
			}
		}
		#endregion //Serialization

		#region Object
		public override string ToString()
		{
			return "Xrite SP64";
		}
		#endregion //Object
	}
}
