using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Class for the specific BYK Solid 45.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[Serializable]
	public class BYKSolid45<T> : GeometriesTyped<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BYKSolid45{T}" /> class.
		/// </summary>
		/// <param name="geometries">The geometries.</param>
		public BYKSolid45(GeometriesBase<T> geometries)
			: base(geometries)
		{
			// The base constructor copies the data first, and this check then rejects any layout
			// that differs from the BYK Solid 45 geometries.
			if (!Is(BYKSolid45Factory.Geometries))
				throw new ArgumentException("Supplied geometries doesn't match BYK Solid 45 geometry.");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BYKSolid45{T}"/> class.
		/// </summary>
		/// <param name="context">The starting context for decoding.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		protected BYKSolid45(DecodeContext context) : base(context) { }

		/// <summary>
		/// Decodes the begining of a binary stream to this generic object.
		/// </summary>
		/// <param name="context">The starting context for decoding.</param>
		/// <returns>An observer specific geometries.</returns>
		/// <exception cref="System.ArgumentNullException">context</exception>
		public static BYKSolid45<T> Decode(DecodeContext context)
		{
			// A null context is detected only when ReadInt32 fails, and it is then rethrown as
			// ArgumentNullException.
			try
			{
				var casedIndex = context.ReadInt32();
				// A negative index means a new object follows in the stream, and any other value
				// refers back to an object already decoded. The cast fails if that object is a
				// different type.
				return (casedIndex < 0) ? new BYKSolid45<T>(context) : (BYKSolid45<T>) context[casedIndex];
			}
			catch (Exception e)
			{
				if (context == null)
					throw new ArgumentNullException("context", e);
				throw;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>BYKSolid45.</returns>
		public override string ToString()
		{
			// The same text is returned for every T.
			return "BYK Solid 45";
		}
	}
}
