/*
 * Describes one instrument type and its data: a single measuring geometry, a fixed range, a set of
 * stored reference reflectance measurements, and a weighting set paired with the key "dEcmc". The
 * static constructor builds all of these in order and registers the type by its long name.
 * Instances hand the shared reference dictionary and range to the base type. Instances also wrap
 * raw per-geometry data as this instrument's measurements, convert readings from the
 * multi-geometry BYKmaci instrument into this single-geometry form, and decode themselves from a
 * DecodeContext.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using Exceptions;
    using Data;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using Range = SELROTEC.GALMEREX.Fractal.Range;
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "maci", Justification = "Instrument Name"), SuppressMessage("Microsoft.Naming", "CA1703:ResourceStringsShouldBeSpelledCorrectly", MessageId = "maci", Justification = "Instrument Name")]
    public class BYKmaciDiffuse8InFactory : SpectrophotometerType
    {
        public const string LongName = "BYK-mac i Diffuse/8°In";
        /// <summary>
        /// Name-to-measurement lookup that every instance shares; the instance constructors pass it
        /// to the base type. It is filled only after all reference fields below are assigned, so it
        /// holds no nulls.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;
        /// <summary>
        /// Assignment order matters here. Range and Geo must be set before any Create call, because
        /// Create places each value under Geo and the reference spectra are built against Range. If
        /// any step throws, including registration, the type fails to initialise and every later
        /// use raises TypeInitializationException.
        /// </summary>
        static BYKmaciDiffuse8InFactory()
        {
            Range = new Range(400, 31, 10, false);
            Geo = new Geometry(0, 8, 0, 20, true, false);
            Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });
            // The weights are passed to Create like a measurement, so they sit under the same
            // single geometry; the Wade property returns them.
            WadeBYKmaciDiffuse8IN = Create(new LCHweights(1, 1.5, 1, 1));
            // Every reference array below has 31 values and is built against the same Range, with
            // the default gloss correction.
            LenetaBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.047636034, 0.047621879, 0.047598424, 0.047622119, 0.04764551, 0.047685019, 0.047698651, 0.047730769, 0.047790181, 0.047810194, 0.047776314, 0.047663176, 0.047607811, 0.047489316, 0.047356405, 0.047221692, 0.047206156, 0.047157735, 0.047039798, 0.046973061, 0.046911141, 0.046889148, 0.046956684, 0.047117472, 0.047302964, 0.047491153, 0.047725389, 0.048030908, 0.048367441, 0.048779224, 0.049206835 }));//MEASUREMENT
            LenetaWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.704357719, 0.73870917, 0.762457403, 0.781129506, 0.798200811, 0.813590317, 0.825857773, 0.835079536, 0.841606267, 0.846934191, 0.852031619, 0.8569686, 0.861518135, 0.865658353, 0.867367007, 0.867342517, 0.86553992, 0.865100441, 0.866286939, 0.869044889, 0.870935071, 0.873198954, 0.877810936, 0.884820633, 0.892371254, 0.89858106, 0.903452911, 0.905542908, 0.907312737, 0.909066455, 0.911265475 }));//MEASUREMENT
            Tin = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.472109687, 0.697903786, 0.817891146, 0.853605347, 0.855450821, 0.850158285, 0.845676079, 0.840718231, 0.83517966, 0.829547106, 0.824434001, 0.819404411, 0.81417113, 0.808993645, 0.802846502, 0.79733771, 0.791682777, 0.786124191, 0.780598704, 0.774709549, 0.769218775, 0.763574524, 0.757446543, 0.751208013, 0.745121409, 0.739572538, 0.733988673, 0.728148181, 0.722041041, 0.715930049, 0.71015536 }));//MEASUREMENT
            HteBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.07619773875, 0.08277206875, 0.08817503375, 0.08984107375, 0.0903147575, 0.090552295, 0.0908531475, 0.09092689875, 0.0908673375, 0.09076940875, 0.09052429625, 0.09040212625, 0.0900649325, 0.0895626425, 0.0889240325, 0.088053125, 0.08697352375, 0.08589232, 0.08501538, 0.0843507075, 0.08375075, 0.08319911, 0.0828518675, 0.0827134575, 0.08270947875, 0.08299328625, 0.0835418925, 0.08375403875, 0.08378086625, 0.08342393875, 0.08270151625 }));//MEASUREMENT
            HteWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.44625853125, 0.614729725, 0.75111145, 0.78845646875, 0.79218679625, 0.79020270375, 0.7872614475, 0.78315576625, 0.77790183, 0.77277216125, 0.7680839425, 0.76352623, 0.7590359125, 0.75443821, 0.74964776875, 0.74488889625, 0.7402592375, 0.73567997, 0.7310916125, 0.72665208625, 0.72181678625, 0.716980915, 0.71170184125, 0.7068675225, 0.70229145, 0.69776598125, 0.6933685875, 0.68884208625, 0.68391905, 0.6788604025, 0.6740473425 }));//MEASUREMENT
            BykoBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.04673736875, 0.04676680125, 0.04677957, 0.04676758, 0.04675320625, 0.04675181125, 0.04672709375, 0.0466977225, 0.04666173125, 0.046660775, 0.04661776, 0.0465769875, 0.04655096625, 0.04650301375, 0.04646050375, 0.0464296, 0.04636121125, 0.04631140625, 0.0462321575, 0.046169285, 0.04608321375, 0.0459688875, 0.0458779225, 0.04579713125, 0.04571608125, 0.0456621725, 0.04562759375, 0.04554833375, 0.04544596125, 0.04536945125, 0.045310235 }));//MEASUREMENT
            BykoWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.69198362375, 0.71724227, 0.740666695, 0.76090104125, 0.7799260225, 0.7988399, 0.81455222, 0.82621280625, 0.83510356875, 0.84438759625, 0.85244392375, 0.858606225, 0.86252243875, 0.86638381875, 0.86894730625, 0.8693034925, 0.86652949125, 0.86412986875, 0.86736107625, 0.87340870875, 0.87673566875, 0.8788661175, 0.8812260825, 0.886392135, 0.89370725625, 0.90051096625, 0.90777731, 0.9102883725, 0.90881968625, 0.90815133875, 0.90713571625 }));//MEASUREMENT
            CoilBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.042860233, 0.042897968, 0.042928503, 0.042944031, 0.042960506, 0.042987236, 0.04301898, 0.043046981, 0.043057328, 0.043096118, 0.043130229, 0.043168655, 0.043196403, 0.043217469, 0.043260423, 0.043293241, 0.043323159, 0.043368508, 0.0433967, 0.043446204, 0.043492204, 0.043518208, 0.043560166, 0.043608174, 0.043661291, 0.04371343, 0.043766979, 0.043799233, 0.043809058, 0.043841698, 0.043885331 }));//MEASUREMENT
            CoilWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.480197173, 0.683107019, 0.851087904, 0.906832351, 0.915497359, 0.9154558, 0.914447023, 0.911608888, 0.907833003, 0.904899178, 0.900980843, 0.897546779, 0.894102336, 0.890764314, 0.887041178, 0.883419866, 0.879591276, 0.875796338, 0.872069368, 0.868611775, 0.864744454, 0.86061762, 0.855838878, 0.851529856, 0.847483444, 0.843333703, 0.839244641, 0.835001518, 0.830232344, 0.8250313, 0.819905023 }));//MEASUREMENT
            CpcvBge = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.37421030625, 0.40658962625, 0.4332883525, 0.4422788625, 0.45006111625, 0.45964179375, 0.47244151125, 0.49020759, 0.512650725, 0.5377555275, 0.56575846, 0.59814327125, 0.6336811025, 0.6726877375, 0.7109965125, 0.74393112125, 0.76860930625, 0.78467181125, 0.79339364125, 0.79678361, 0.79695989625, 0.7953016675, 0.79223877125, 0.7889138325, 0.78530827625, 0.7810895525, 0.77646876375, 0.771229095, 0.7649154275, 0.759456395, 0.7547738925 }));//MEASUREMENT
            CpcvLgr = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.40438632375, 0.459603865, 0.50489688, 0.5188776825, 0.52670303875, 0.5315770675, 0.53194696375, 0.52961981, 0.5273107625, 0.52712692125, 0.52980751625, 0.53483627875, 0.54073831125, 0.54652050375, 0.55085923125, 0.55253169625, 0.5515893125, 0.54908909375, 0.54524781875, 0.54011397375, 0.53394358625, 0.52770411375, 0.5221033625, 0.517551355, 0.5136508425, 0.5105344875, 0.50813095625, 0.5067032375, 0.506102775, 0.5051443375, 0.5046431025 }));//MEASUREMENT
            CpcvDgr = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.15755308875, 0.1569438275, 0.15578401125, 0.1532593375, 0.15077303875, 0.14835351375, 0.14606902625, 0.143716255, 0.14143927, 0.13914535125, 0.13686906125, 0.13477402125, 0.13262804125, 0.13052267875, 0.12877507625, 0.1272554875, 0.1256622525, 0.12420828, 0.1230735975, 0.1221439825, 0.121175525, 0.12030431375, 0.11904510625, 0.11796481875, 0.1170249825, 0.11641949625, 0.11608213125, 0.11537337, 0.1144768875, 0.113568355, 0.1126501425 }));//MEASUREMENT

            // Keys are the display names that the base type receives through the instance
            // constructors; adding a reference needs both a field and an entry here.
            references = new Dictionary<string, GeometriesBase<R>>
            {
                {"Leneta Black", LenetaBlack},
                {"Leneta White", LenetaWhite},
                {"Tin", Tin},
                {"HTE Black", HteBlack},
                {"HTE White", HteWhite},
                {"Byko Black", BykoBlack},
                {"Byko White", BykoWhite},
                {"Coil Black", CoilBlack},
                {"Coil White", CoilWhite},
                {"CPCVBGE", CpcvBge},
                {"CPCVLGR", CpcvLgr},
                {"CPCVDGR", CpcvDgr}
            };
            // Registration runs last, so the type is only registered once all its static data
            // exists.
            if (!Register<BYKmaciDiffuse8InFactory>(LongName))
                throw new FractalException("Could not register: "+ LongName);
        }

        #region public: Standards

        public static readonly Range Range;

        public static readonly Geometry Geo;
        public static readonly ReadOnlyCollection<Geometry> Geometries;

        #endregion
        #region public: Wade

        /// <summary>
        /// Holds the weights made in the static constructor, under the single geometry, for the
        /// Wade property.
        /// </summary>
        public static readonly BYKmaciDiffuse8In<LCHweights> WadeBYKmaciDiffuse8IN;

        #endregion
        #region public: References

        /// <summary>
        /// Returns the shared static range, so every instance reports the same one.
        /// </summary>
        public override Range GetRange() { return Range; }

        /// <summary>
        /// Builds a new pair on each read, but the value is always the same static weight set under
        /// the fixed key "dEcmc".
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("dEcmc", WadeBYKmaciDiffuse8IN); }
        }

        /// <summary>
        /// The Tin reference serves as this instrument's background.
        /// </summary>
        public override GeometriesBase<R> Background { get { return Tin; } }

        public static readonly BYKmaciDiffuse8In<R> LenetaBlack;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> LenetaWhite;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> Tin;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> HteBlack;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> HteWhite;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> BykoBlack;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> BykoWhite;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> CoilBlack;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> CoilWhite;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> CpcvBge;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> CpcvLgr;//MEASUREMENT
        public static readonly BYKmaciDiffuse8In<R> CpcvDgr;//MEASUREMENT
        /// <summary>
        /// Wraps any value, whether a spectrum, weights or a Range, as a one-entry collection keyed
        /// by Geo. The constructor argument 1 matches that single entry.
        /// </summary>
        public static BYKmaciDiffuse8In<T> Create<T>(T GeoD8in)
        {
            return new BYKmaciDiffuse8In<T>(new Geometries<T>(1) { { Geo, GeoD8in } });
        }

        /// <summary>
        /// The range is wrapped through Create, so the base type receives it keyed by the same
        /// single geometry as the references.
        /// </summary>
        public BYKmaciDiffuse8InFactory() : base(references, Create(Range)) { }

        #endregion

        /// <summary>
        /// Wraps the supplied geometries in this instrument's measurement type and stamps it with
        /// LongName as the instrument name. Gloss and info are optional and passed through
        /// unchanged.
        /// </summary>
        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries,GeometriesBase<Single> gloss = null,InstrumentInfo info = null)
        {
            try
            {
                return new Measurement(name, LongName, instrumentID, calibrated, new BYKmaciDiffuse8In<R>(geometries), gloss,info);
            }
            catch (Exception exception)
            {
                // A null geometries argument is reported as ArgumentNullException with the
                // original failure inside it. Any other failure is rethrown unchanged, so its
                // stack trace is kept.
                if (geometries == null) throw new ArgumentNullException("geometries", exception);
                throw;
            }
        }

        /// <summary>
        /// Refuses data from another instrument type before wrapping; without the check, foreign
        /// geometries would be relabelled as this instrument.
        /// </summary>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is(this)) throw new ArgumentException("source is not an "+LongName);
            return new BYKmaciDiffuse8In<T>(source);
        }

        /// <summary>
        /// Builds the single-geometry reading from a BYKmaci reading. The 45 and 75 geometry
        /// spectra are added, halved, raised by 0.04, then turned into R with the given gloss. For
        /// values of 0.30 and 0.50 at one point: (0.30 + 0.50) / 2 + 0.04 = 0.44 before the gloss
        /// step.
        /// </summary>
        public static BYKmaciDiffuse8In<R> Convert(BYKmaci<R> measurement, Double gloss)
        {
            try
            {
                return Create((((Spectrum)measurement[BYKmaciFactory.Geo45] + (Spectrum)measurement[BYKmaciFactory.Geo75]) / 2 + 0.04).R(gloss));

            }
            catch (Exception exception)
            {
                // A null measurement only shows up as a failure of the indexer; the catch turns it
                // into ArgumentNullException with that failure inside. Other errors are rethrown
                // as they are.
                if (measurement == null) throw new ArgumentNullException("measurement", exception);
                throw;
            }
        }

        /// <summary>
        /// A BYKmaci reading is converted, and gloss is used only for it. Otherwise the input is
        /// cast with "as", so a measurement already of this type is returned as is, and any other
        /// type yields null rather than an exception.
        /// </summary>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, Double gloss)
        {
            return (measurement as BYKmaci<R>)!=null? Convert(measurement as BYKmaci<R>, gloss) : measurement as BYKmaciDiffuse8In<R>;
        }

        /// <summary>
        /// Returns the same LongName string used for registration and for measurements.
        /// </summary>
        public override String ToString() { return LongName; }

        #region Encoding

        /// <summary>
        /// Decodes the instance state through the base type, supplying the same shared reference
        /// dictionary as the public constructor.
        /// </summary>
        protected BYKmaciDiffuse8InFactory(DecodeContext context) : base(context, references) { }
        public static new BYKmaciDiffuse8InFactory Decode(DecodeContext context)
        {
            try
            {
                // A negative index means a full encoded factory follows in the stream. Any other
                // value selects an entry the context already holds, which is cast to this type and
                // throws InvalidCastException if it is another type.
                var index = context.ReadInt32();
                return index < 0 ? new BYKmaciDiffuse8InFactory(context) : (BYKmaciDiffuse8InFactory)context[index];
            }
            catch (Exception exception)
            {
                // A null context fails on the first read; it is reported as ArgumentNullException
                // with that failure inside, while other decode errors pass through unchanged.
                if (context == null) throw new ArgumentNullException("context", exception);
                throw;
            }
        }

        #endregion
    }
}
