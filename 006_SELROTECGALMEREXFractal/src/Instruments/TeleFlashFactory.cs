/*
 * Defines the spectrophotometer type for a single-geometry instrument with a 16-value spectral
 * range, and builds all of its shared data once in the static constructor. That constructor first
 * sets the range and the one measuring geometry, because Create keys every value by that geometry
 * and the reference spectra are built on the range. It then fills nine reference spectra, gathers
 * them in a name-keyed dictionary, and registers the type under its long name last. Instances
 * share that static data: the public constructor and the decoding constructor both pass the same
 * dictionary to the base class. The overrides return the shared range, weights and background, and
 * measurements and geometry objects are produced by wrapping data in the TeleFlash container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{

    /// <summary>
    /// Spectrophotometer type of the Xrite TeleFlash
    /// 16 measurements (400nm to 700nm at 20nm intervals)
    /// </summary>
    [Serializable]
    public class TeleFlashFactory : SpectrophotometerType
    {
        #region Private Class Constructor
        /// <summary>
        /// Type Constructor
        /// </summary>
        static TeleFlashFactory()
        {
            #region define range
            // Assigned before anything else because every R below is built on this Range. Each
            // reference array that follows holds 16 values, the same count as the second argument
            // here.
            Range = new Range(
                400,
                16,
                (byte)20);
            #endregion
            #region define geometries
            // The instrument's single geometry. It must be assigned before any call to Create,
            // which reads this field as its key, so moving a Create call above this line would key
            // that entry by the field's unassigned default.
            Geo = new Geometry(
                45,
                0,
                0,
                (byte)30);
            // Wraps a one-element array that nothing else holds, so the collection exposes exactly
            // this one geometry and cannot be changed through it.
            Geometries =
                new System.Collections.ObjectModel.ReadOnlyCollection<Geometry>(new[] { Geo });
            // Shared weights returned by the Wade property. Like every per-geometry value, they
            // are wrapped through Create, so the result maps Geo to this single LCHweights object.
            WadeTeleFlash = Create(new LCHweights(1d, 1.5, 1d, 1d));
            #endregion
            #region define reference samples
            // Each reference sample is an R built on the shared Range with the default gloss
            // correction, then wrapped by Create under Geo. The arguments are named, so this call
            // lists them in a different order from the later ones with no effect on the result.
            LenetaBlack = Create(new R(
                glossCorrection: R.DefaultGlossCorrection,
                range: Range,
                values: new[]{
                    0.0088144123799739,
                    0.00803224511514664,
                    0.00885844917588257,
                    0.00889196019494925,
                    0.00802672632176811,
                    0.008485935325236,
                    0.00792934804204012,
                    0.00799044644306,
                    0.00799932213897215,
                    0.00847701433814166,
                    0.00641392234018901,
                    0.00758447735609761,
                    0.00807450649410017,
                    0.00736874584920351,
                    0.00835082176100128,
                    0.00972205266133797
                }));
            LenetaWhite = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.585753239569809,
                    0.738994261388208,
                    0.744776400552552,
                    0.770627000472603,
                    0.787909804621407,
                    0.798384093096187,
                    0.803295895662502,
                    0.808487125850152,
                    0.804011475182415,
                    0.801719163057669,
                    0.806601226941539,
                    0.813616691222672,
                    0.826794965966123,
                    0.837291528928095,
                    0.839490952763393,
                    0.841486667219938
                }));
            // Tin is also the object returned by Background, so changing these values changes the
            // default background of every factory instance.
            Tin = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.456951255598373,
                    0.79805236302499,
                    0.801700233238348,
                    0.78874900216977,
                    0.779089939661668,
                    0.77067151799052,
                    0.758071343001042,
                    0.748908357788856,
                    0.735771612034534,
                    0.723724343679227,
                    0.713342738573547,
                    0.700079066834047,
                    0.688846467785067,
                    0.677741796584487,
                    0.664794407380136,
                    0.655807457014722
                }));
            HteBlack = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.0372797110963006,
                    0.0478886159069683,
                    0.0509618273388161,
                    0.0512304413982278,
                    0.0500845177327435,
                    0.0508865493295488,
                    0.0495072659623269,
                    0.0491450563880387,
                    0.0467440128612062,
                    0.0454091191026202,
                    0.0428104730062969,
                    0.0426883646601616,
                    0.0429034887148645,
                    0.042589964087393,
                    0.0428268269919882,
                    0.0427079066705214
                }));
            HteWhite = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.416876440279082,
                    0.720976791583052,
                    0.741980712944456,
                    0.732710864070448,
                    0.722815164405139,
                    0.71545546470001,
                    0.703029793406898,
                    0.695986707026749,
                    0.683863474637689,
                    0.673703996479816,
                    0.665396730595958,
                    0.653207833336452,
                    0.644389824024873,
                    0.63533159117835,
                    0.624396653718803,
                    0.616874139149851
                }));
            // Every reference is assigned before the dictionary at the end is built. Because
            // TeleFlash<R> is a reference type, a field left unassigned would enter the dictionary
            // as null.
            BykoBlack = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.00789031657818897,
                    0.00711877207513452,
                    0.00783610161457928,
                    0.00777052505728518,
                    0.00676824545902489,
                    0.00717664480766788,
                    0.00672189586831362,
                    0.00689971763187931,
                    0.00696743610780968,
                    0.00746545531183891,
                    0.00536216360009321,
                    0.0062318651599361,
                    0.00615979808971594,
                    0.00489532120465179,
                    0.00512550500188825,
                    0.00565237419644067
                }));
            BykoWhite = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.574505834733924,
                    0.716879611429315,
                    0.729308426505332,
                    0.761698069478273,
                    0.785006691303746,
                    0.801435057034015,
                    0.806933634177323,
                    0.811938935006584,
                    0.806652242441702,
                    0.805387236296264,
                    0.814425516607161,
                    0.818625098637305,
                    0.83027515231581,
                    0.843194165208783,
                    0.842694041448146,
                    0.839108364294255
                }));
            CoilBlack = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.00445129933612688,
                    0.00355983680437022,
                    0.00436752420730824,
                    0.00440844344069071,
                    0.00354391544237523,
                    0.00402927933416424,
                    0.00375710827303441,
                    0.00400447955493081,
                    0.00426417966879606,
                    0.00494548987798717,
                    0.00304167217496086,
                    0.00419711573774945,
                    0.004346175683652,
                    0.00324490595041709,
                    0.00366983916640431,
                    0.00434203702546409
                }));
            CoilWhite = Create(new R(
                range: Range,
                glossCorrection: R.DefaultGlossCorrection,
                values: new[]{
                    0.455655387467156,
                    0.825958190396439,
                    0.862456916138125,
                    0.85630191912241,
                    0.850714314403504,
                    0.844485452843026,
                    0.834370434616123,
                    0.827824576853512,
                    0.818778308877993,
                    0.809365613174979,
                    0.801660488577887,
                    0.791314743023885,
                    0.782859273723946,
                    0.774721655853431,
                    0.764381766486717,
                    0.756125345438996
                }));
            // Maps display names to the nine reference objects, and both constructors hand this
            // same dictionary to the base class. Adding a sample means adding a field, an
            // assignment above and an entry here. A collection initializer calls Add, so a
            // repeated name would throw ArgumentException during type initialization.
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
                {"Coil White", CoilWhite}
            };
            #endregion
            // Registration comes last, so the type is registered only after every static field is
            // set. A false result throws, and any exception escaping a static constructor reaches
            // callers as TypeInitializationException, leaving the type unusable for the rest of
            // the process.
            if (!SpectrophotometerType.Register<TeleFlashFactory>(LongName))
                throw new Exceptions.FractalException("Could not register: " + LongName);
        }


        /// <summary>
        /// Factory object
        /// </summary>
        public TeleFlashFactory()
            : base(references: TeleFlashFactory.references, geometries: Create(Range))
        {
        }
        /// <summary>
        ///  instantiates a Geometry value that can be used to create measurements or calibrations
        /// </summary>
        /// <typeparam name="T">type of value of Geometry</typeparam>
        /// <param name="Geo">value of Geometry</param>
        /// <returns>TeleFlash geometries holding the value</returns>
        public static TeleFlash<T>
           Create<T>(T Geo)
        {
            // Builds a one-entry Geometries keyed by the shared geometry and wraps it. The
            // parameter is also named Geo, so the key must be class-qualified; an unqualified Geo
            // here would mean the argument. The public constructor calls this with Range, so each
            // instance's geometries map the geometry to the range itself.
            return new TeleFlash<T>(
                new Geometries<T>(1) {
                    { TeleFlashFactory.Geo, Geo }
                });
        }
        #region Metadata
        #region Long Name
        /// <summary>
        /// The same constant is passed to Register in the static constructor and returned by
        /// ToString.
        /// </summary>
        public const string LongName = "Xrite TeleFlash";
        #endregion
        #region GeometriesBase implementations
        #region Range is specific to this geometry family
        /// <summary>
        /// 16 measurements (400nm to 700nm at 20nm intervals)
        /// </summary>
        public static readonly Range
            Range;
        /// <summary>
        /// Measurement geometry of the instrument
        /// =45 IncidentAngle
        /// =0 InPlaneAngle
        /// =0 PolarAngle
        /// </summary>
        public static readonly Geometry
            Geo;
        /// <summary>
        /// Read only collection of Geometries 
        /// assigned to this type of instrument
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry>
            Geometries;
        #endregion


        /// <summary>
        /// type safe read only specializations of geometries
        /// </summary>
        public static readonly GeometriesTyped<LCHweights>
            WadeTeleFlash;
        /// <summary>
        /// Populated once in the static constructor and passed to the base class by both the public
        /// and the decoding constructor, so every instance sees the same reference objects.
        /// </summary>
        internal readonly static IDictionary<string, GeometriesBase<R>> references;
        #region Reference samples
        /// <summary>
        /// Leneta Black
        /// </summary>
        public readonly static TeleFlash<R>
            LenetaBlack;
        /// <summary>
        /// Leneta White
        /// </summary>
        public readonly static TeleFlash<R>
            LenetaWhite;
        /// <summary>
        /// Tin
        /// </summary>
        public readonly static TeleFlash<R>
            Tin;
        /// <summary>
        /// HTE Black
        /// </summary>
        public readonly static TeleFlash<R>
            HteBlack;
        /// <summary>
        /// HTE White
        /// </summary>
        public readonly static TeleFlash<R>
            HteWhite;
        /// <summary>
        /// Byko Black
        /// </summary>
        public readonly static TeleFlash<R>
            BykoBlack;
        /// <summary>
        /// Byko White
        /// </summary>
        public readonly static TeleFlash<R>
            BykoWhite;
        /// <summary>
        /// Coil Black
        /// </summary>
        public readonly static TeleFlash<R>
            CoilBlack;
        /// <summary>
        /// Coil White
        /// </summary>
        public readonly static TeleFlash<R>
            CoilWhite;
        #endregion
        /// <summary>
        /// Range of the instrument
        /// </summary>
        /// <returns>Range</returns>
        public override Range GetRange()
        {
            // Returns the static field, so every instance reports the same Range object.
            return TeleFlashFactory.Range;
        }
        #endregion

        #endregion
        #region SpectrophotometerType -> TriStimulus

        /// <summary>
        /// Pairs a fixed label with the weights built in the static constructor. A new pair is
        /// created on each read, but its value is always the same shared object.
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get
            {
                return new KeyValuePair<string, GeometriesTyped<LCHweights>>(
                    key: "Wade(2008)", value: WadeTeleFlash);
            }
        }

        /// <summary>
        /// Overrides the base background with the Tin sample, which is the same static object
        /// stored under "Tin" in the reference dictionary.
        /// </summary>
        public override GeometriesBase<R> Background
        {
            get
            {
                #region Default Background to Tin Reference Standard
                return Tin;
                #endregion
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Typed instantiation of TeleFlash(GeometriesBase)
        /// Factory for measurement objects
        /// </summary>
        /// <param name="name">A unique identifier of the measurement, 
        /// Used for serialization</param>
        /// <param name="instrumentID">identifier of the measuring instrument</param>
        /// <param name="calibrated">whether the measurement is a calibration target</param>
        /// <param name="geometries">the data collected from the spectrophotometer 
        /// at a set of wavelenths defined by the Geometry definition</param>
        /// <param name="gloss">gloss values of the measurement</param>
        /// <param name="info">Meta data of the instrument</param>
        /// <returns>realized Data.Measurement</returns>
        /// <exception cref="ArgumentNullException">geometries is null</exception>
        /// <remarks>Member of SpectrophtometerType behavior</remarks>
        public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            // Wraps the incoming geometries in a new TeleFlash container before building the
            // measurement. Arguments are examined only if that construction throws.
            try
            {
                return new TeleFlashMeasurement(
                    name,
                    instrumentID,
                    calibrated,
                    new TeleFlash<R>(geometries),
                    gloss,
                    info);
            }
            catch (Exception ex)
            {
                #region check arguments
                // Only a null geometries is translated to ArgumentNullException; gloss and info
                // may be null, as their defaults show. Any other failure is rethrown.
                if (geometries == null)
                    throw new ArgumentNullException("geometries");

                #endregion
                throw ex;
            }
        }
        /// <summary>
        /// Creates an object of the supported geometry
        /// </summary>
        /// <typeparam name="T">the represented type</typeparam>
        /// <param name="source">an object of base type that implements the XriteTeleFlash configuration</param>
        /// <returns>an object of this instruments geometry</returns>
        /// <exception cref="ArgumentException">source does not implement the appropriate geometry</exception>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // Validation goes through the source's Is check, with Range as the type argument and
            // this factory as input. A source that fails it is rejected before any wrapping.
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an Xrite TeleFlash");

            // The accepted source is wrapped in a TeleFlash container of the same element type.
            return new TeleFlash<T>(source);
        }
        /// <summary>
        /// Overload to disambiguate recast measured pixels
        /// </summary>
        /// <param name="measurement">measured geometries</param>
        /// <param name="gloss">gloss value</param>
        /// <returns>the measurement as TeleFlash geometries, or null</returns>
        public override GeometriesTyped<R>
        Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // Only a value already of type TeleFlash<R> passes through. Any other
            // GeometriesTyped<R>, and null, yields null rather than an exception.
            return measurement as TeleFlash<R>;
        }
    

        /// <summary>
        /// Long name of the instrument
        /// </summary>
        /// <returns>Long name</returns>
        public override string ToString()
        {
            // Returns the same constant that was passed to Register.
            return LongName;
        }

        #region ContextCodec for Fractal Context objects
        #region deserialization constructor

        /// <summary>
        /// Deserialization path that Decode uses for new objects. It hands the decode context and
        /// the shared reference dictionary to the base class.
        /// </summary>
        protected TeleFlashFactory(DecodeContext context)
            : base(context, TeleFlashFactory.references)
        { }

     
        #endregion
        #region static factory method
        /// <summary>
        /// Decodes an object from the open stream in the argument object and instantiates it
        /// </summary>
        /// <param name="context">an open decode context</param>
        /// <exception cref="ArgumentNullException">context is null</exception>
        public static TeleFlashFactory Decode(DecodeContext context)
        {
            try
            {   // read serialization token
                // A negative token marks an object not yet decoded, which is read from the stream
                // through the protected constructor. A non-negative token indexes an object
                // already decoded in this context. For example, -1 builds a new factory, while 3
                // returns context[3] cast to this type, and that cast throws InvalidCastException
                // if the entry is another type.
                int token = context.ReadInt32(); // decode a new object
                 return
                   token < 0 ?
                   new TeleFlashFactory(context)
                   : (TeleFlashFactory)context[token]; // return already decoded object
            }
            catch (Exception ex)
            {
                #region check arguments
                // A null context makes ReadInt32 fail inside the try. That failure is reported
                // here as ArgumentNullException carrying the original exception, and anything else
                // is rethrown.
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                #endregion
                throw ex;
            }
        }
        #endregion
        #endregion
    }

}
