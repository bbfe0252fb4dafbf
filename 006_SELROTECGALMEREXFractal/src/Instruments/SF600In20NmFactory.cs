/*
 * Registers a second SF600 In instrument type with its own 16-point Range and nine reference
 * tiles. It reuses the geometry, default aperture, weighting and Create of SF600InFactory. The
 * static constructor fills the reference spectra and the references table before registering, and
 * instances pass that table to the base. Measurements it creates are ordinary SF600InMeasurement
 * objects holding SF600In geometries, so the SF600 In geometry check applies to them.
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
	public class SF600In20NmFactory : SpectrophotometerType
	{
		public const string LongName = "Selvera SF600 In 20nm";
		/// <summary>
		/// Maps display names to reference spectra. It is filled once in the static constructor and
		/// shared by every instance.
		/// </summary>
		internal static readonly IDictionary<string, GeometriesBase<R>> references;
		
		public static readonly Range			Range;
		public static readonly Diffuse8.Aperture DefaultAperture;
		public static readonly Geometry			Geo;
		public static readonly ReadOnlyCollection<Geometry> Geometries;
		
		public override Range GetRange () { return Range; }
		
		/// <summary>
		/// Shares the SF600 In weighting object instead of holding one of its own.
		/// </summary>
		public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade { get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", SF600InFactory.WadeSF600In); } }
		
		/// <summary>
		/// Each reference tile holds one reflectance array on this factory's Range.
		/// </summary>
		public static readonly SF600In<R> Tin;
		public static readonly SF600In<R> HteWhite;
		public static readonly SF600In<R> HteBlack;
		public static readonly SF600In<R> LenetaWhite;
		public static readonly SF600In<R> LenetaBlack;
		public static readonly SF600In<R> BykoWhite;
		public static readonly SF600In<R> BykoBlack;
		public static readonly SF600In<R> CoilWhite;
		public static readonly SF600In<R> CoilBlack;

		/// <summary>
		/// Tin doubles as the background spectrum.
		/// </summary>
		public override GeometriesBase<R> Background { get { return Tin; } }
		
		static SF600In20NmFactory()
		{
			// Every reflectance array below holds 16 values, which matches the second argument.
			Range			 = new Range(400, 16, 20);
			// Reading the statics of SF600InFactory runs its static constructor first, so that
			// type registers before this one. Both types then share one geometry, which is what
			// lets SF600In<T> accept geometries built here.
			DefaultAperture	 = SF600InFactory.DefaultAperture;
			Geo				 = SF600InFactory.Geo;
			Geometries		 = SF600InFactory.Geometries;
			Tin			=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.48641853775, 0.72590568675, 0.75971064000, 0.75239549575, 0.74413500725, 0.73514425775, 0.72554454225, 0.71586661050, 0.70578505075, 0.69692452275, 0.68616488600, 0.67614093450, 0.66631941500, 0.65726536525, 0.64874912775, 0.63977435225 }));
			HteWhite	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.48641853775, 0.72590568675, 0.75971064000, 0.75239549575, 0.74413500725, 0.73514425775, 0.72554454225, 0.71586661050, 0.70578505075, 0.69692452275, 0.68616488600, 0.67614093450, 0.66631941500, 0.65726536525, 0.64874912775, 0.63977435225 }));
			HteBlack	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.07587259475, 0.08429287575, 0.08641292500, 0.08634188400, 0.08602776575, 0.08545994175, 0.08480057475, 0.08369180525, 0.08145743950, 0.07954004800, 0.07779922550, 0.07678069150, 0.07670074300, 0.07714889550, 0.07694792000, 0.07640772350 }));
			LenetaWhite	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.718338385, 0.75750139350, 0.79150427875, 0.81955420950, 0.84166648975, 0.85782523450, 0.86785897600, 0.87403939650, 0.87787202025, 0.88341210775, 0.88634833700, 0.89298410700, 0.90231938650, 0.91008690000, 0.91277442875, 0.91380286200 }));
			LenetaBlack	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.058633917, 0.05851151900, 0.05859800625, 0.05850799925, 0.05851100500, 0.05852936325, 0.05879037800, 0.05922161075, 0.05950675925, 0.06006959525, 0.06045706275, 0.06101845600, 0.06157091825, 0.06196622275, 0.06246231575, 0.06330445975 }));
			BykoWhite	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.68694467825, 0.72909468400, 0.76510557500, 0.79422073075, 0.81409646600, 0.82970418050, 0.83866088125, 0.84277103850, 0.83806490875, 0.83999070525, 0.84568533300, 0.85084813850, 0.86450120825, 0.87762548050, 0.87888361525, 0.87820728100 }));
			BykoBlack	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.05540546750, 0.05499450125, 0.05465172900, 0.05404638600, 0.05349438550, 0.05295419900, 0.05272272150, 0.05265966800, 0.05236681400, 0.05224613300, 0.05195819375, 0.05175431800, 0.05143832075, 0.05093935900, 0.05076191300, 0.05100864950 }));
			CoilWhite	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.488879	, 0.8196135	, 0.88057	, 0.875297	, 0.8684685	, 0.8610905	, 0.8533205	, 0.845103	, 0.8371925	, 0.82912275	, 0.820715	, 0.8119425	, 0.8025515	, 0.79385525	, 0.7846005	, 0.77533425 }));
			CoilBlack	=	Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.05011575	, 0.0500925	, 0.05000875	, 0.04965925	, 0.0493615	, 0.0490685	, 0.04883725	, 0.0485925	, 0.04852525	, 0.04835025	, 0.0482505	, 0.048088	, 0.04793225	, 0.047642	, 0.0475795	, 0.04787425 }));
			
			// Must be assigned before Register and before any instance is constructed, because the
			// instance constructor hands this table to the base.
			references = new Dictionary<string, GeometriesBase<R>>
			{
				{"Leneta Black"		, LenetaBlack	},
				{"Leneta White"		, LenetaWhite	},
				{"Tin"				, Tin			},
				{"HTE Black"		, HteBlack		},
				{"HTE White"		, HteWhite		},
				{"Byko Black"		, BykoBlack		},
				{"Byko White"		, BykoWhite		},
				{"Coil Black"		, CoilBlack		},
				{"Coil White"		, CoilWhite		},
			};
			// A failed registration escapes the type initializer and leaves the class unusable.
			if (!Register<SF600In20NmFactory>(LongName))
			{ throw new FractalException("Could not register: Selvera SF600 In 20nm"); }
		}
		
		/// <summary>
		/// Builds the base from the shared tiles and from the Range wrapped in an SF600In keyed by
		/// Geo.
		/// </summary>
		public			   SF600In20NmFactory()
			: base(references, Create(Range)) { }
		
		/// <summary>
		/// Delegates to SF600InFactory.Create, so objects from both factories share the same
		/// SF600In type.
		/// </summary>
		public static SF600In<T> Create<T>(T Geo)
		{ return SF600InFactory.Create(Geo); }

		public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
		{
			try
			{
				// The SF600In<R> constructor throws ArgumentException when geometries don't match
				// the SF600 In set. A null geometries argument is rethrown as
				// ArgumentNullException, and Aperture starts as Undefined.
				return new SF600InMeasurement(name, instrumentID, calibrated, new SF600In<R>(geometries), Diffuse8.Aperture.Undefined, gloss, info);
			}
			catch (Exception x) { throw geometries == null ? new		   ArgumentNullException("geometries", x) : x; }
		}

		public override	GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
		{
			// Rejects sources that do not match this type before rewrapping them.
			if (!source.Is(this))
			{ throw new ArgumentException("source is not an Selvera SF600 In 20nm"); }
			return new SF600In<T>(source);
		}
		
		public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
		{ return measurement as SF600In<R>; }

		public override string ToString() { return LongName; }
		
		protected		   SF600In20NmFactory(DecodeContext context)
			: base(context, references) { }
		
		public  static SF600In20NmFactory Decode(DecodeContext context)
		{
			try
			{
				int index = context.ReadInt32();
				// A negative index means a new factory follows in the stream. Otherwise the index
				// refers back to one decoded earlier in the context.
				return		   index <  0 ? new SF600In20NmFactory(context) : (SF600In20NmFactory)context[index];
			}
			catch (Exception x) { throw context == null ? new ArgumentNullException("context", x) : x; }
		}
	}
}
