/*
 * Defines the Selvera 800 In instrument type: one geometry, a Range, a default aperture, a
 * weighting set, a background set, and a references dictionary shared with the
 * SpectrophotometerType base. The static constructor registers the type under LongName. Create
 * places one value under the In geometry. CreateMeasurement and ReCreate validate collections by
 * wrapping them in Selvera800In, whose constructor compares them with Geometries. Decode restores
 * a factory from a DecodeContext, or returns one decoded earlier.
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
	//Factory class for Selvera800
	//Including part
	[Serializable]
	public class Selvera800InFactory : SpectrophotometerType
	{
		#region Construction

		public const string LongName = "Selvera 800 In";

		public static readonly Range Range = new Range(400, 31, 10, false);

		public static readonly Aperture DefaultAperture = Aperture.LAV;

		public static readonly Geometry Geo = new Geometry(0, 8, 0, 26, true, false);

		/// <summary>
		/// Must stay declared after Geo and before WadeSelvera800In and Bogus. Static initializers
		/// run in text order, and Create validates against this list, which would still be null if
		/// it were declared below them.
		/// </summary>
		public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new [] { Geo });

		public static readonly GeometriesTyped<LCHweights> WadeSelvera800In = Create(new LCHweights(1.0,1.5,1.0,1.0));

		/// <summary>
		/// A flat background spectrum of 31 entries, each 0.5, matching the count given as the
		/// second Range argument.
		/// </summary>
		private static readonly Selvera800In<R> Bogus = Create(new R(R.DefaultGlossCorrection, Range, new []			{ 0.5,  0.5,  0.5,  0.5,  0.5,  0.5,  0.5, 0.5, 0.5, 0.5,  0.5,  0.5, 0.5, 0.5,  0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 }));

		/// <summary>
		/// Shared by every factory instance and by the decoding constructor.
		/// </summary>
		internal static readonly IDictionary<string, GeometriesBase<R>> references = new Dictionary<string, GeometriesBase<R>>();

		public override Range GetRange()
		{
			return Range;
		}

		public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade => new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeSelvera800In);

		public override GeometriesBase<R> Background => Bogus;

		static Selvera800InFactory()
		{
			// A false result aborts type initialization, so any first use of this class throws
			// TypeInitializationException.
			if (!Register<Selvera800InFactory>(LongName))
				throw new FractalException("Could not register: " + LongName);
		}

		public Selvera800InFactory() : base(references, Create(Range))
		{
		}
		#endregion

		#region Calculation methods

		/// <summary>
		/// Creates a typed geometry of type Selvera800
		/// </summary>
		/// <returns>Selvera800 geometry</returns>
		public static Selvera800In<T> Create<T>(T Geo)
		{
			// The Selvera800In constructor validates this one-entry collection, so Create cannot
			// return a set with the wrong geometry.
			return new Selvera800In<T>(new Geometries<T>(3) {
				{ Selvera800InFactory.Geo, Geo }
			});
		}

		public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
		{
			try
			{
				return new Selvera800InMeasurement(
					name: name,
					instrumentID: instrumentID,
					calibrated: calibrated,
					geometries: new Selvera800In<R>(geometries),
					aperture: Aperture.Undefined,
					gloss: gloss,
					info: info);
			}
			catch (Exception ex)
			{
				// Only a null argument is converted to ArgumentNullException with the original
				// error as its inner exception. A geometry mismatch ArgumentException is rethrown
				// as is.
				if (geometries == null)
					throw new ArgumentNullException(nameof(geometries), ex);
				throw;
			}
		}

		/// <summary>
		/// Recreate typed geometry of type Selvera800
		/// </summary>
		/// <returns>Selvera800 geometry</returns>
		public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
		{
			// Throws before the Selvera800In constructor performs its own geometry check.
			if (!source.Is<Range>(this))
				throw new ArgumentException("source is not an Selvera 800 In");
			return new Selvera800In<T>(source);
		}

		public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
		{
			// Yields null for anything that is not a Selvera800In<R>; the gloss argument is not
			// read.
			return measurement as Selvera800In<R>;
		}
		#endregion

		#region Debug members

		public override string ToString()
		{
			return LongName;
		}
		#endregion

		#region Serialization

		protected Selvera800InFactory(DecodeContext context) : base(context, references)
		{
		}

		public static Selvera800InFactory Decode(DecodeContext context)
		{
			try
			{
				// A negative value means a new factory is decoded from the stream; any other value
				// indexes an object decoded earlier.
				int reference = context.ReadInt32();
				return reference < 0 ?
					new Selvera800InFactory(context) :
					(Selvera800InFactory)context[reference];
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
