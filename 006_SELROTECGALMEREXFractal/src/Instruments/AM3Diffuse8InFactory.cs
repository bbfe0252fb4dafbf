/*
 * Describes an instrument type that measures at one geometry, Geo. The static constructor builds
 * fixed reference and background spectra once, and Create wraps each value under Geo. A conversion
 * derives this type's reflectance from an AM3 measurement read at Geo25, Geo45 and Geo110, using
 * per-point polynomial coefficient spectra. The static constructor must run in order: Range and
 * Geo first, then the tables, then the name lookup, and registration under LongName last. All
 * instances share the static references dictionary. Decoding either builds a new factory from the
 * stream or returns one already read.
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
    public class AM3Diffuse8InFactory : SpectrophotometerType
    {
        public const string LongName = "AM3 Diffuse/8°In";

        /// <summary>
        /// Maps names to the six stored reference spectra. Both constructors hand it to the base
        /// class, and its keys are the literal names set in the static constructor.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;
        public static readonly Range Range;
        public static readonly Geometry Geo;
        public static readonly ReadOnlyCollection<Geometry> Geometries;
        /// <summary>
        /// Weight set stored under Geo, which Wade returns paired with the key "dEcmc".
        /// </summary>
        public static readonly AM3Diffuse8In<LCHweights> WadeAM3Diffuse8IN;
        public static readonly AM3Diffuse8In<R> LenetaBlack;
        public static readonly AM3Diffuse8In<R> LenetaWhite;
        public static readonly AM3Diffuse8In<R> Tin;

        public static readonly AM3Diffuse8In<R> CpcvBge;
        public static readonly AM3Diffuse8In<R> CpcvLgr;
        public static readonly AM3Diffuse8In<R> CpcvDgr;

        /// <summary>
        /// Coefficient spectra used by Convert, built on AM3Factory.Range rather than this type's
        /// Range. Each one is added to or multiplied with an AM3 spectrum there.
        /// </summary>
        private static readonly Spectrum p0;
        private static readonly Spectrum p1;
        private static readonly Spectrum p2;
        private static readonly Spectrum p3;
        private static readonly Spectrum p4;
        private static readonly Spectrum p5;

        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get
            {
                return new KeyValuePair<string, GeometriesTyped<LCHweights>>("dEcmc", WadeAM3Diffuse8IN);
            }
        }

        public override GeometriesBase<R> Background
        {
            get
            {
                return Tin;
            }
        }

        /// <summary>
        /// Runs once, before the type is first used. An exception here, including the
        /// FractalException from a failed Register, reaches callers as a
        /// TypeInitializationException and leaves the type unusable.
        /// </summary>
        static AM3Diffuse8InFactory()
        {
            // Range and Geo must be set before any Create or R call below, because Create keys on
            // Geo and each table is built on Range. Every table below holds 31 values.
            Range = new Range(400, 31, 10);
            Geo = new Geometry(0, 8, 0, 20, true, false);
            Geometries = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo });

            WadeAM3Diffuse8IN = Create(new LCHweights(1, 1.5, 1, 1));
            // Each fixed table goes through R with the default gloss correction and is then
            // wrapped by Create as a one-entry set under Geo.
            LenetaBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.047568694, 0.047713271, 0.048102983, 0.047981252, 0.048012803, 0.048087788, 0.048054819, 0.04818521, 0.04813068, 0.048109141, 0.048158366, 0.048057524, 0.047873828, 0.047865795, 0.047583549, 0.047611513, 0.047689933, 0.047681664, 0.047478986, 0.047514436, 0.047543756, 0.047439465, 0.047440033, 0.04755491, 0.047683363, 0.047853612, 0.048008959, 0.048370662, 0.048718881, 0.049050039, 0.04943696 }));
            LenetaWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.695864137, 0.746404586, 0.784546213, 0.78417987, 0.805535583, 0.838947186, 0.836529871, 0.843853999, 0.838199117, 0.84827629, 0.869638274, 0.870834606, 0.86406657, 0.8646056, 0.863216702, 0.862108624, 0.864908888, 0.858672451, 0.860162832, 0.864306832, 0.868066218, 0.871885242, 0.873412511, 0.880093919, 0.887832887, 0.896892075, 0.904367516, 0.903963762, 0.903674509, 0.904117324, 0.906963132 }));
            Tin = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.452174412, 0.724664242, 0.807235125, 0.837420498, 0.840592031, 0.847849092, 0.834857994, 0.830171086, 0.818680666, 0.819496153, 0.826183534, 0.820516138, 0.804456011, 0.798365403, 0.791692103, 0.786484648, 0.78591346, 0.774845928, 0.771953065, 0.766810927, 0.760405001, 0.762484917, 0.752381879, 0.743008507, 0.7352156, 0.732782333, 0.732269574, 0.724887773, 0.718484944, 0.711596075, 0.705587904 }));
            CpcvBge = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.360241283782806, 0.415568387651425, 0.440168270993712, 0.446487640235332, 0.454827680279963, 0.464487882229555, 0.4756922886563, 0.494145677664149, 0.516863505679789, 0.539505018014432, 0.571048588369259, 0.601160174826977, 0.638419769452157, 0.676612330282182, 0.721260657247552, 0.755588565480142, 0.780394499364417, 0.795163424972985, 0.804924091611456, 0.80958169467344, 0.807755156211276, 0.812749712060986, 0.804575076225794, 0.800519236529413, 0.795350289451172, 0.791540682067435, 0.787748306458078, 0.781485630614091, 0.77549501739927, 0.77070127495002, 0.764655123377124 }));
            CpcvLgr = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.386184005890771, 0.469225175823279, 0.508861309334389, 0.523014419345847, 0.530022718014712, 0.534609258307743, 0.530150650084615, 0.529539209173621, 0.526392428421285, 0.525744629808015, 0.5308733894866, 0.534124766482582, 0.538969092424236, 0.545734894938351, 0.553318746644954, 0.553268797414407, 0.552610383633856, 0.550619666094938, 0.545486331835976, 0.540840414251286, 0.536069402747739, 0.531570604920674, 0.519318342417512, 0.517018000407524, 0.514170122732701, 0.510728275970904, 0.507793810358849, 0.505854120059467, 0.503768469903175, 0.503381631080298, 0.502674820455661 }));
            CpcvDgr = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.155078906891139, 0.159898191298379, 0.157934762102266, 0.154028358893563, 0.151801602734094, 0.149084941113009, 0.146048181148445, 0.144058048114268, 0.140942944252847, 0.138765362441976, 0.137414999752444, 0.135399432397426, 0.133212932535326, 0.131788529739247, 0.130918988373757, 0.128988765042455, 0.127057425680631, 0.126006845418315, 0.124366946574317, 0.124351449098957, 0.123660917161799, 0.122942089232508, 0.119359080941136, 0.119044151977941, 0.118700496803668, 0.117914234816274, 0.117299949037874, 0.116119690971533, 0.115307746858506, 0.114664863957046, 0.114104287010645 }));

            p0 = new Spectrum(AM3Factory.Range, new[] { -0.00053463, -0.00056253, -2.941E-05, 0.00013778, 0.00016215, 0.00018378, 0.00016712, 0.00023858, 0.00026351, 0.00020001, 0.00016333, 0.00014927, 0.00019737, 0.00048047, 0.00027124, 0.00041101, 0.00042796, 0.00045552, 0.00053264, 0.00059357, 0.00067476, 0.00067748, 0.00058739, 0.00049913, 0.00046055, 0.00043135, 0.00039953, 0.00035193, 0.00035336, 0.0003613, 0.00037468 });
            p1 = new Spectrum(AM3Factory.Range, new[] { 0.19102, 0.23366, 0.45124, 0.49039, 0.50308, 0.55776, 0.61922, 0.68277, 0.69707, 0.65195, 0.62027, 0.58286, 0.57323, 0.66818, 0.52912, 0.54394, 0.52473, 0.5328, 0.5501, 0.56726, 0.57929, 0.56699, 0.53034, 0.49034, 0.47194, 0.46943, 0.46742, 0.45629, 0.44735, 0.43464, 0.42533 });
            p2 = new Spectrum(AM3Factory.Range, new[] { 0.93376, 0.89382, 0.66364, 0.61105, 0.59331, 0.53508, 0.47085, 0.40019, 0.37759, 0.4171, 0.44506, 0.48152, 0.49104, 0.38865, 0.53278, 0.51368, 0.53357, 0.52557, 0.50702, 0.48734, 0.47377, 0.48724, 0.52455, 0.56673, 0.58622, 0.58769, 0.58989, 0.60274, 0.6124, 0.62474, 0.63377 });
            p3 = new Spectrum(AM3Factory.Range, new[] { -6.6059, -6.655, 1.5935, 3.2871, 3.1403, 4.3276, 5.1318, 6.9273, 7.9179, 6.2547, 6.6772, 4.5511, 3.5906, 10.389, 2.4677, 4.1498, 2.6523, 1.9817, 2.4878, 5.5321, 3.6512, 3.171, 5.2682, 3.9732, 2.7027, 3.0945, 3.3531, 3.1358, 2.25, 1.9493, 1.6753 });
            p4 = new Spectrum(AM3Factory.Range, new[] { -7.6675, -8.0235, 0.72532, 2.6411, 2.5056, 3.8144, 4.7406, 6.8477, 8.0503, 6.2623, 6.7403, 4.3644, 3.2751, 11.043, 2.0767, 4.0789, 2.4077, 1.6582, 2.2629, 5.7796, 3.6574, 3.0614, 5.3933, 3.8674, 2.4194, 2.8811, 3.1798, 2.907, 1.8984, 1.5755, 1.2819 });
            p5 = new Spectrum(AM3Factory.Range, new[] { 14.149, 14.555, -2.4315, -6.0238, -5.7408, -8.2364, -9.9684, -13.86, -16.037, -12.578, -13.474, -8.9766, -6.9306, -21.466, -4.6065, -8.276, -5.1123, -3.696, -4.8027, -11.347, -7.3498, -6.2794, -10.701, -7.8883, -5.1756, -6.025, -6.5805, -6.0931, -4.2022, -3.5778, -3.0095 });

            // Built only after every table is assigned, so no entry refers to an unset field.
            references = new Dictionary<string, GeometriesBase<R>>(3) {
                { "Leneta Black", LenetaBlack},
                { "Leneta White", LenetaWhite},
                { "Tin", Tin},
                { "CPCVBGE", CpcvBge},
                { "CPCVLGR", CpcvLgr},
                { "CPCVDGR", CpcvDgr},
            };

            // register the Diffuse/8°In as an instrument type
            if (!Register<AM3Diffuse8InFactory>(LongName))
                throw new FractalException("Could not register: AM3 Diffuse/8°In");
        }

        /// <summary>
        /// Passes the shared references and a new one-entry set that maps Geo to Range itself.
        /// </summary>
        public AM3Diffuse8InFactory()
            : base(references, Create(Range))
        {
            // nothing to do
        }

        /// <summary>
        /// Wraps one value in a one-entry geometry set keyed by Geo. It is used for the weights,
        /// each reference table and the instance constructor's Range.
        /// </summary>
        public static AM3Diffuse8In<T> Create<T>(T GeoD8in)
        {
            return new AM3Diffuse8In<T>(new Geometries<T>(1) { { Geo, GeoD8in } });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                // Wraps the given geometries in an AM3Diffuse8In<R> and tags the measurement with
                // LongName as its type name.
                return new Measurement(name, LongName, instrumentID, calibrated, new AM3Diffuse8In<R>(geometries), gloss, info);
            }
            catch (Exception ex)
            {
                // Any failure while geometries is null is rethrown as an ArgumentNullException,
                // with the original as its inner exception. Other failures propagate unchanged.
                if (geometries == null)
                    throw new ArgumentNullException("geometries", ex);
                throw ex;
            }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // Rejects a source that fails the Is<Range> check against this factory, before
            // wrapping it.
            if (!source.Is<Range>(this)) throw new ArgumentException("source is not an AM3 Diffuse/8°In");
            return new AM3Diffuse8In<T>(source);
        }

        // Convert AM3[45deg]+AM3[110deg] into AM3 Diffuse8In
        public static AM3Diffuse8In<R> Convert(AM3<R> measurement, double gloss)
        {
            try
            {
                // Geo25 is checked as well, although only Geo45 and Geo110 feed the formula. If
                // any of the three has 3 or fewer points, the call fails.
                if (measurement[AM3Factory.Geo25].Range.Count <= 3
                 || measurement[AM3Factory.Geo45].Range.Count <= 3
                 || measurement[AM3Factory.Geo110].Range.Count <= 3)
                {
                    throw new ArgumentException("measurement must have more than 3 wavelengths", "measurement");
                }

                var R45 = (Spectrum)measurement[AM3Factory.Geo45];
                var R110 = (Spectrum)measurement[AM3Factory.Geo110];

                // Quadratic in the two spectra, A = p0 + p1·R45 + p2·R110 + p3·R45² + p4·R110² +
                // p5·R45·R110, combined with the Spectrum operators.
                var A = p0 + p1 * R45 + p2 * R110 + p3 * R45 * R45 + p4 * R110 * R110 + p5 * R45 * R110;

                // Averages A with the Geo45 spectrum and adds 0.04. For example, where R45 is 0.5
                // and A is 0.53, b is (0.5 + 0.53) / 2 + 0.04 = 0.555.
                var b = ((Spectrum)measurement[AM3Factory.Geo45] + A) / 2d + 0.04;

                // Applies the gloss through b.R, then wraps the result under Geo.
                return Create(b.R(gloss));
            }
            catch (Exception ex)
            {
                // A null measurement fails at the first indexer and is reported as an
                // ArgumentNullException carrying that failure.
                if (measurement == null)
                    throw new ArgumentNullException("measurement", ex);
                throw ex;
            }
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // AM3 input goes through the static conversion. Any other input is returned through an
            // as-cast, which gives the input itself when it is already an AM3Diffuse8In<R> and
            // null for any other type.
            if (measurement is AM3<R>)
                return Convert(measurement as AM3<R>, gloss);
            else
                return measurement as AM3Diffuse8In<R>;
        }

        public override string ToString()
        {
            return LongName;
        }


        /// <summary>
        /// Decode path: the base class reads its state from the context, and this type adds no
        /// fields of its own.
        /// </summary>
        protected AM3Diffuse8InFactory(DecodeContext context)
            : base(context, references)
        {
            // no special fields to decode
        }

        public static AM3Diffuse8InFactory Decode(DecodeContext context)
        {
            try
            {
                // A negative marker means a new factory follows in the stream. Any other value is
                // the index of an object the context already holds, which is cast back to this
                // type.
                var index = context.ReadInt32();
                if (index < 0)
                {
                    var res = new AM3Diffuse8InFactory(context);
                    return res;
                }
                else
                {
                    return (AM3Diffuse8InFactory)context[index];
                }
            }
            catch (Exception ex)
            {
                // A null context surfaces as an ArgumentNullException wrapping the original
                // failure.
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                throw ex;
            }
        }
    }
}
