/*
 * Describes the CALLABEX instrument type with the range and six geometries of AM6iFactory, a Wade
 * weight set, a background, and builders for typed sets and measurements. First the static field
 * initializers run in textual order; then the static constructor creates the shared references
 * dictionary and registers the type under LongName. Every instance passes that dictionary to the
 * base class. Create sets the geometry order that the typed sets keep. CreateMeasurement and
 * ReCreate wrap sets in CALLABEX<T>, which rejects any other geometry set. Decode either reads a
 * new instance or returns one already decoded, depending on the id it reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Instrument type of the CALLABEX.
    /// </summary>
    [Serializable]
    public class CALLABEXFactory : SpectrophotometerType
    {
        public const string LongName = "CALLABEX";

        /// <summary>
        /// A single dictionary shared by all CALLABEXFactory instances, whether constructed
        /// directly or decoded.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        /// <summary>
        /// AM6i, BYK-mac i and CALLABEX use the same geometries and range (AM6iFactory, where the
        /// placeholder specs are described), so readings move between their typed sets
        /// (ConvBykmaciToAM6i, CALLABEXExtensions, BYKmaciExtensions).
        /// </summary>
        public static readonly Range Range = AM6iFactory.Range;
        /// <summary>
        /// Keep these above Wade2008 and Bogus: static initializers run top to bottom, and Create
        /// reads these fields.
        /// </summary>
        public static readonly Geometry GeoMin15 = AM6iFactory.GeoMin15;
        public static readonly Geometry GeoPlus15 = AM6iFactory.GeoPlus15;
        public static readonly Geometry Geo25 = AM6iFactory.Geo25;
        public static readonly Geometry Geo45 = AM6iFactory.Geo45;
        public static readonly Geometry Geo75 = AM6iFactory.Geo75;
        public static readonly Geometry Geo110 = AM6iFactory.Geo110;
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { GeoMin15, GeoPlus15, Geo25, Geo45, Geo75, Geo110 });

        /// <summary>
        /// Placeholder: the Wade(2008) weights are not in the first commit; these are the flat
        /// provisional weights of the sibling MA91Factory.
        /// </summary>
        public static readonly CALLABEX<LCHweights> Wade2008 =
            Create(
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1));

        /// <summary>
        /// Placeholder background: the reference panels are not in the first commit, so a flat
        /// 50 % spectrum stands in, as in the sibling MA91Factory.
        /// </summary>
        private static readonly CALLABEX<R> Bogus =
            Create(
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()));

        /// <summary>
        /// Returns the shared static Range, the same object for every instance.
        /// </summary>
        public override Range GetRange()
        {
            return Range;
        }

        /// <summary>
        /// The pair is rebuilt on each get, with the fixed label "Wade(2008)" and the shared
        /// Wade2008 set.
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", Wade2008); }
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // No conversion takes place: a CALLABEX<R> input comes back as is, any other type
            // gives null, and gloss is ignored.
            return measurement as CALLABEX<R>;
        }

        public override GeometriesBase<R> Background
        {
            // The same instance is returned on every call, so callers share one background object.
            get { return Bogus; }
        }

        static CALLABEXFactory()
        {
            // Runs only after all static fields above are set. A failed registration throws, which
            // aborts type initialization, so later uses of the type fail as well.
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<CALLABEXFactory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        /// <summary>
        /// Every geometry in the base's typed set maps to the same Range object.
        /// </summary>
        public CALLABEXFactory()
            : base(references, Create(Range, Range, Range, Range, Range, Range))
        {
        }

        /// <summary>
        /// Class-qualified names are needed because the parameters hide the static fields.
        /// Arguments pair with geometries by position: the first goes to GeoMin15 and the last to
        /// Geo110.
        /// </summary>
        public static CALLABEX<T> Create<T>(T GeoMin15, T GeoPlus15, T Geo25, T Geo45, T Geo75, T Geo110)
        {
            return new CALLABEX<T>(new Geometries<T>(6)
            {
                { CALLABEXFactory.GeoMin15, GeoMin15 },
                { CALLABEXFactory.GeoPlus15, GeoPlus15 },
                { CALLABEXFactory.Geo25, Geo25 },
                { CALLABEXFactory.Geo45, Geo45 },
                { CALLABEXFactory.Geo75, Geo75 },
                { CALLABEXFactory.Geo110, Geo110 },
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                // The CALLABEX<R> constructor throws ArgumentException for a mismatched set. If
                // geometries is null, the resulting failure is rethrown as ArgumentNullException.
                return new CALLABEXMeasurement(name, instrumentID, calibrated, new CALLABEX<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // This check against the factory comes before the CALLABEX<T> constructor repeats its
            // own geometry check.
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an CALLABEX");

            return new CALLABEX<T>(source);
        }

        public override string ToString()
        {
            return LongName;
        }

        protected CALLABEXFactory(DecodeContext context)
            : base(context, references)
        {
        }

        public static CALLABEXFactory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                // A negative id means the factory's data follows in the stream. Otherwise the id
                // names an object already decoded, and casting it to CALLABEXFactory fails if it
                // is another type. A null context fails at ReadInt32 and becomes
                // ArgumentNullException.
                return id < 0 ? new CALLABEXFactory(context) : (CALLABEXFactory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }
    }
}
