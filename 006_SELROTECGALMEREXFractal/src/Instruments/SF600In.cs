/*
 * Holds a geometry set typed by value, and accepts only geometries that match
 * SF600InFactory.Geometries. Decode either reads a new set from a context or returns one already
 * decoded there.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	using System;
	
	[Serializable]
	public	class SF600In<T>		: GeometriesTyped<T>
	{
		public		   SF600In(GeometriesBase<T> geometries) : base(geometries)
		{
			// This check runs after the base constructor, so a mismatching set throws
			// ArgumentException.
			if (!Is(SF600InFactory.Geometries))
			{ throw new ArgumentException("Supplied geometries don't match Selvera SF600 In geometries.", "geometries"); }
		}
		protected	   SF600In		(DecodeContext context)
			: base(context) { }
		public static SF600In<T> Decode(DecodeContext context)
		{
			try
			{
				int index = context.ReadInt32();
				return       index <  0 ? new SF600In<T>(context) : (SF600In<T>)context[index];
			}
			catch (Exception x) { throw context == null ? new ArgumentNullException("context", x) : x; }
		}
		
		public override string ToString() { return "Selvera SF600 In"; }
	}
}
