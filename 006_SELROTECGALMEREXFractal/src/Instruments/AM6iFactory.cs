using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Instrument type of the AM6i.
    /// </summary>
    [Serializable]
    public class AM6iFactory : SpectrophotometerType
    {
        public const string LongName = "AM6i";

        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = new Range(400, 31, 10);

        /// <summary>
        /// Placeholder geometry specs: the exact ones (spot, flags) are not in the first commit.
        /// The angles follow the sibling MA91 convention (in-going 45 degrees, aspecular angle =
        /// in - out, or in + out at azimuth 180). AM6i, BYK-mac i and CALLABEX use the same geometry values and range, so readings move between their typed sets (ConvBykmaciToAM6i, CALLABEXExtensions, BYKmaciExtensions).
        /// </summary>
        public static readonly Geometry GeoMin15 = new Geometry(45, 60, 0, 20);
        public static readonly Geometry GeoPlus15 = new Geometry(45, 30, 0, 20);
        public static readonly Geometry Geo25 = new Geometry(45, 20, 0, 20);
        public static readonly Geometry Geo45 = new Geometry(45, 0, 0, 20);
        public static readonly Geometry Geo75 = new Geometry(45, 30, 180, 20);
        public static readonly Geometry Geo110 = new Geometry(45, 65, 180, 20);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { GeoMin15, GeoPlus15, Geo25, Geo45, Geo75, Geo110 });

        /// <summary>
        /// Placeholder: the Wade(2008) weights are not in the first commit; these are the flat
        /// provisional weights of the sibling MA91Factory.
        /// </summary>
        public static readonly AM6i<LCHweights> Wade2008 =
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
        private static readonly AM6i<R> Bogus =
            Create(
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()));

        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", Wade2008); }
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            return measurement as AM6i<R>;
        }

        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        static AM6iFactory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<AM6iFactory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public AM6iFactory()
            : base(references, Create(Range, Range, Range, Range, Range, Range))
        {
        }

        public static AM6i<T> Create<T>(T GeoMin15, T GeoPlus15, T Geo25, T Geo45, T Geo75, T Geo110)
        {
            return new AM6i<T>(new Geometries<T>(6)
            {
                { AM6iFactory.GeoMin15, GeoMin15 },
                { AM6iFactory.GeoPlus15, GeoPlus15 },
                { AM6iFactory.Geo25, Geo25 },
                { AM6iFactory.Geo45, Geo45 },
                { AM6iFactory.Geo75, Geo75 },
                { AM6iFactory.Geo110, Geo110 },
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                return new AM6iMeasurement(name, instrumentID, calibrated, new AM6i<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an AM6i");

            return new AM6i<T>(source);
        }

        public override string ToString()
        {
            return LongName;
        }

        protected AM6iFactory(DecodeContext context)
            : base(context, references)
        {
        }

        public static AM6iFactory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                return id < 0 ? new AM6iFactory(context) : (AM6iFactory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }
    }
}
