/*
 * Defines a spectrophotometer type whose measurements carry one geometry, Geo45, over one fixed
 * Range. The static constructor builds that geometry, a set of color-difference weights and twelve
 * named R reference readings. It then gathers the readings into a lookup and registers the type
 * under LongName. Create wraps any single value in a one-entry geometry set, and measurement
 * creation, re-creation and conversion all build on it or on the BYKSolid45 constructor. The
 * Convert overloads copy the Geo45 reading out of four other instrument types into this
 * one-geometry form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Serializable()]
	public class BYKSolid45Factory : SpectrophotometerType
	{
		#region Fields

		/// <summary>
		/// Used as the registration key, as the instrument type stored on created measurements, and
		/// as the ToString result.
		/// </summary>
		public const string LongName = "BYK Solid 45";


		// Publicly referencable scales and geometries
		public static readonly Range Range;
		public static readonly Geometry Geo45;
		/// <summary>
		/// Read-only list whose only element is Geo45.
		/// </summary>
		public static readonly ReadOnlyCollection<Geometry> Geometries;
	
		/// <summary>
		/// Handed out by the Wade property under the key "dEcmc".
		/// </summary>
		public static readonly BYKSolid45<LCHweights> WadeBYKSolid45;
		public static readonly BYKSolid45<R> LenetaBlack;
		public static readonly BYKSolid45<R> LenetaWhite;
		public static readonly BYKSolid45<R> Tin;
		public static readonly BYKSolid45<R> HteBlack;
		public static readonly BYKSolid45<R> HteWhite;
		public static readonly BYKSolid45<R> BykoBlack;
		public static readonly BYKSolid45<R> BykoWhite;
		public static readonly BYKSolid45<R> CoilBlack;
		public static readonly BYKSolid45<R> CoilWhite;
		public static readonly BYKSolid45<R> CpcvBge;
		public static readonly BYKSolid45<R> CpcvLgr;
		public static readonly BYKSolid45<R> CpcvDgr;

		/// <summary>
		/// Maps display names to the twelve reference readings. Both instance constructors pass it
		/// to the base class. It is filled only after every reading exists, so no entry is null.
		/// </summary>
		internal static readonly IDictionary<string, GeometriesBase<R>> references;
		#endregion // Fields

		#region Properties
		/// <summary>
		/// Every instance returns the same shared Range.
		/// </summary>
		public override Range GetRange()
		{
			return Range;
		}

		/// <summary>
		/// Builds a new pair on each access; the pair holds the shared WadeBYKSolid45 object.
		/// </summary>
		public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
		{
			get
			{
				return new KeyValuePair<string, GeometriesTyped<LCHweights>>("dEcmc", WadeBYKSolid45);
			}
		}

		/// <summary>
		/// The background reading is the Tin reference.
		/// </summary>
		public override GeometriesBase<R> Background
		{
			get
			{
				return Tin;
			}
		}
		#endregion //Properties

		#region Static
		/// <summary>
		/// Static readonly fields stay null until assigned here, so the order below matters: each
		/// step reads fields set by the ones before it.
		/// </summary>
		static BYKSolid45Factory()
		{
			// Must come first because every R reading built below is tied to this Range.
			Range = new Range(400, 31, 10, false);
			// Must be set before any Create call, since Create keys its single entry by Geo45.
			Geo45 = new Geometry(45, 0, 0, 20, false);

			Geometries = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo45 });

			WadeBYKSolid45 = BYKSolid45Factory.Create(new LCHweights(1.0, 1.5, 1.0, 1.0));

			// Each reference reading holds 31 values on the shared Range. Create stores each one
			// under Geo45.
			BYKSolid45Factory.LenetaBlack = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.007536111, 0.007433296, 0.007394094, 0.007454227, 0.007492201, 0.007546371, 0.007547892, 0.007566862, 0.007662519, 0.007710695, 0.007669384, 0.007534221, 0.007481963, 0.007389953, 0.00726634, 0.007137009, 0.007151395, 0.007127792, 0.007003944, 0.0069482, 0.006866564, 0.006876486, 0.00691932, 0.007114137, 0.007346232, 0.007505391, 0.007718978, 0.008024803, 0.008367551, 0.008799158, 0.009243973 }));
			BYKSolid45Factory.LenetaWhite = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.658611043, 0.691974665, 0.715412216, 0.734182688, 0.750956395, 0.765668513, 0.777435048, 0.786368866, 0.792928899, 0.798552424, 0.803815969, 0.808645325, 0.812704391, 0.816563466, 0.818374634, 0.818384959, 0.816535899, 0.81614385, 0.817169011, 0.819913127, 0.821663183, 0.823690669, 0.828448792, 0.835542247, 0.843177923, 0.849424464, 0.854105174, 0.85594396, 0.857771912, 0.85995163, 0.862419586 }));
			BYKSolid45Factory.Tin = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.420581716, 0.64349795, 0.763824819, 0.800679728, 0.803924993, 0.799529699, 0.795969772, 0.792041295, 0.787399445, 0.782805456, 0.77872612, 0.774358444, 0.769382273, 0.764571559, 0.758947347, 0.754021734, 0.748889669, 0.743849284, 0.738668086, 0.732991282, 0.727744497, 0.722337621, 0.716494548, 0.710541789, 0.704750951, 0.699499003, 0.693983612, 0.688089778, 0.682169342, 0.676504288, 0.671051381 }));
			BYKSolid45Factory.HteBlack = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.0348388925, 0.0416137675, 0.0472200125, 0.0490704725, 0.0496891825, 0.050022095, 0.0503800825, 0.050560915, 0.0505999375, 0.050614705, 0.050421575, 0.05034305, 0.0500114825, 0.049541455, 0.0489465975, 0.0481116875, 0.047090385, 0.0460181475, 0.0451670875, 0.044507765, 0.0439108075, 0.0433683325, 0.04302444, 0.0428810875, 0.0428588325, 0.04315401, 0.04371953, 0.04392706, 0.04396132, 0.043619885, 0.0428959775 }));
			BYKSolid45Factory.HteWhite = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.38932788, 0.5600957575, 0.698566875, 0.737565765, 0.7423849125, 0.740994585, 0.7386785875, 0.735395985, 0.730856455, 0.7269565425, 0.72289398, 0.71860939, 0.71397005, 0.7095647625, 0.7051076675, 0.7007606875, 0.69638628, 0.69203825, 0.68756437, 0.68327812, 0.678452185, 0.6735727875, 0.6682872, 0.6635703075, 0.659121455, 0.654715005, 0.6502445025, 0.6455187975, 0.6406171825, 0.6357671925, 0.630961335 }));
			BYKSolid45Factory.BykoBlack = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.0065312175, 0.0065103475, 0.0064854275, 0.006471785, 0.006463625, 0.00646919, 0.00641539, 0.006403645, 0.0063768675, 0.00638794, 0.006334795, 0.006285295, 0.0062282575, 0.0061831425, 0.006148635, 0.0061179775, 0.0060766225, 0.0060157625, 0.0059528225, 0.00588983, 0.00580685, 0.0057102375, 0.005621575, 0.0055268275, 0.005418625, 0.005370085, 0.0053580575, 0.0052996575, 0.0052277025, 0.0051687575, 0.0051173125 }));
			BYKSolid45Factory.BykoWhite = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.6477054025, 0.672259085, 0.69531147, 0.71546362, 0.7345876875, 0.7529339, 0.76817955, 0.77968212, 0.788556975, 0.7982851975, 0.8064638725, 0.812572215, 0.81581169, 0.8194350625, 0.821969565, 0.8224382575, 0.819732395, 0.8173178125, 0.8203913675, 0.8263586625, 0.8295120825, 0.8315477925, 0.8337772775, 0.839011915, 0.84646471, 0.853407285, 0.8605783275, 0.86279766, 0.8613342675, 0.8610856975, 0.86035286 }));
			BYKSolid45Factory.CoilBlack = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.00288232, 0.002897315, 0.002909785, 0.002921505, 0.002940328, 0.002981118, 0.002994865, 0.00304634, 0.003070113, 0.003114403, 0.003134378, 0.00317479, 0.003186733, 0.00318637, 0.00321831, 0.003240955, 0.00328958, 0.003322273, 0.003355875, 0.003383135, 0.003428013, 0.003465135, 0.00349529, 0.003523218, 0.00355019, 0.003588263, 0.003632965, 0.003672808, 0.003707645, 0.00374344, 0.003775895 }));
			BYKSolid45Factory.CoilWhite = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.41951109, 0.6241716475, 0.79515297, 0.8527336875, 0.862337015, 0.8627530875, 0.86251816, 0.8605994425, 0.85761711, 0.856244525, 0.85262592, 0.8496518525, 0.8456499675, 0.84243414, 0.8389735025, 0.8358120925, 0.8323157325, 0.8286645125, 0.8249603075, 0.821625195, 0.8178352925, 0.813711415, 0.8088713425, 0.8046421225, 0.80069563, 0.7966578675, 0.79245983, 0.7880834025, 0.78356598, 0.7789560325, 0.7743137525 }));

			BYKSolid45Factory.CpcvBge = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.3212930225, 0.3551464275, 0.3834127725, 0.39389741, 0.4029253, 0.4133048525, 0.426836385, 0.4454509825, 0.4686961575, 0.49488389, 0.5235856225, 0.556632785, 0.5923622425, 0.6318047625, 0.6707210525, 0.704298645, 0.7295209725, 0.746002825, 0.75498024, 0.7586033625, 0.7588556675, 0.75725094, 0.75421425, 0.7510398675, 0.74759085, 0.7435399625, 0.73888443, 0.73338087, 0.7269888875, 0.7217105075, 0.71700424 }));
			BYKSolid45Factory.CpcvLgr = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.34948779, 0.40619263, 0.4530646975, 0.4686087025, 0.477726185, 0.4833743675, 0.4844447025, 0.4829306625, 0.481375445, 0.48215205, 0.4854879675, 0.4909712025, 0.4969939525, 0.50301258, 0.5077225475, 0.509760895, 0.5091164325, 0.506842975, 0.5031277025, 0.498104515, 0.4919668275, 0.4857251725, 0.4801417075, 0.47568329, 0.471872865, 0.468856535, 0.4664233025, 0.464792985, 0.4640899175, 0.463223505, 0.46269164 }));
			BYKSolid45Factory.CpcvDgr = BYKSolid45Factory.Create(new R(0, Range, new double[] { 0.10881163, 0.1094622475, 0.1095919425, 0.1082661475, 0.1067416775, 0.1050548175, 0.1034292775, 0.101690565, 0.0999271925, 0.09814429, 0.09615354, 0.09442475, 0.0924249625, 0.0904912125, 0.08890496, 0.0875469575, 0.0861188875, 0.0847615, 0.0837097375, 0.0828441, 0.08193725, 0.0810986325, 0.079867215, 0.0788181325, 0.077900325, 0.077334, 0.077026285, 0.0762877625, 0.0753573975, 0.0744773475, 0.07358453 }));

			// Built only after all twelve readings are assigned, so each key maps to a fully built
			// set.
			references = new Dictionary<string, GeometriesBase<R>>()
			{
				{ "Leneta Black", BYKSolid45Factory.LenetaBlack },
				{ "Leneta White", BYKSolid45Factory.LenetaWhite },
				{ "Tin", BYKSolid45Factory.Tin },
				{ "HTE Black", BYKSolid45Factory.HteBlack },
				{ "HTE White", BYKSolid45Factory.HteWhite },
				{ "Byko Black", BYKSolid45Factory.BykoBlack },
				{ "Byko White", BYKSolid45Factory.BykoWhite },
				{ "Coil Black", BYKSolid45Factory.CoilBlack },
				{ "Coil White", BYKSolid45Factory.CoilWhite },
				{ "CPCVBGE", BYKSolid45Factory.CpcvBge },
				{ "CPCVLGR", BYKSolid45Factory.CpcvLgr },
				{ "CPCVDGR", BYKSolid45Factory.CpcvDgr }
			};

			// Registration runs last, so the type is registered only once all its statics are set.
			// A refusal throws here, and any later use of the type then fails with
			// TypeInitializationException.
			if (!Register<BYKSolid45Factory>(LongName))
			{
				throw new Exceptions.FractalException("Could not register: " + LongName);
			}
		}

		/// <summary>
		/// The base class receives the reference lookup and the shared Range, wrapped by Create as
		/// a one-entry set keyed by Geo45.
		/// </summary>
		public BYKSolid45Factory() : base(references, Create(Range))
		{
		}

		/// <summary>
		/// Generic, so R readings, weights and a Range all get the same one-geometry shape. The
		/// collection is sized for its single entry.
		/// </summary>
		public static BYKSolid45<T> Create<T>(T geo45)
		{
			return new BYKSolid45<T>(new Geometries<T>(1)
			{
				{ BYKSolid45Factory.Geo45, geo45 }
			});
		}
		#endregion //Statics

		#region IDeviceFactory Interface
		/// <summary>
		/// The geometries are wrapped in BYKSolid45&lt;R&gt; before the measurement is built. If
		/// anything fails and geometries is null, the failure is rethrown as ArgumentNullException
		/// with the original exception as its inner exception.
		/// </summary>
		public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null)
		{
			try
			{
				return new Data.Measurement(name, LongName, instrumentID, calibrated, new BYKSolid45<R>(geometries), gloss, info);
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

		/// <summary>
		/// Rejects a source that does not match this type's geometries, then rewraps it as this
		/// type.
		/// </summary>
		public override GeometriesTyped<T> ReCreate<T>(SELROTEC.GALMEREX.Fractal.GeometriesBase<T> source)
		{
			if (!(source.Is(this)))
			{
				throw new ArgumentException("source is not an " + LongName);
			}
			return new BYKSolid45<T>(source);
		}
		#endregion //IDeviceFactory Interface

		#region ISpectrophotometerType Interface

		/// <summary>
		/// Only the source's Geo45 reading is used. Its gloss correction, range and values are
		/// copied into a new R. For example, a Geo45 reading with 31 values gives a one-geometry
		/// result that holds a fresh R with those same 31 values and the source's own Range.
		/// </summary>
		public static BYKSolid45<R> Convert(AM3<R> measurement, double gloss)
		{
			try
			{
				R r = measurement[AM3Factory.Geo45];
				return Create(new R(r.GlossCorrection, r.Range, r.ToArray()));
			}
			catch (Exception e)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", e);
				}
				throw e;
			}
		}
		/// <summary>
		/// Same copying as the overload above, reading the entry stored under that source type's
		/// own Geo45 geometry.
		/// </summary>
		public static BYKSolid45<R> Convert(AM6i<R> measurement, double gloss)
		{
			try
			{
				R r = measurement[AM6iFactory.Geo45];
				return Create(new R(r.GlossCorrection, r.Range, r.ToArray()));
			}
			catch (Exception e)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", e);
				}
				throw e;
			}
		}
		/// <summary>
		/// Same copying, keyed by that source type's Geo45.
		/// </summary>
		public static BYKSolid45<R> Convert(AutomatchicVision<R> measurement, double gloss)
		{
			try
			{
				R r = measurement[AutomatchicVisionFactory.Geo45];

				return Create(new R(r.GlossCorrection, r.Range, r.ToArray()));
			}
			catch (Exception e)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", e);
				}
				throw e;
			}
		}
		/// <summary>
		/// Same copying, keyed by that source type's Geo45.
		/// </summary>
		public static BYKSolid45<R> Convert(BYKmaci<R> measurement, double gloss)
		{
			try
			{
				R r = measurement[BYKmaciFactory.Geo45];
				return Create(new R(r.GlossCorrection, r.Range, r.ToArray()));
			}
			catch (Exception e)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", e);
				}
				throw e;
			}
		}

		/// <summary>
		/// Checks the four known source types in turn and sends each to its matching overload.
		/// Anything else goes through the cast: a value that is already of this type comes back
		/// unchanged, and any other type gives null.
		/// </summary>
		public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
		{
			if (measurement is AM3<R>)
			{
				return Convert(measurement as AM3<R>, gloss);
			}
			else if (measurement is AM6i<R>)
			{
				return Convert(measurement as AM6i<R>, gloss);
			}
			else if (measurement is AutomatchicVision<R>)
			{
				return Convert(measurement as AutomatchicVision<R>, gloss);
			}
			else if (measurement is BYKmaci<R>)
			{
				return Convert(measurement as BYKmaci<R>, gloss);
			}
			else
			{
				return measurement as BYKSolid45<R>;
			}
		}

		#endregion //ISpectrophotometerType Interface

		#region Object Overrides
		public override string ToString()
		{
			return BYKSolid45Factory.LongName;
		}
		#endregion //Object Overrides

		#region Serialization
		// Constructors
		protected BYKSolid45Factory(Fractal.DecodeContext context) : base(context, references) { }

		// Decoder
		new public static BYKSolid45Factory Decode(Fractal.DecodeContext context)
		{
			// A leading Int32 picks the path. A negative value decodes a new instance from the
			// rest of the context, and any other value returns the object stored at that index,
			// cast to this type. A null context turns into ArgumentNullException.
			try
			{
				int index = context.ReadInt32();
				return (index < 0) ? new BYKSolid45Factory(context) : (BYKSolid45Factory)context[index];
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
