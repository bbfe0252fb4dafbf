using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Instrument type of the Xrite MA60.
    /// </summary>
    [Serializable]
    public class MA60Factory : SpectrophotometerType
    {
        public const string LongName = "Xrite MA60";

        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = new Range(380, 35, 10);

        /// <summary>
        /// Placeholder geometry specs: the exact ones (spot, flags) are not in the first commit.
        /// The angles follow the sibling MA91 convention (in-going 45 degrees, aspecular angle =
        /// in - out, or in + out at azimuth 180). Geo25, Geo45 and Geo75 equal the MA91 ones because Conversions indexes the MA60 coefficient sets with MA91 geometries; the range is the MA91 one.
        /// </summary>
        public static readonly Geometry Geo15 = new Geometry(45, 30, 0, 12);
        public static readonly Geometry Geo25 = new Geometry(45, 20, 0, 12);
        public static readonly Geometry Geo45 = new Geometry(45, 0, 0, 12);
        public static readonly Geometry Geo75 = new Geometry(45, 30, 180, 12);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo15, Geo25, Geo45, Geo75 });

        /// <summary>
        /// Placeholder: the Wade(2008) weights are not in the first commit; these are the flat
        /// provisional weights of the sibling MA91Factory.
        /// </summary>
        public static readonly MA60<LCHweights> Wade2008 =
            Create(
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1));

        /// <summary>
        /// Placeholder background: the reference panels are not in the first commit, so a flat
        /// 50 % spectrum stands in, as in the sibling MA91Factory.
        /// </summary>
        private static readonly MA60<R> Bogus =
            Create(
                new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()));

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
            return measurement as MA60<R>;
        }

        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        static MA60Factory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<MA60Factory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public MA60Factory()
            : base(references, Create(Range, Range, Range, Range))
        {
        }

        public static MA60<T> Create<T>(T Geo15, T Geo25, T Geo45, T Geo75)
        {
            return new MA60<T>(new Geometries<T>(4)
            {
                { MA60Factory.Geo15, Geo15 },
                { MA60Factory.Geo25, Geo25 },
                { MA60Factory.Geo45, Geo45 },
                { MA60Factory.Geo75, Geo75 },
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                return new MA60Measurement(name, instrumentID, calibrated, new MA60<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an Xrite MA60");

            return new MA60<T>(source);
        }

        public override string ToString()
        {
            return LongName;
        }

        protected MA60Factory(DecodeContext context)
            : base(context, references)
        {
        }

        public static MA60Factory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                return id < 0 ? new MA60Factory(context) : (MA60Factory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }
    }
}
