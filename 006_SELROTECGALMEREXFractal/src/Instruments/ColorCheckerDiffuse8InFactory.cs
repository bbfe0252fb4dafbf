using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Instrument type of the ColorChecker Diffuse/8\u00b0In geometry.
    /// </summary>
    [Serializable]
    public class ColorCheckerDiffuse8InFactory : SpectrophotometerType
    {
        public const string LongName = "ColorChecker Diffuse/8\u00b0In";

        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = ColorCheckerFactory.Range;

        /// <summary>
        /// Placeholder geometry spec (spot, flags): the exact one is not in the first commit; this
        /// is the Diffuse/8 form of the sibling Diffuse/8 factories.
        /// </summary>
        public static readonly Geometry Geo = new Geometry(0, 8, 0, 20, true, false);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

        public static readonly ColorCheckerDiffuse8In<LCHweights> WadeColorCheckerDiffuse8In = Create(LCHweights.Paint);

        /// <summary>
        /// Placeholder background: the reference panels are not in the first commit, so a flat
        /// 50 % spectrum stands in, as in the sibling MA91Factory.
        /// </summary>
        private static readonly ColorCheckerDiffuse8In<R> Bogus = Create(new R(0, Range, Enumerable.Repeat(0.5, 16).ToArray()));

        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("dEcmc", WadeColorCheckerDiffuse8In); }
        }

        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        static ColorCheckerDiffuse8InFactory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<ColorCheckerDiffuse8InFactory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public ColorCheckerDiffuse8InFactory()
            : base(references, Create(Range))
        {
        }

        public static ColorCheckerDiffuse8In<T> Create<T>(T GeoD8)
        {
            return new ColorCheckerDiffuse8In<T>(new Geometries<T>(1) { { Geo, GeoD8 } });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                return new Measurement(name, LongName, instrumentID, calibrated, new ColorCheckerDiffuse8In<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an " + LongName);

            return new ColorCheckerDiffuse8In<T>(source);
        }

        /// <summary>
        /// Placeholder formula: the ColorChecker conversion is not in the first commit. It follows
        /// the sibling AM3 Diffuse/8In conversion (same 25/45/110 geometries): the spectra go onto
        /// the AM3 range, AM3Diffuse8InFactory estimates the 75-degree reading and forms
        /// (R45 + estimate) / 2 + 0.04, and the result returns to the ColorChecker range.
        /// </summary>
        public static ColorCheckerDiffuse8In<R> Convert(ColorChecker<R> measurement, double gloss)
        {
            try
            {
                var am3 = AM3Factory.Create(
                    measurement[ColorCheckerFactory.Geo25].GetRanged(AM3Factory.Range),
                    measurement[ColorCheckerFactory.Geo45].GetRanged(AM3Factory.Range),
                    measurement[ColorCheckerFactory.Geo110].GetRanged(AM3Factory.Range));
                return Create(AM3Diffuse8InFactory.Convert(am3, gloss)[AM3Diffuse8InFactory.Geo].GetRanged(Range));
            }
            catch (Exception e) { throw (measurement == null) ? new ArgumentNullException("measurement", e) : e; }
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            return measurement is ColorChecker<R> ? Convert((ColorChecker<R>)measurement, gloss) : measurement as ColorCheckerDiffuse8In<R>;
        }

        public override string ToString()
        {
            return LongName;
        }

        protected ColorCheckerDiffuse8InFactory(DecodeContext context)
            : base(context, references)
        {
        }

        public static ColorCheckerDiffuse8InFactory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                return id < 0 ? new ColorCheckerDiffuse8InFactory(context) : (ColorCheckerDiffuse8InFactory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }
    }
}
