/*
 * Describes the Spectro2Guide45 instrument type: one measuring geometry, Geo, over a range of 31
 * values, plus six reference spectra. Static fields initialise in textual order before the static
 * constructor body runs. So Range, Geo and Geometries exist before the Create calls that build the
 * weights and spectra. The spectra in turn exist before the constructor places them in the
 * reference dictionary and registers the type. Measurement creation, re-creation and decoding all
 * go through Spectro2Guide45<T>, which rejects any geometry set that does not match Geometries.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class Spectro2Guide45Factory : SpectrophotometerType
    {
        public const string LongName = "Spectro2Guide45";

        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = new Range(400, 31, 10);

        public static readonly Geometry Geo = new Geometry(45, 0, 0, 20);
        public static readonly Geometry GeoGloss60 = new Geometry(60, 60, 0, 20);

        public override Range GetRange()
        {
            return Range;
        }

        /// <summary>
        /// Must stay above every field that calls Create. The constructor of
        /// Spectro2Guide45&lt;T&gt; checks against this list, so a Create call placed above it
        /// would run before the list is set.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo });

        /// <summary>
        /// Wraps LCHweights.Paint under Geo; the overriding property below returns it under the key
        /// "WadeSpectro2Guide".
        /// </summary>
        public static readonly Spectro2Guide45<LCHweights> WadeSpectro2Guide = Create(LCHweights.Paint);

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get
            {
                return new KeyValuePair<string, GeometriesTyped<LCHweights>>("WadeSpectro2Guide", WadeSpectro2Guide);
            }
        }

        /// <summary>
        /// Each reference spectrum is an R built from 0, Range and 31 values (the count given as
        /// the middle argument of Range), and then wrapped under Geo.
        /// </summary>
        public static readonly Spectro2Guide45<R> LenetaBlack = Create(
          new R(
              0,
              Range,
              new double[] { 0.007715938, 0.007919516, 0.008050063, 0.007773447, 0.007812877, 0.007884875, 0.007817668, 0.007935653, 0.007881195, 0.007924727, 0.008050652, 0.008007289, 0.007801836, 0.007595148, 0.007461371, 0.007443948, 0.007596285, 0.007556108, 0.007306196, 0.007330967, 0.007350854, 0.007193213, 0.007280775, 0.007482633, 0.007675684, 0.007872555, 0.008033563, 0.00846929, 0.008847398, 0.00921104, 0.009631289 })
          );

        public static readonly Spectro2Guide45<R> LenetaWhite = Create(
          new R(
              0,
              Range,
              new double[] { 0.660233027, 0.703387019, 0.729276352, 0.730795771, 0.752451248, 0.781235504, 0.782845332, 0.791253891, 0.788722305, 0.800149511, 0.818504283, 0.822045619, 0.81736735, 0.818600744, 0.819383316, 0.819096731, 0.822565079, 0.8166922, 0.81827975, 0.822826487, 0.826440659, 0.830421219, 0.831856384, 0.838825811, 0.846773504, 0.855957972, 0.863327535, 0.862618841, 0.862281748, 0.863085887, 0.866373444 })
          );

        public static readonly Spectro2Guide45<R> Tin = Create(
          new R(
              0,
              Range,
              new double[] { 0.393968175, 0.674790853, 0.756733678, 0.787056859, 0.792100677, 0.800658747, 0.789239553, 0.785019913, 0.772613322, 0.773418808, 0.781540324, 0.776247838, 0.760176926, 0.753331045, 0.747770309, 0.742668813, 0.742695643, 0.730100479, 0.728155848, 0.722648163, 0.717284088, 0.719839172, 0.710051168, 0.69956576, 0.691735764, 0.689825185, 0.690232925, 0.682371419, 0.675546112, 0.668651454, 0.662884064 })
          );

        /// <summary>
        /// The spectrum stored under the key "Tin" serves as the background.
        /// </summary>
        public override GeometriesBase<R> Background
        {
            get
            {
                return Tin;
            }
        }

        /// <summary>
        /// This spectrum and the next two are keyed in the dictionary by the same text as their
        /// inline comments.
        /// </summary>
        public static readonly Spectro2Guide45<R> CpcvBge = Create(
          new R(
              0,
              Range,
              // CPCVBGE
              new[] { 0.303591571531476, 0.358934846860221, 0.384481248959252, 0.39293369086955, 0.402966499494361, 0.413920958650715, 0.42568029881373, 0.445057332526463, 0.46866462517927, 0.491992359795068, 0.524676151212351, 0.555333024587407, 0.592918389018878, 0.63177749303245, 0.677131187231847, 0.712151345893893, 0.737457795301945, 0.752370641045551, 0.762444301514991, 0.767774652734095, 0.765589975283989, 0.770958188426926, 0.76290230020856, 0.758829883432703, 0.753610482564482, 0.750002403295066, 0.746182273061162, 0.739672196076207, 0.733459750460663, 0.728941886199894, 0.722832576205632 })
          );

        public static readonly Spectro2Guide45<R> CpcvLgr = Create(
          new R(
              0,
              Range,
              // CPCVLGR
              new[] { 0.328686723022929, 0.41271386290213, 0.452976239506092, 0.469663593688708, 0.478304682143005, 0.484085272405429, 0.480046835153061, 0.48037397855239, 0.477796289547386, 0.477809610865646, 0.48398197725763, 0.48738893478004, 0.49259364883269, 0.49938688858406, 0.507869970024998, 0.507493396227861, 0.507262129531211, 0.505056812430844, 0.500272771744036, 0.495614574102267, 0.491136401554473, 0.487484866029868, 0.474058275216344, 0.471984631277762, 0.469141676400367, 0.46589617185098, 0.462833103222386, 0.460873566768612, 0.458337644659474, 0.45823057091713, 0.457186370454559 })
          );

        public static readonly Spectro2Guide45<R> CpcvDgr = Create(
          new R(
              0,
              Range,
              // CPCVDGR
              new[] { 0.104347000728231, 0.109665106754028, 0.109093752837510, 0.106636051711747, 0.105110470040190, 0.103345791630115, 0.100904021355414, 0.099595922800458, 0.0970787766832606, 0.0953028119059927, 0.094363536029129, 0.0925975585515052, 0.0905141755709911, 0.0893505432144628, 0.0887114182857661, 0.0867842434911656, 0.0849836790307537, 0.0838778684360323, 0.0824724614720523, 0.0825899817368075, 0.0820533910301061, 0.0814317120140806, 0.0775247966754427, 0.0773185886293817, 0.0770497852003522, 0.0763910155672282, 0.0758619263744326, 0.0746089772553906, 0.0736255685661204, 0.0730867309153158, 0.0724692354783854 })
          );

        /// <summary>
        /// The base class receives the shared reference dictionary and a set holding Range itself
        /// under Geo.
        /// </summary>
        public Spectro2Guide45Factory()
            : base(references, Create(Range))
        { }

        static Spectro2Guide45Factory()
        {
            // Holds six entries; 3 is only the starting capacity, and the dictionary grows to fit.
            references = new Dictionary<string, GeometriesBase<R>>(3)
            {
                { "Leneta Black", LenetaBlack },
                { "Leneta White", LenetaWhite },
                { "Tin", Tin },
                { "CPCVBGE", CpcvBge },
                { "CPCVLGR", CpcvLgr },
                { "CPCVDGR", CpcvDgr }
            };

            // Runs once, when the type is first used. A refused registration makes type
            // initialization fail, and every later use of the type then throws
            // TypeInitializationException.
            if (!Register<Spectro2Guide45Factory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public static Spectro2Guide45<T> Create<T>(T geo45)
        {
            // The capacity of 3 is only a hint; the set holds one entry, Geo, which is what
            // Geometries requires.
            return new Spectro2Guide45<T>(
              new Geometries<T>(3)
            {
                { Geo, geo45 }
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                // The wrapper throws ArgumentException when geometries does not match Geometries.
                // A null geometries is reported as ArgumentNullException, with the first failure
                // as its inner exception.
                return new Spectro2Guide45Measurement(name, instrumentID, calibrated, new Spectro2Guide45<R>(geometries),
                                                      gloss, info);
            }
            catch (Exception ex)
            {
                if (geometries == null)
                    throw new ArgumentNullException("geometries", ex);
                throw;
            }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // The check runs before wrapping, so a mismatched source is reported with this
            // instrument's long name instead of the wrapper's message.
            if (!source.Is(this))
                throw new ArgumentException("source is not an " + LongName);

            return new Spectro2Guide45<T>(source);
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // gloss is not read, and anything that is not a Spectro2Guide45<R> yields null.
            var M = measurement as Spectro2Guide45<R>;
            return M;
        }

        public override string ToString()
        {
            return LongName;
        }


        protected Spectro2Guide45Factory(DecodeContext context) :
            base(context, references)
        { }

        public static Spectro2Guide45Factory Decode(DecodeContext context)
        {
            try
            {
                // A negative index decodes a new factory from the context; any other index returns
                // the object the context holds there. A null context becomes an
                // ArgumentNullException.
                int index = context.ReadInt32();
                return index < 0 ? new Spectro2Guide45Factory(context) : (Spectro2Guide45Factory)context[index];
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                throw;
            }
        }
    }
}
