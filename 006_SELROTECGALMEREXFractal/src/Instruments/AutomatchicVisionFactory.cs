using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Instrument type of the AutomatchicVision.
    /// </summary>
    [Serializable]
    public class AutomatchicVisionFactory : SpectrophotometerType
    {
        public const string LongName = "AutomatchicVision";

        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = new Range(400, 31, 10);

        /// <summary>
        /// Placeholder geometry specs: the exact ones (spot, flags) are not in the first commit.
        /// The angles follow the sibling MA91 convention (in-going 45 degrees, aspecular angle =
        /// in - out, or in + out at azimuth 180). The range has 31 points because the p0..p5 spectra of Conversions.ToAM6i(AutomatchicVision) cover it.
        /// </summary>
        public static readonly Geometry Geo25 = new Geometry(45, 20, 0, 20);
        public static readonly Geometry Geo45 = new Geometry(45, 0, 0, 20);
        public static readonly Geometry Geo110 = new Geometry(45, 65, 180, 20);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo25, Geo45, Geo110 });

        /// <summary>
        /// Placeholder: the Wade(2008) weights are not in the first commit; these are the flat
        /// provisional weights of the sibling MA91Factory.
        /// </summary>
        public static readonly AutomatchicVision<LCHweights> Wade2008 =
            Create(
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1));

        /// <summary>
        /// Placeholder background: the reference panels are not in the first commit, so a flat
        /// 50 % spectrum stands in, as in the sibling MA91Factory.
        /// </summary>
        private static readonly AutomatchicVision<R> Bogus =
            Create(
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
            return measurement as AutomatchicVision<R>;
        }

        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        static AutomatchicVisionFactory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<AutomatchicVisionFactory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public AutomatchicVisionFactory()
            : base(references, Create(Range, Range, Range))
        {
        }

        public static AutomatchicVision<T> Create<T>(T Geo25, T Geo45, T Geo110)
        {
            return new AutomatchicVision<T>(new Geometries<T>(3)
            {
                { AutomatchicVisionFactory.Geo25, Geo25 },
                { AutomatchicVisionFactory.Geo45, Geo45 },
                { AutomatchicVisionFactory.Geo110, Geo110 },
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                return new AutomatchicVisionMeasurement(name, instrumentID, calibrated, new AutomatchicVision<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an AutomatchicVision");

            return new AutomatchicVision<T>(source);
        }

        public override string ToString()
        {
            return LongName;
        }

        protected AutomatchicVisionFactory(DecodeContext context)
            : base(context, references)
        {
        }

        public static AutomatchicVisionFactory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                return id < 0 ? new AutomatchicVisionFactory(context) : (AutomatchicVisionFactory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }
    }
}
