/*
 * Describes one spectrophotometer type that has a single geometry, a fixed range, named reference
 * reflectance spectra, colour-difference weights and the Tin spectrum as background. Static field
 * initializers build every spectrum through Create, and the static constructor then collects the
 * references by name and registers the factory under LongName, so registration happens the first
 * time the type is used. Instances wrap geometry data in AM6iDiffuse8In containers, either for
 * measurements or for re-typing existing data. AM6i measurements are turned into this type by
 * averaging two of their geometries. Decode handles both new instances and back-references read
 * from a DecodeContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments {
    [Serializable]
    public class AM6iDiffuse8InFactory : SpectrophotometerType {
        /// <summary>
        /// Used as the registration key, as the instrument name stored in each Measurement, as the
        /// ToString result and in the ReCreate error message.
        /// </summary>
        public const string LongName = "AM6i Diffuse/8\u00b0In";

        /// <summary>
        /// Built in the static constructor after all spectrum fields exist, and passed unchanged to
        /// both instance constructors, so every instance shares the same dictionary.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;
        /// <summary>
        /// Static field initializers run in textual order, so Range and Geo must stay above every
        /// field that calls Create, or those calls would see them unset.
        /// </summary>
        public static readonly Range Range = new Range(400, 31, 10, false);
        public static readonly Geometry Geo = new Geometry(0, 8, 0, 20, true, false);
        /// <summary>
        /// Lists exactly one geometry, and it is the same Geo key that Create uses for every
        /// container.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

        public override Range GetRange() {
            return Range;
        }

        /// <summary>
        /// Pairs the weight set with the metric name "dEcmc", and the pair is rebuilt on each read.
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("dEcmc", WadeAM6iDiffuse8IN); }
        }

        public override GeometriesBase<R> Background {
            get { return Tin; }
        }

        /// <summary>
        /// Uses the same single-geometry container as the reflectance references, but holds
        /// LCHweights instead of a spectrum.
        /// </summary>
        public static readonly AM6iDiffuse8In<LCHweights> WadeAM6iDiffuse8IN = Create<LCHweights>(new LCHweights(1, 1.5, 1, 1));
        /// <summary>
        /// Each reference spectrum below holds 31 values and is built with the default gloss
        /// correction and the shared Range.
        /// </summary>
        public static readonly AM6iDiffuse8In<R> LenetaBlack = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.047636034, 0.047621879, 0.047598424, 0.047622119, 0.04764551, 0.047685019, 0.047698651, 0.047730769, 0.047790181, 0.047810194, 0.047776314, 0.047663176, 0.047607811, 0.047489316, 0.047356405, 0.047221692, 0.047206156, 0.047157735, 0.047039798, 0.046973061, 0.046911141, 0.046889148, 0.046956684, 0.047117472, 0.047302964, 0.047491153, 0.047725389, 0.048030908, 0.048367441, 0.048779224, 0.049206835 }));
        public static readonly AM6iDiffuse8In<R> LenetaWhite = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.704357719, 0.73870917, 0.762457403, 0.781129506, 0.798200811, 0.813590317, 0.825857773, 0.835079536, 0.841606267, 0.846934191, 0.852031619, 0.8569686, 0.861518135, 0.865658353, 0.867367007, 0.867342517, 0.86553992, 0.865100441, 0.866286939, 0.869044889, 0.870935071, 0.873198954, 0.877810936, 0.884820633, 0.892371254, 0.89858106, 0.903452911, 0.905542908, 0.907312737, 0.909066455, 0.911265475 }));
        public static readonly AM6iDiffuse8In<R> Tin = Create<R>(new R(R.DefaultGlossCorrection, Range, new double[] { 0.472109687, 0.697903786, 0.817891146, 0.853605347, 0.855450821, 0.850158285, 0.845676079, 0.840718231, 0.83517966, 0.829547106, 0.824434001, 0.819404411, 0.81417113, 0.808993645, 0.802846502, 0.79733771, 0.791682777, 0.786124191, 0.780598704, 0.774709549, 0.769218775, 0.763574524, 0.757446543, 0.751208013, 0.745121409, 0.739572538, 0.733988673, 0.728148181, 0.722041041, 0.715930049, 0.71015536 }));

        public static readonly AM6iDiffuse8In<R> HteBlack = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.075265025, 0.08437916875, 0.08887711, 0.09020336875, 0.09055902, 0.09070483125, 0.09079960875, 0.09081753, 0.09071161125, 0.0905830225, 0.09055550125, 0.090370325, 0.09014689, 0.08961879375, 0.08899537, 0.08808525125, 0.08688134, 0.0858268925, 0.08498290875, 0.084391145, 0.0837550075, 0.0832566675, 0.08293548125, 0.08285684, 0.0828536025, 0.08324612625, 0.08358702125, 0.0837790075, 0.08389538375, 0.0835268325, 0.08318041 }));
        public static readonly AM6iDiffuse8In<R> HteWhite = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.44347017375, 0.64856924875, 0.75973081625, 0.791016235, 0.7922511, 0.78854227125, 0.7853249825, 0.78088933875, 0.77528759, 0.770223045, 0.76625187875, 0.7618983475, 0.7571628475, 0.75231602625, 0.7475066175, 0.74273467, 0.73795802, 0.733456125, 0.72873491375, 0.72432541875, 0.71972372, 0.71502960125, 0.7104340625, 0.7055187325, 0.70070048375, 0.6966233925, 0.6925311275, 0.68821914625, 0.68362313625, 0.67895881125, 0.674620255 }));

        public static readonly AM6iDiffuse8In<R> BykoBlack = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.0470093425, 0.04701373, 0.0469423475, 0.04685724125, 0.046811935, 0.04680081875, 0.04675903, 0.04670636875, 0.0466746825, 0.0466406275, 0.04662473875, 0.04652857625, 0.04648097125, 0.0464748425, 0.0464374625, 0.04641996, 0.04632151, 0.04628173375, 0.0462088625, 0.04613124125, 0.04602279875, 0.04595519875, 0.04587802375, 0.04577938875, 0.04567767625, 0.04564148125, 0.0455877425, 0.0455175975, 0.04544224, 0.0454429925, 0.045446545 }));
        public static readonly AM6iDiffuse8In<R> BykoWhite = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.70364938625, 0.73069582125, 0.7531183625, 0.77123703125, 0.788657455, 0.80567568875, 0.81966855, 0.83053852125, 0.83815419375, 0.84532923875, 0.85295007875, 0.858897705, 0.862510195, 0.865334015, 0.86737193, 0.8664827825, 0.86262951875, 0.8607975775, 0.86456664, 0.8709020225, 0.8739594275, 0.87639768625, 0.87994502125, 0.88631870375, 0.893428315, 0.90130291125, 0.90727162375, 0.908958605, 0.91013957, 0.91017523875, 0.910651875 }));

        public static readonly AM6iDiffuse8In<R> CoilBlack = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.042860233, 0.042897968, 0.042928503, 0.042944031, 0.042960506, 0.042987236, 0.04301898, 0.043046981, 0.043057328, 0.043096118, 0.043130229, 0.043168655, 0.043196403, 0.043217469, 0.043260423, 0.043293241, 0.043323159, 0.043368508, 0.0433967, 0.043446204, 0.043492204, 0.043518208, 0.043560166, 0.043608174, 0.043661291, 0.04371343, 0.043766979, 0.043799233, 0.043809058, 0.043841698, 0.043885331 }));
        public static readonly AM6iDiffuse8In<R> CoilWhite = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.480197173, 0.683107019, 0.851087904, 0.906832351, 0.915497359, 0.9154558, 0.914447023, 0.911608888, 0.907833003, 0.904899178, 0.900980843, 0.897546779, 0.894102336, 0.890764314, 0.887041178, 0.883419866, 0.879591276, 0.875796338, 0.872069368, 0.868611775, 0.864744454, 0.86061762, 0.855838878, 0.851529856, 0.847483444, 0.843333703, 0.839244641, 0.835001518, 0.830232344, 0.8250313, 0.819905023 }));

        public static readonly AM6iDiffuse8In<R> CpcvBge = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.3516096175, 0.41439372125, 0.43768616625, 0.44509831, 0.45152595, 0.4600679725, 0.473212985, 0.49036324125, 0.513285805, 0.53898145625, 0.56608365375, 0.596897365, 0.633966955, 0.67337162, 0.7130020525, 0.745654765, 0.76901703875, 0.7854107675, 0.7932467, 0.79704936, 0.79674549875, 0.79514081125, 0.7920084575, 0.78836151875, 0.78478871375, 0.7802091525, 0.77540699, 0.77017707, 0.7648153675, 0.75990008375, 0.75534163375 }));
        public static readonly AM6iDiffuse8In<R> CpcvLgr = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.380003425, 0.47461010125, 0.51313398875, 0.5250634325, 0.53000312, 0.5339135375, 0.53366496875, 0.53137055875, 0.52921131125, 0.52935604625, 0.5315731375, 0.53631735875, 0.54269042625, 0.54888115, 0.55345388125, 0.55466903125, 0.553403005, 0.5508044475, 0.5466368525, 0.541528025, 0.535306825, 0.52913168625, 0.523539275, 0.51922088375, 0.51521450125, 0.5120016, 0.5097478425, 0.50869763875, 0.50759080875, 0.5068662525, 0.5063696775 }));
        public static readonly AM6iDiffuse8In<R> CpcvDgr = Create<R>(new R(R.DefaultGlossCorrection, Range, new Double[] { 0.15340602125, 0.15749637125, 0.15658643375, 0.1539431075, 0.15135334125, 0.1488925575, 0.14649596625, 0.14394208, 0.14138103, 0.1391602075, 0.13710677625, 0.1351438975, 0.13292678, 0.13119307375, 0.12931105125, 0.12766908, 0.12615695375, 0.1246855475, 0.12349823375, 0.122563145, 0.12158681625, 0.12029930375, 0.11888735125, 0.11787824375, 0.11694780375, 0.1163501875, 0.115740225, 0.11511434625, 0.11442659875, 0.11368511, 0.11296983375 }));

        /// <summary>
        /// Runs once, after all static field initializers. If Register returns false, the exception
        /// escapes the type initializer, so the first use of the type fails.
        /// </summary>
        static AM6iDiffuse8InFactory() {
            references = new Dictionary<string, GeometriesBase<R>> {
                { "Leneta Black", LenetaBlack }, 
                { "Leneta White", LenetaWhite }, 
                { "Tin", Tin }, 
                { "HTE Black", HteBlack }, 
                { "HTE White", HteWhite }, 
                { "Byko Black", BykoBlack }, 
                { "Byko White", BykoWhite }, 
                { "Coil Black", CoilBlack }, 
                { "Coil White", CoilWhite }, 
                { "CPCVBGE", CpcvBge }, 
                { "CPCVLGR", CpcvLgr }, 
                { "CPCVDGR", CpcvDgr }, 
            };
            if(!Register<AM6iDiffuse8InFactory>(LongName))
                throw new FractalException("Could not register: "+LongName);
        }

        /// <summary>
        /// Hands the shared reference dictionary and a one-geometry container holding Range to the
        /// base type.
        /// </summary>
        public AM6iDiffuse8InFactory()
            : base(references, Create<Range>(Range)) {
        }

        /// <summary>
        /// Wraps a single value under Geo, so each container this factory builds has exactly one
        /// entry.
        /// </summary>
        public static AM6iDiffuse8In<T> Create<T>(T GeoD8in) {
            return new AM6iDiffuse8In<T>(new Geometries<T>(1) { { Geo, GeoD8in } });
        }

        /// <summary>
        /// Wraps the supplied geometries in this instrument's container and labels the measurement
        /// with LongName. If that fails and geometries is null, the failure is reported as
        /// ArgumentNullException with the original as inner exception. Any other failure is
        /// rethrown as it is.
        /// </summary>
        public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null) {
            try {
                return new Data.Measurement(name, AM6iDiffuse8InFactory.LongName, instrumentID, calibrated, new AM6iDiffuse8In<R>(geometries), gloss, info);
            } catch (Exception e) {
                if (geometries == null) {
                    throw new ArgumentNullException("geometries", e);
                }
                throw e;
            }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source) {
            // Rejects data that does not match this factory's geometry layout before re-typing it
            // as AM6iDiffuse8In.
            if (!source.Is<Range>(this)) {
                throw new ArgumentException("source is not an AM6i Diffuse/8\u00b0In");
            }
            return new AM6iDiffuse8In<T>(source);
        }

        /// <summary>
        /// Adds the Geo45 and Geo75 spectra, halves the sum, adds 0.04, then converts the result
        /// with the given gloss. If the operators act per value, 0.30 and 0.50 give 0.40, then 0.44
        /// before R(gloss). A null measurement surfaces as ArgumentNullException, and other
        /// failures are rethrown.
        /// </summary>
        public static AM6iDiffuse8In<R> Convert(AM6i<R> measurement, double gloss) {
            try {
                return Create((((Spectrum)measurement[AM6iFactory.Geo45] + (Spectrum)measurement[AM6iFactory.Geo75]) / 2 + 0.04).R(gloss));
            } catch (Exception e) {
                if (measurement == null) {
                    throw new ArgumentNullException("measurement", e);
                }
                throw e;
            }
        }
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss) {
            // An AM6i input is converted. Any other input is returned cast to AM6iDiffuse8In,
            // which gives null when it is neither type, and gloss is then ignored.
            return (measurement as AM6i<R>) != null ? Convert(measurement as AM6i<R>, gloss) : measurement as AM6iDiffuse8In<R>;
        }

        public override string ToString() {
            return AM6iDiffuse8InFactory.LongName;
        }

        /// <summary>
        /// Reads instance state from the context after Decode has already consumed the reference
        /// marker, and reuses the static references.
        /// </summary>
        protected AM6iDiffuse8InFactory(DecodeContext context)
            : base(context, references) {
        }

        public static new AM6iDiffuse8InFactory Decode(DecodeContext context) {
            try {
                // A negative marker means a new instance follows in the stream. Any other value
                // indexes an object already held by the context, and the cast throws if that
                // object is a different type.
                var refType = context.ReadInt32();
                return refType < 0 ? new AM6iDiffuse8InFactory(context) : (AM6iDiffuse8InFactory)context[refType];
            } catch (Exception e) {
                // A null context fails at ReadInt32 and is reported as ArgumentNullException
                // wrapping that failure. Errors from reading or casting are rethrown.
                if (context == null) {
                    throw new ArgumentNullException("context", e);
                }
                throw e;
            }
        }
    }
}
