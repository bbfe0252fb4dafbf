/*
 * Describes a single-geometry spectrophotometer type: one geometry, six reference tiles and a way
 * to derive its reflectance from a multi-angle AutomatchicVision measurement. The static
 * constructor builds every shared table in dependency order, collects the tiles into the
 * references dictionary and finally registers the type under LongName. Instances pass those shared
 * references to the base class, and every typed geometry container this class returns is built
 * through Create, which keys the value under Geo. Convert turns the 45 and 110 spectra of an
 * AutomatchicVision reading into one spectrum using the six private coefficient spectra. Decode
 * either reads a new instance from a DecodeContext or reuses one already decoded.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class AutomatchicVisionDiffuse8InFactory : SpectrophotometerType
    {
        #region Constants
        public const string LongName = "AutomatchicVision Diffuse/8°In";
        #endregion

        #region References
        /// <summary>
        /// Name-to-tile map handed to the base class by both instance constructors; it is filled at
        /// the end of the static constructor, after every tile it points to exists.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;
        #endregion

        #region Instrument Values
        /// <summary>
        /// Shared by the tiles, the instance constructor and GetRange; it must be set before any R
        /// is built from it.
        /// </summary>
        public static readonly Range Range;
        /// <summary>
        /// The only geometry of this instrument; every container made by Create stores its single
        /// value under this key.
        /// </summary>
        public static readonly Geometry Geo;
        /// <summary>
        /// Read-only wrapper holding just Geo, so callers cannot add geometries.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries;
        /// <summary>
        /// Colour-difference weights, exposed through Wade under the key "dEcmc".
        /// </summary>
        public static readonly AutomatchicVisionDiffuse8In<LCHweights> WadeAutomatchicVisionDiffuse8IN;
        //calibration tiles
        public static readonly AutomatchicVisionDiffuse8In<R> LenetaBlack;
        public static readonly AutomatchicVisionDiffuse8In<R> LenetaWhite;
        public static readonly AutomatchicVisionDiffuse8In<R> Tin;
        public static readonly AutomatchicVisionDiffuse8In<R> CpcvBge;
        public static readonly AutomatchicVisionDiffuse8In<R> CpcvLgr;
        public static readonly AutomatchicVisionDiffuse8In<R> CpcvDgr;
        /// <summary>
        /// Coefficient spectra p0 to p5 for Convert, built on AutomatchicVisionFactory.Range rather
        /// than this type's Range, since they combine with spectra taken from an AutomatchicVision
        /// measurement.
        /// </summary>
        private static readonly Spectrum p0;
        private static readonly Spectrum p1;
        private static readonly Spectrum p2;
        private static readonly Spectrum p3;
        private static readonly Spectrum p4;
        private static readonly Spectrum p5;
        #endregion

        public override Range GetRange()
        {
            return Range;
        }

        /// <summary>
        /// Builds a new pair on each read; the weights themselves are the shared static instance.
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get
            {
                return new KeyValuePair<string, GeometriesTyped<LCHweights>>("dEcmc", WadeAutomatchicVisionDiffuse8IN);
            }
        }

        public override GeometriesBase<R> Background
        {
            // The Tin tile serves as this instrument's background.
            get { return Tin; }
        }

        /// <summary>
        /// Order matters: Range and Geo are assigned first because Create reads Geo and each R tile
        /// is built over Range, and the dictionary comes after the tiles so none of its values is
        /// null.
        /// </summary>
        static AutomatchicVisionDiffuse8InFactory()
        {
            Range = new Range(400, 31, 10, false);
            Geo = new Geometry(0, 8, 0, 20, true, false);
            Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });
            WadeAutomatchicVisionDiffuse8IN = Create(new LCHweights(1, 1.5, 1.0, 1.0));
            // Each tile table holds 31 reflectance values, wrapped with the default gloss
            // correction.
            LenetaBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.047568694, 0.047713271, 0.048102983, 0.047981252, 0.048012803, 0.048087788, 0.048054819, 0.04818521, 0.04813068, 0.048109141, 0.048158366, 0.048057524, 0.047873828, 0.047865795, 0.047583549, 0.047611513, 0.047689933, 0.047681664, 0.047478986, 0.047514436, 0.047543756, 0.047439465, 0.047440033, 0.04755491, 0.047683363, 0.047853612, 0.048008959, 0.048370662, 0.048718881, 0.049050039, 0.04943696 }));
            LenetaWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.695864137, 0.746404586, 0.784546213, 0.78417987, 0.805535583, 0.838947186, 0.836529871, 0.843853999, 0.838199117, 0.84827629, 0.869638274, 0.870834606, 0.86406657, 0.8646056, 0.863216702, 0.862108624, 0.864908888, 0.858672451, 0.860162832, 0.864306832, 0.868066218, 0.871885242, 0.873412511, 0.880093919, 0.887832887, 0.896892075, 0.904367516, 0.903963762, 0.903674509, 0.904117324, 0.906963132 }));
            Tin = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.452174412, 0.724664242, 0.807235125, 0.837420498, 0.840592031, 0.847849092, 0.834857994, 0.830171086, 0.818680666, 0.819496153, 0.826183534, 0.820516138, 0.804456011, 0.798365403, 0.791692103, 0.786484648, 0.78591346, 0.774845928, 0.771953065, 0.766810927, 0.760405001, 0.762484917, 0.752381879, 0.743008507, 0.7352156, 0.732782333, 0.732269574, 0.724887773, 0.718484944, 0.711596075, 0.705587904 }));
            CpcvBge = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.378276467185797, 0.407115118823672, 0.436118177481608, 0.453442646661346, 0.461593161983945, 0.468775102822611, 0.482056178700543, 0.497102787732924, 0.520334472619407, 0.544321992367153, 0.568788762979929, 0.603500937896227, 0.640080005097631, 0.679618979620427, 0.715802928191413, 0.749651320429108, 0.776955542619373, 0.794037614907376, 0.799882736416008, 0.804209806773649, 0.804830093652122, 0.803180758629875, 0.795616642765521, 0.793197067578776, 0.792532136249686, 0.789080341421197, 0.784833811864702, 0.778447448491657, 0.7743830300573, 0.768630880345971, 0.766634703294697, }));
            CpcvLgr = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.411498117848342, 0.457132572096714, 0.502495944088817, 0.528729843327101, 0.536551057964609, 0.537920073904305, 0.537232448956208, 0.533532813206745, 0.532712758506265, 0.532095969075343, 0.531910732660912, 0.539178108922923, 0.543690006656007, 0.550726530871256, 0.554554683012398, 0.555688416417671, 0.5563380549116, 0.554972277148289, 0.549530186925971, 0.544971878927673, 0.539928254250145, 0.533641209586122, 0.525259984018127, 0.521175290720054, 0.520080170478489, 0.517013536690935, 0.514944457341554, 0.512681175534715, 0.511931455002724, 0.51020121259126, 0.510875104915849 }));
            CpcvDgr = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.159456675831785, 0.158847186968264, 0.15794959324886, 0.156632881215597, 0.154451417232457, 0.151809367618464, 0.149334240693051, 0.146846983543965, 0.144556208400857, 0.142200022404779, 0.139991099552011, 0.138027772091681, 0.13616433748157, 0.134005013368616, 0.131630130352989, 0.130234828350867, 0.129067829980162, 0.12788800500697, 0.126780541104336, 0.125796021490433, 0.124974164115422, 0.123693999012719, 0.122081791757216, 0.121048576362888, 0.12019008086918, 0.119725600489455, 0.119177639673096, 0.11839134048733, 0.117945748344395, 0.117727123832619, 0.117877776892178 }));
            // Each coefficient table also holds 31 values.
            p0 = new Spectrum(AutomatchicVisionFactory.Range, new[] { -0.00053463, -0.00056253, -2.941E-05, 0.00013778, 0.00016215, 0.00018378, 0.00016712, 0.00023858, 0.00026351, 0.00020001, 0.00016333, 0.00014927, 0.00019737, 0.00048047, 0.00027124, 0.00041101, 0.00042796, 0.00045552, 0.00053264, 0.00059357, 0.00067476, 0.00067748, 0.00058739, 0.00049913, 0.00046055, 0.00043135, 0.00039953, 0.00035193, 0.00035336, 0.0003613, 0.00037468 });
            p1 = new Spectrum(AutomatchicVisionFactory.Range, new[] { 0.19102, 0.23366, 0.45124, 0.49039, 0.50308, 0.55776, 0.61922, 0.68277, 0.69707, 0.65195, 0.62027, 0.58286, 0.57323, 0.66818, 0.52912, 0.54394, 0.52473, 0.5328, 0.5501, 0.56726, 0.57929, 0.56699, 0.53034, 0.49034, 0.47194, 0.46943, 0.46742, 0.45629, 0.44735, 0.43464, 0.42533 });
            p2 = new Spectrum(AutomatchicVisionFactory.Range, new[] { 0.93376, 0.89382, 0.66364, 0.61105, 0.59331, 0.53508, 0.47085, 0.40019, 0.37759, 0.4171, 0.44506, 0.48152, 0.49104, 0.38865, 0.53278, 0.51368, 0.53357, 0.52557, 0.50702, 0.48734, 0.47377, 0.48724, 0.52455, 0.56673, 0.58622, 0.58769, 0.58989, 0.60274, 0.6124, 0.62474, 0.63377 });
            p3 = new Spectrum(AutomatchicVisionFactory.Range, new[] { -6.6059, -6.655, 1.5935, 3.2871, 3.1403, 4.3276, 5.1318, 6.9273, 7.9179, 6.2547, 6.6772, 4.5511, 3.5906, 10.389, 2.4677, 4.1498, 2.6523, 1.9817, 2.4878, 5.5321, 3.6512, 3.171, 5.2682, 3.9732, 2.7027, 3.0945, 3.3531, 3.1358, 2.25, 1.9493, 1.6753 });
            p4 = new Spectrum(AutomatchicVisionFactory.Range, new[] { -7.6675, -8.0235, 0.72532, 2.6411, 2.5056, 3.8144, 4.7406, 6.8477, 8.0503, 6.2623, 6.7403, 4.3644, 3.2751, 11.043, 2.0767, 4.0789, 2.4077, 1.6582, 2.2629, 5.7796, 3.6574, 3.0614, 5.3933, 3.8674, 2.4194, 2.8811, 3.1798, 2.907, 1.8984, 1.5755, 1.2819 });
            p5 = new Spectrum(AutomatchicVisionFactory.Range, new[] { 14.149, 14.555, -2.4315, -6.0238, -5.7408, -8.2364, -9.9684, -13.86, -16.037, -12.578, -13.474, -8.9766, -6.9306, -21.466, -4.6065, -8.276, -5.1123, -3.696, -4.8027, -11.347, -7.3498, -6.2794, -10.701, -7.8883, -5.1756, -6.025, -6.5805, -6.0931, -4.2022, -3.5778, -3.0095 });

            references = new Dictionary<string, GeometriesBase<R>>(6)
                {
                    {"Leneta Black", LenetaBlack},
                    {"Leneta White", LenetaWhite},
                    {"Tin", Tin},
                    {"CPCVBGE", CpcvBge},
                    {"CPCVLGR", CpcvLgr},
                    {"CPCVDGR", CpcvDgr}
                };

            // Registration is the last step, so the type is complete when it is registered; a
            // false result throws, and because this is a static constructor that exception
            // surfaces to callers as a TypeInitializationException.
            if (!Register<AutomatchicVisionDiffuse8InFactory>(LongName))
            {
                throw new FractalException("Could not register: AutomatchicVision Diffuse/8°In");
            }
        }

        #region Constructors
        /// <summary>
        /// Create(Range) uses T = Range, wrapping the shared range under Geo as the instance's
        /// per-geometry range.
        /// </summary>
        public AutomatchicVisionDiffuse8InFactory() : base(references, Create(Range)) { }

        /// <summary>
        /// Wraps one value of any type in a container with capacity 1 keyed by Geo, e.g.
        /// Create(weights) maps Geo to those weights.
        /// </summary>
        public static AutomatchicVisionDiffuse8In<T> Create<T>(T GeoD8in)
        {
            return new AutomatchicVisionDiffuse8In<T>(new Geometries<T>(1)
                {
                    { Geo, GeoD8in },
                });
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The instrument name stored in the measurement is always LongName, whatever the caller
        /// passes as name or instrumentID.
        /// </summary>
        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                return new Measurement(name, LongName, instrumentID, calibrated, new AutomatchicVisionDiffuse8In<R>(geometries), gloss, info);
            }
            catch (Exception ex)
            {
                // When construction fails and geometries is null, the failure is reported as an
                // ArgumentNullException with the original error kept as inner exception; any other
                // failure is rethrown.
                if (geometries == null) throw new ArgumentNullException("geometries", ex);
                else throw ex;
            }
        }

        /// <summary>
        /// Rejects a source that does not belong to this instrument type, so the typed wrapper only
        /// ever holds this instrument's geometry.
        /// </summary>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is(this)) throw new ArgumentException("source is not an AutomatchicVision Diffuse/8°In");
            return new AutomatchicVisionDiffuse8In<T>(source);
        }

        /// <summary>
        /// Needs the Geo25, Geo45 and Geo110 spectra of the source measurement, each with more than
        /// 3 points; a shorter spectrum fails with ArgumentException.
        /// </summary>
        public static AutomatchicVisionDiffuse8In<R> Convert(AutomatchicVision<R> measurement, double gloss)
        {
            try
            {
                if ((measurement[AutomatchicVisionFactory.Geo25].Range.Count <= 3) || (measurement[AutomatchicVisionFactory.Geo45].Range.Count <= 3) || (measurement[AutomatchicVisionFactory.Geo110].Range.Count <= 3))
                    throw new ArgumentException("measurement must have more than 3 wavelengths", "measurement");
                Spectrum s45 = (Spectrum)measurement[AutomatchicVisionFactory.Geo45];
                Spectrum s110 = (Spectrum)measurement[AutomatchicVisionFactory.Geo110];
                // Second-order polynomial in the 45 and 110 spectra: a constant, two linear terms,
                // two squared terms and one cross term, with p0 to p5 as coefficients.
                Spectrum wylie = (p0 + p1 * s45 + p2 * s110 + p3 * s45 * s45 + p4 * s110 * s110 + p5 * s45 * s110);
                // Averages the polynomial result with the measured 45 spectrum, adds 0.04,
                // converts to R with the given gloss and wraps it under Geo; for example, at a
                // point where s45 is 0.50 and the polynomial gives 0.60, the value is (0.50 +
                // 0.60) / 2 + 0.04 = 0.59.
                return Create((((Spectrum)measurement[AutomatchicVisionFactory.Geo45] + wylie) / 2 + 0.04).R(gloss));
            }
            catch (Exception ex)
            {
                // A null measurement shows up in the try block as another exception; it is
                // replaced here with an ArgumentNullException that keeps that exception as inner.
                if (measurement == null) throw new ArgumentNullException("measurement", ex);
                else throw ex;
            }
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // An AutomatchicVision reading is converted; one of this type is returned as it is;
            // for any other type the as cast yields null.
            return (measurement is AutomatchicVision<R>) ? Convert(measurement as AutomatchicVision<R>, gloss) : (measurement as AutomatchicVisionDiffuse8In<R>);
        }

        public override string ToString()
        {
            return LongName;
        }

        /// <summary>
        /// Used by Decode to read a new instance from the context, using the shared references.
        /// </summary>
        protected AutomatchicVisionDiffuse8InFactory(DecodeContext context) : base(context, references) { }
        #endregion

        #region Serialization
        public static AutomatchicVisionDiffuse8InFactory Decode(DecodeContext context)
        {
            try
            {
                // A negative value means the instance itself follows in the stream; a value of
                // zero or more selects entry i already held by the context.
                int i = context.ReadInt32();
                // The cast throws InvalidCastException if entry i is of another type.
                return (i < 0) ? new AutomatchicVisionDiffuse8InFactory(context) : (AutomatchicVisionDiffuse8InFactory)context[i];
            }
            catch (Exception ex)
            {
                // Null context is reported as ArgumentNullException with the original error as
                // inner; other errors are rethrown.
                if (context == null) throw new ArgumentNullException("context", ex);
                else throw ex;
            }
        }
        #endregion
    }
}
