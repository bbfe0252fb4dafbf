/*
 * Holds values of type T keyed by geometry for the Spectro1Factory instrument type. The
 * constructor rejects any set whose geometries differ from Spectro1Factory.Geometries. Decode
 * reads an Int32: a negative value builds a new instance from the context, and any other value
 * returns the stored object at that index.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Serializable()]
	public class Spectro1<T> : GeometriesTyped<T>
	{
		#region Constructors
		public Spectro1(GeometriesBase<T> geometries) : base(geometries)
		{
			if (!this.Is(Spectro1Factory.Geometries))
			{
				throw new ArgumentException("Supplied geometries don't match Spectro 1 geometries.", "geometries");
			}
		}
		#endregion //Constructors

		#region Serialization
		// Constructors
		protected Spectro1(DecodeContext context) : base(context) { }

		// Decoder
		new public static Spectro1<T> Decode(DecodeContext context)
		{
			try
			{
				int index = context.ReadInt32();
				return (index < 0) ? new Spectro1<T>(context) : (Spectro1<T>)context[index];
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
			return "Spectro 1";
		}
		#endregion //Object
	}
}
