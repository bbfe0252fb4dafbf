/*
 * Describes one spectrophotometer type that has a single measuring geometry. The static
 * constructor builds the type's Range, its only Geometry, the LCH weights and five fixed
 * reflectance reference spectra. It then puts the references in a shared name-keyed dictionary and
 * registers the type under LongName. Instances pass that dictionary to the SpectrophotometerType
 * base, whether created directly or rebuilt from a DecodeContext. Every value here is wrapped into
 * a DF100In container keyed on Geo through the generic Create helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Spectrophotometer type of the Selvera DF100 In
    /// </summary>
    [Serializable]
    public class DF100InFactory : SpectrophotometerType
    {
        /// <summary>
        /// Serves as the registration key and the ToString result, and it is the instrument type
        /// string that DF100InMeasurement compares against.
        /// </summary>
        public const string LongName = "Selvera DF100 In";

        /// <summary>
        /// Shared by every instance and built once in the static constructor, after all reference
        /// fields are assigned, so none of its values is null.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        /// <summary>
        /// Assigned first in the static constructor because every reference spectrum below is built
        /// against it; each of those arrays holds 31 values.
        /// </summary>
        public static readonly Range Range;
        public static readonly Aperture DefaultAperture;
        /// <summary>
        /// The single geometry of this type, and the key of every container made by Create, so it
        /// must be assigned before the first Create call.
        /// </summary>
        public static readonly Geometry Geo;
        public static readonly ReadOnlyCollection<Geometry> Geometries;
        public static readonly GeometriesTyped<LCHweights> WadeDF100In;
        public static readonly GeometriesBase<R> LenetaWhite;
        public static readonly GeometriesBase<R> LenetaBlack;
        public static readonly GeometriesBase<R> Tin;
        public static readonly GeometriesBase<R> HteBlack;
        public static readonly GeometriesBase<R> HteWhite;

        /// <summary>
        /// Field order matters here: Create and the R constructions read Range and Geo, and the
        /// dictionary needs every reference field already set. A failed registration throws from
        /// this constructor, and the runtime reports it as a TypeInitializationException on first
        /// use of the type.
        /// </summary>
        static DF100InFactory()
        {
            Range = new Range(400, 31, 10, false);
            DefaultAperture = Aperture.LAV;
            Geo = new Geometry(0, 8, 0, 22, true, false);
            Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

            WadeDF100In = Create(new LCHweights(1d, 1.5, 1d, 1d));

            // Each reference is one R value with the default gloss correction, wrapped by Create
            // under Geo.
            LenetaWhite = Create(new R(R.DefaultGlossCorrection, Range, new double[]
            {
                0.713106798907806, 0.746715558137318, 0.77131937135526, 0.792293315284974, 0.809441879057466,
                0.824176323423844, 0.836497918260201, 0.845580776931215, 0.853586907957411, 0.859513032964147,
                0.865481201194419, 0.867088668278983, 0.867679644353563, 0.865872330147911, 0.865062861598093,
                0.863995207630375, 0.860573652941701, 0.859131033509267, 0.861171470594808, 0.865806741895109,
                0.869788892482488, 0.871840289867221, 0.875485347523601, 0.881147112251867, 0.888710020261636,
                0.898916136123862, 0.906842070804608, 0.913249040739452, 0.914972307113328, 0.913952876977212,
                0.916057378044666
            }));

            LenetaBlack = Create(new R(R.DefaultGlossCorrection, Range, new double[]
            {
                0.0143019976710569, 0.0152100597578704, 0.0160450103510613, 0.0168147054404145, 0.0174383084876172,
                0.0181383423160629, 0.0185295957138654, 0.0188515253893941, 0.0195650253572429, 0.0205045731816353,
                0.0210389713607013, 0.0207355653879589, 0.0201196530455326, 0.0195648701606077, 0.0193147155331804,
                0.0193678532054923, 0.019709447128512, 0.0211330861053148, 0.0229954321104916, 0.0243492486561693,
                0.024043329088045, 0.0231260542683745, 0.0222922270815623, 0.0217983586551272, 0.0213557958647207,
                0.0209107593800155, 0.0207805445925311, 0.0207058756147127, 0.0205445754695785, 0.0203566044226597,
                0.0202644028461867
            }));

            Tin = Create(new R(R.DefaultGlossCorrection, Range, new double[]
            {
                0.391735568181818, 0.669282078358476, 0.808172562689526, 0.825868746373057, 0.822767077422457,
                0.816607186278643, 0.811060110434724, 0.805581770336274, 0.800106043289437, 0.79417634306965,
                0.788239962360735, 0.783282631678666, 0.776821273039292, 0.771569106188185, 0.765692118464726,
                0.760027425834363, 0.754271096186209, 0.748985964465447, 0.743664837804919, 0.738388877552161,
                0.732493507892885, 0.726922782490612, 0.721641490816966, 0.715957701221492, 0.710459970378217,
                0.70529592293404, 0.69995652391031, 0.693571076757685, 0.688521255448459, 0.68292394149588,
                0.677614367564042
            }));

            HteBlack = Create(new R(R.DefaultGlossCorrection, Range, new double[]
            {
                0.03473235785416, 0.0469393933652677, 0.0508161559657103, 0.0529443621761658, 0.0536621964414523,
                0.0537401347979171, 0.0538080912670574, 0.0539673055280454, 0.0540662593163351, 0.0540087292402432,
                0.0539535817524842, 0.0537476577580634, 0.0534648471104772, 0.052944352947073, 0.0523072446592858,
                0.0512263133498146, 0.0500808865503137, 0.0487331137228428, 0.0478044958152217, 0.0468357962406267,
                0.0462578818245802, 0.0457331650684013, 0.045411694834683, 0.0452499636127501, 0.0452722448379069,
                0.0455218184266939, 0.0462064518818351, 0.0467172627040622, 0.0461879737912285, 0.0453443878090184,
                0.0445873661808695
            }));

            HteWhite = Create(new R(R.DefaultGlossCorrection, Range, new double[]
            {
                0.372339027465467, 0.630101812575963, 0.74783743118731, 0.761887970207254, 0.759029850925703,
                0.753820048313032, 0.748992253954604, 0.743867465505987, 0.738977997898571, 0.733347592985829,
                0.727944442269731, 0.722870502641375, 0.71716940231563, 0.711847396251002, 0.706062660889711,
                0.70108965147162, 0.695772449597111, 0.690477946176507, 0.685901809790929, 0.680516071292871,
                0.675395046251299, 0.67058943392905, 0.665613116471299, 0.660418320420525, 0.6553025322841,
                0.650658050314818, 0.646449488305899, 0.640593002352188, 0.636575549844972, 0.631162797944936,
                0.627070831505971
            }));

            // Maps names to the reference containers; a duplicate key would make this collection
            // initializer throw an ArgumentException.
            references = new Dictionary<string, GeometriesBase<R>>
            {
                { "Leneta Black", LenetaBlack },
                { "Leneta White", LenetaWhite },
                { "Tin", Tin },
                { "HTE Black", HteBlack },
                { "HTE White", HteWhite }
            };

            // Register reports its outcome as a bool, so a false result is turned into a
            // FractalException here.
            if (!SpectrophotometerType.Register<DF100InFactory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        /// <summary>
        /// Passes the shared references along with the Range wrapped as a DF100In&lt;Range&gt; for
        /// the single geometry.
        /// </summary>
        public DF100InFactory()
            : base(references, Create(Range))
        { }

        /// <summary>
        /// Reached from Decode when the stream carries a new instance rather than a back-reference.
        /// </summary>
        protected DF100InFactory(DecodeContext context)
            : base(context, references)
        { }

        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeDF100In); }
        }

        public override GeometriesBase<R> Background
        {
            get { return Tin; }
        }

        /// <summary>
        /// The parameter name hides the static Geo field, which is why the key is written as
        /// DF100InFactory.Geo. Example: Create(0) yields a DF100In&lt;int&gt; holding 0 under the
        /// one geometry.
        /// </summary>
        public static DF100In<T> Create<T>(T Geo)
        {
            return new DF100In<T>(new Geometries<T> { { DF100InFactory.Geo, Geo } });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            // The aperture is always Undefined here, while gloss and info pass through unchanged.
            return new DF100InMeasurement(name, instrumentID, calibrated, new DF100In<R>(geometries), Aperture.Undefined, gloss, info);
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // Rejects a source whose geometries do not match this type, checked through Is<Range>
            // against this instance.
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an Selvera DF100 In");

            return new DF100In<T>(source);
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // Performs no conversion: it returns the same object if it already is a DF100In<R>,
            // and null otherwise.
            return measurement as DF100In<R>;
        }

        public override string ToString()
        {
            return LongName;
        }

        public static DF100InFactory Decode(DecodeContext context)
        {
            // A negative index marks a new object that follows in the stream; a zero or positive
            // index points to a factory already decoded into the context.
            int index = context.ReadInt32();

            // Example: an index of -1 constructs a new factory from the context, while 2 returns
            // context[2], and the cast throws InvalidCastException if that entry is another type.
            return index < 0 ? new DF100InFactory(context) : (DF100InFactory)context[index];
        }
    }
}
