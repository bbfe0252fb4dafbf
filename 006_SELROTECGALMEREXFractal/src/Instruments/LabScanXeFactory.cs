/*
 * Describes the LabScan XE instrument type: one fixed geometry, one spectral range, a weighting
 * set and four reference spectra. The static constructor builds these shared values in dependency
 * order and registers the type under LongName. Create wraps any value at the single geometry in a
 * LabScanXe<T>. Construction, measurement creation, re-creation and decoding all go through
 * LabScanXe<T>, whose constructor rejects any other geometry layout.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Range = SELROTEC.GALMEREX.Fractal.Range;
    #endregion

    [Serializable]
    public class LabScanXeFactory : SpectrophotometerType
    {
        #region Constants

        public const string LongName = "HunterLab LabScan XE";
        #endregion

        #region Fields

        /// <summary>
        /// Maps display names to the four reference spectra. It is handed to the base class by both
        /// instance constructors, so it must be filled before any instance is built.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;
        /// <summary>
        /// Each reference spectrum below lists 31 values, which is the same count as the second
        /// Range argument.
        /// </summary>
        public static readonly Range Range;
        /// <summary>
        /// This is the only geometry of this instrument. Every value made by Create is keyed by it.
        /// </summary>
        public static readonly Geometry Geo;
        public static readonly ReadOnlyCollection<Geometry> Geometries;

        /// <summary>
        /// Holds the weights returned by the Wade property.
        /// </summary>
        public static readonly GeometriesTyped<LCHweights> WadeLabScanXe;

        /// <summary>
        /// The four reference spectra are exposed through references, and CoilWhite also serves as
        /// the Background.
        /// </summary>
        public static readonly LabScanXe<R> BykoBlack;
        public static readonly LabScanXe<R> BykoWhite;
        public static readonly LabScanXe<R> CoilBlack;
        public static readonly LabScanXe<R> CoilWhite;
        #endregion

        #region Methods
        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get
            {
                return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeLabScanXe);
            }
        }

        public override GeometriesBase<R> Background
        {
            get
            {
                return CoilWhite;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters: Create needs Geo, and the LabScanXe check needs Geometries, so both are
        /// set before any Create call. The R values need Range, and references needs all four
        /// spectra. If registration fails, the exception escapes the static constructor, so the
        /// first use of the type fails with TypeInitializationException.
        /// </summary>
        static LabScanXeFactory()
        {
            Range = new Range(400, 31, 10, false);
            Geo = new Geometry(0, 45, 0, 30, false);
            Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

            WadeLabScanXe = Create(new LCHweights(1.0, 1.5, 1.0, 1.0));

            BykoBlack = Create(new R(R.DefaultGlossCorrection, Range, 0.044685643, 0.034655699, 0.025447777, 0.021382112, 0.01961301, 0.019446633, 0.020823897, 0.022676683, 0.021723505, 0.021665576, 0.024588499, 0.024270608, 0.020989935, 0.018434265, 0.018519102, 0.020708154, 0.022352721, 0.022526953, 0.024543856, 0.025654769, 0.0254928, 0.027108219, 0.029716778, 0.030850023, 0.033373488, 0.034193096, 0.033800627, 0.034560722, 0.03337356, 0.033039966, 0.036553597));
            BykoWhite = Create(new R(R.DefaultGlossCorrection, Range, 0.625003977, 0.678724136, 0.690084953, 0.706768265, 0.726448193, 0.742211285, 0.755600834, 0.769036407, 0.779415112, 0.786523895, 0.798085194, 0.80464016, 0.807529659, 0.810622444, 0.812961979, 0.812533188, 0.811399536, 0.80693285, 0.81084074, 0.815705605, 0.818481979, 0.818253155, 0.821789074, 0.826307602, 0.832014732, 0.839595146, 0.843363705, 0.844843483, 0.84213068, 0.839367123, 0.844325085));
            CoilBlack = Create(new R(R.DefaultGlossCorrection, Range, 0.041899923, 0.031398376, 0.02213473, 0.018119812, 0.016458358, 0.016439537, 0.017946874, 0.019938818, 0.019147988, 0.019213747, 0.02222835, 0.022061956, 0.018904682, 0.016489521, 0.01669753, 0.019026188, 0.020827038, 0.021142815, 0.023321521, 0.02460832, 0.024633611, 0.026439455, 0.029262605, 0.030500395, 0.033219558, 0.034233236, 0.034049928, 0.035033284, 0.033880107, 0.03367794, 0.037349359));
            CoilWhite = Create(new R(R.DefaultGlossCorrection, Range, 0.488124256, 0.706946583, 0.802205887, 0.832416725, 0.842189617, 0.842428875, 0.840080414, 0.838764458, 0.836434174, 0.833102207, 0.831636639, 0.827577209, 0.823623772, 0.820833111, 0.817319336, 0.812690544, 0.810232372, 0.804191704, 0.800353146, 0.795163822, 0.791522579, 0.785908871, 0.781860771, 0.776451988, 0.770464935, 0.766143265, 0.760521374, 0.755622139, 0.748309078, 0.741292648, 0.741464062));

            references = new Dictionary<string, GeometriesBase<R>>
            {
                { "Byko Black", BykoBlack },
                { "Byko White", BykoWhite },
                { "Coil Black", CoilBlack },
                { "Coil White", CoilWhite }
            };

            if (!Register<LabScanXeFactory>(LongName))
            {
                throw new Exceptions.FractalException("Could not register: HunterLab LabScan XE");
            }
        }

        /// <summary>
        /// The base receives the reference spectra and the range wrapped at the single geometry.
        /// </summary>
        public LabScanXeFactory()
            : base(references, Create(Range))
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// The parameter named Geo hides the static field, so the field is qualified with the class
        /// name. The result holds one entry, which the LabScanXe constructor then checks against
        /// Geometries.
        /// </summary>
        public static LabScanXe<T> Create<T>(T Geo)
        {
            return new LabScanXe<T>(new Geometries<T>(1) { { LabScanXeFactory.Geo, Geo } });
        }

        /// <summary>
        /// Invalid geometries surface as ArgumentException from the LabScanXe constructor. When
        /// geometries is null, any failure is rethrown as ArgumentNullException.
        /// </summary>
        public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null)
        {
            try
            {
                return new LabScanXeMeasurement(name, instrumentID, calibrated, new LabScanXe<R>(geometries), gloss, info);
            }
            catch (Exception ex) when (geometries is null)
            {
                throw new ArgumentNullException(nameof(geometries), ex);
            }
        }

        /// <summary>
        /// The source is first checked against this factory, then rewrapped as LabScanXe&lt;T&gt;.
        /// </summary>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is<Range>(this))
            {
                throw new ArgumentException("source is not an HunterLab LabScan XE");
            }

            return new LabScanXe<T>(source);
        }

        /// <summary>
        /// The gloss value is ignored. The measurement comes back unchanged if it already is a
        /// LabScanXe&lt;R&gt;, and null otherwise.
        /// </summary>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            return measurement as LabScanXe<R>;
        }

        #endregion

        #region Serialization code

        public override string ToString()
        {
            return LongName;
        }

        protected LabScanXeFactory(DecodeContext context)
            : base(context, references)
        {
        }

        /// <summary>
        /// Uses the same decode scheme as LabScanXe&lt;T&gt;.Decode: a negative marker builds a new
        /// factory from the stream, and any other value looks up an existing one in the context.
        /// </summary>
        public static new LabScanXeFactory Decode(DecodeContext context)
        {
            try
            {
                var i = context.ReadInt32();
                return (i < 0 ? new LabScanXeFactory(context) : (LabScanXeFactory)context[i]);
            }
            catch (Exception ex) when (context is null)
            {
                throw new ArgumentNullException(nameof(context), ex);
            }
        }
        #endregion
    }
}
