/*
 * Defines the DF100 Ex instrument type: its single geometry, its Range, its default aperture, a
 * weighting set, a background set, and a references dictionary handed to the SpectrophotometerType
 * base. The static constructor registers the type under LongName. Create places one value under
 * the Ex geometry. CreateMeasurement and ReCreate validate incoming collections by building
 * DF100Ex wrappers around them. Decode and the protected constructor restore a factory from a
 * DecodeContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	//Factory class for Selvera DF100
	//Excluding part
	[Serializable]
	public class DF100ExFactory : SpectrophotometerType
	{
		#region Construction

		public const string LongName = "Selvera DF100 Ex";

		public static readonly Range Range = new Range(400, 31, 10, false);

		public static readonly Aperture DefaultAperture = Aperture.LAV;

		public static readonly Geometry Geo = new Geometry(0, 8, 0, 22, false, false);

		/// <summary>
		/// Keep this declared after Geo and before WadeDF100Ex and Bogus. Static initializers run
		/// in text order, and Create checks its collection against this list, which would still be
		/// null if it were declared later.
		/// </summary>
		public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

		public static readonly GeometriesTyped<LCHweights> WadeDF100Ex = Create(new LCHweights(1.0,1.5,1.0,1.0));

		/// <summary>
		/// A flat background spectrum of 31 entries, each 0.5, matching the count given as the
		/// second Range argument.
		/// </summary>
		private static readonly DF100Ex<R> Bogus = Create(
			new R(R.DefaultGlossCorrection, Range, new[]			{ 0.5,  0.5,  0.5,  0.5,  0.5,  0.5,  0.5, 0.5, 0.5, 0.5,  0.5,  0.5, 0.5, 0.5,  0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 })
			);

		/// <summary>
		/// One dictionary shared by every factory instance, including those built by the decoding
		/// constructor.
		/// </summary>
		internal static readonly IDictionary<string, GeometriesBase<R>> references = new Dictionary<string, GeometriesBase<R>>();

		public override Range GetRange()
		{
			return Range;
		}

		public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade => new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeDF100Ex);

		public override GeometriesBase<R> Background => Bogus;

		static DF100ExFactory()
		{
			// A false result fails type initialization, so the first use of this class throws
			// TypeInitializationException.
			if (!Register<DF100ExFactory>(LongName))
				throw new FractalException("Could not register: " + LongName);
		}

		public DF100ExFactory() : base(references, Create(Range))
		{
		}
		#endregion

		#region Calculation methods

		/// <summary>
		/// Creates a typed geometry of type DF100
		/// </summary>
		/// <returns>DF100 geometry</returns>
		public static DF100Ex<T> Create<T>(T Geo)
		{
			// The DF100Ex constructor checks this one-entry collection against Geometries, so
			// Create cannot return a mismatched set.
			return new DF100Ex<T>(new Geometries<T>(3) {
				{ DF100ExFactory.Geo, Geo }
			});
		}

		public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
		{
			try
			{
				return new DF100ExMeasurement(
					name: name,
					instrumentID: instrumentID,
					calibrated: calibrated,
					geometries: new DF100Ex<R>(geometries),
					aperture: Aperture.Undefined,
					gloss: gloss,
					info: info);
			}
			catch (Exception ex)
			{
				// Only a null argument is turned into ArgumentNullException, wrapping the original
				// error. The mismatch ArgumentException from the DF100Ex constructor is rethrown
				// unchanged.
				if (geometries == null)
					throw new ArgumentNullException(nameof(geometries), ex);
				throw;
			}
		}

		/// <summary>
		/// Recreate typed geometry of type DF100
		/// </summary>
		/// <returns>DF100 geometry</returns>
		public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
		{
			// Throws before the DF100Ex constructor runs its own geometry check.
			if (!source.Is<Range>(this))
				throw new ArgumentException("source is not an Selvera DF100 Ex");
			return new DF100Ex<T>(source);
		}

		public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
		{
			// Returns null when the input is not a DF100Ex<R>; the gloss argument is not read.
			return measurement as DF100Ex<R>;
		}
		#endregion

		#region Debug members

		public override string ToString()
		{
			return LongName;
		}
		#endregion

		#region Serialization

		protected DF100ExFactory(DecodeContext context) : base(context, references)
		{
		}

		public static DF100ExFactory Decode(DecodeContext context)
		{
			try
			{
				// A negative value means a new factory is decoded from the stream; any other value
				// indexes an object decoded earlier.
				int reference = context.ReadInt32();
				return reference < 0 ?
					new DF100ExFactory(context) :
					(DF100ExFactory)context[reference];
			}
			catch (Exception ex)
			{
				if (context == null)
					throw new ArgumentNullException(nameof(context), ex);
				throw;
			}
		}
		#endregion
	}
}
