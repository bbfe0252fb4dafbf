/*
 * Describes a single-geometry spectrophotometer type. The static constructor builds the shared
 * range, geometry, weighting and flat background, then registers the type under LongName.
 * Instances are built around an empty reference table. They turn raw reflectance geometries into
 * SF600ExMeasurement objects, rewrap or filter geometry sets, and are read back from a
 * DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	using Data;
	using Exceptions;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using Range = SELROTEC.GALMEREX.Fractal.Range;
	
	[Serializable]
	public class SF600ExFactory : SpectrophotometerType
	{
		public const string LongName = "Selvera SF600 Ex";
		/// <summary>
		/// Stays empty because this type registers no named reference tiles, but the instance
		/// constructor still passes it to the base.
		/// </summary>
		internal static readonly IDictionary<string, GeometriesBase<R>> references;
		
		public static readonly Range			Range;
		public static readonly Diffuse8.Aperture DefaultAperture;
		public static readonly Geometry			Geo;
		public static readonly ReadOnlyCollection<Geometry> Geometries;
		
		public override Range GetRange () { return Range; }
		
		public	static readonly GeometriesTyped<LCHweights> WadeSF600Ex;
		public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade { get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeSF600Ex); } }
		
		private	static readonly SF600Ex<R> Bogus;
		public override GeometriesBase< R> Background	{ get { return             Bogus ; } }
		
		/// <summary>
		/// Order matters here. Range and Geo must be assigned before the Create calls that use
		/// them, and references before Register. If registration fails, the FractalException
		/// escapes the type initializer, so every later use of the class fails.
		/// </summary>
		static SF600ExFactory()
		{
			Range			 = new Range(400, 31, 10);
			DefaultAperture	 = Diffuse8.Aperture.LAV;
			Geo		= new Geometry(0, 8, 00, 26, false, false);
			Geometries =  new ReadOnlyCollection<Geometry>(new[] { Geo });
			
			WadeSF600Ex =  Create(new LCHweights(1.0, 1.5, 1.0, 1.0));
			// The background carries a reflectance of 0.5 at every point of Range, with one array
			// value per point.
			Bogus       =  Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 , 0.5 })); references = new Dictionary<string, GeometriesBase<R>>();
			if (!Register<SF600ExFactory>(LongName))
			{ throw new FractalException("Could not register: Selvera SF600 Ex"); }
		}
		
		public			   SF600ExFactory()
			: base(references, Create(Range)) { }
		
		/// <summary>
		/// Wraps any per-geometry value in an SF600Ex keyed by the one shared Geo. The instance
		/// constructor, for example, calls Create(Range).
		/// </summary>
		public  static SF600Ex<T> Create<T>(T Geo)
		{ return new SF600Ex<T>(new Geometries<T>(1) { { SF600ExFactory.Geo, Geo } }); }
		
		public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
		{
			try
			{
				// Aperture is Undefined here. A null geometries argument is reported as
				// ArgumentNullException, with the original exception inside.
				return new SF600ExMeasurement(name, instrumentID, calibrated, new SF600Ex<R>(geometries), Diffuse8.Aperture.Undefined, gloss, info);
			}
			catch (Exception x) { throw geometries == null ? new		   ArgumentNullException("geometries", x) : x; }
		}
		
		public override	GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
		{
			if (!source.Is(this))
			{ throw new ArgumentException("source is not an Selvera SF600 Ex"); }
			return new SF600Ex<T>(source);
		}
		
		public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
		{ return measurement as SF600Ex<R>; }
		
		public override string ToString() { return LongName; }
		
		protected		   SF600ExFactory(DecodeContext context)
			: base(context, references) { }
		
		public  static SF600ExFactory Decode(DecodeContext context)
		{
			try
			{
				int index = context.ReadInt32();
				// A negative index means a new factory follows in the stream. Otherwise the index
				// points back at one already decoded in the context.
				return		   index <  0 ? new SF600ExFactory(context) : (SF600ExFactory)context[index];
			}
			catch (Exception x) { throw context == null ? new		   ArgumentNullException("context", x) : x; }
		}
	}
}
