/*
 * Defines a spectrophotometer type with one geometry over a fixed Range. It has an empty reference
 * lookup and a flat Background reading, and it registers under LongName when the type is first
 * used. Create wraps a value in a one-geometry SP64<T>, and CreateMeasurement returns an
 * SP64Measurement. Convert accepts only values that are already SP64<R>.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Serializable()]
	public class SP64Factory : SpectrophotometerType
	{
		#region Fields
		public const string LongName = "Xrite SP64";

		internal static readonly IDictionary<string, GeometriesBase<R>> references;

		// Publicly referencable scales and geometries
		public static readonly Range Range;
		public static readonly Geometry Geo;
		public static readonly ReadOnlyCollection<Geometry> Geometries;

		public static readonly GeometriesTyped<LCHweights> WadeSP64;

		/// <summary>
		/// Returned as Background: an R holding 0.5 at each of its 31 entries, with the default
		/// gloss correction.
		/// </summary>
		private static readonly SP64<R> Bogus;

		#endregion //Fields

		#region Properties
		public override Range GetRange()
		{
			return Range;
		}

		public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
		{
			get
			{
				return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeSP64);
			}
		}

		public override GeometriesBase<R> Background
		{
			get
			{
				return Bogus;
			}
		}
		#endregion //Properties

		#region Static
		static SP64Factory()
		{
			Range = new Range(400, 31, 10, false);
			Geo = new Geometry(0, 8, 0, 8, true, false);

			// Must be assigned before the first Create call below, because the SP64<T> constructor
			// checks against it. When that constructor reads it from inside this static
			// constructor, it sees only the fields assigned so far.
			Geometries = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo });

			WadeSP64 = SP64Factory.Create(new LCHweights(1.0, 1.5, 1.0, 1.0));
			Bogus = Create(new R(R.DefaultGlossCorrection, Range, new double[] { 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5,
												0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5,
												0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 }));

			// Empty, so this type passes no reference readings to its base class.
			references = new Dictionary<string, GeometriesBase<R>>(){};

			// A refusal throws, which makes later uses of the type fail with
			// TypeInitializationException.
			if (!Register<SP64Factory>(LongName))
			{
				throw new Exceptions.FractalException("Could not register: " + LongName);
			}
		}

		/// <summary>
		/// The base class receives the empty lookup and the shared Range, wrapped as a one-geometry
		/// SP64&lt;Range&gt;.
		/// </summary>
		public SP64Factory() : base(references, Create(Range))
		{}

		public static SP64<T> Create<T>(T Geo)
		{
			return new SP64<T>(new Geometries<T>(1)
			{
				{ SP64Factory.Geo, Geo }
			});
		}
		#endregion //Statics

		#region IDeviceFactory Interface		
		public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null)
		{
			try
			{
				// The SP64<R> constructor rejects mismatched geometries. If anything fails and
				// geometries is null, the failure is rethrown as ArgumentNullException.
				return new SP64Measurement(name, instrumentID, calibrated, new SP64<R>(geometries), gloss, info);
			}
			catch (Exception e)
			{
				if (geometries == null)
				{
					throw new ArgumentNullException("geometries", e);
				}
				throw e;
			}
		}

		public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
		{
			if (!(source.Is(this)))
			{
				throw new ArgumentException("source is not an " + LongName);
			}
			return new SP64<T>(source);
		}
		#endregion //IDeviceFactory Interface

		#region ISpectrophotometerType Interface
		/// <summary>
		/// Converts nothing: the cast returns an existing SP64&lt;R&gt; unchanged and returns null
		/// for any other type.
		/// </summary>
		public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
		{
			return measurement as SP64<R>;
		}

		#endregion //ISpectrophotometerType Interface

		#region Object Overrides
		public override string ToString()
		{
			return LongName;
		}
		#endregion //Object Overrides

		#region Serialization
		// Constructors
		protected SP64Factory(Fractal.DecodeContext context) : base(context, references) { }

		// Decoder
		new public static SP64Factory Decode(Fractal.DecodeContext context)
		{
			try
			{
				int index = context.ReadInt32();
				// A negative index decodes a new factory from the context; any other index returns
				// the stored object at that position.
				return (index < 0) ? new SP64Factory(context) : (SP64Factory)context[index];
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
	}

}
