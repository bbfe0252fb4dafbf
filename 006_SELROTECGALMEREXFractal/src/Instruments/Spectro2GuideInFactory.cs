/*
 * Defines an instrument type whose single geometry, Geo, differs from Spectro2GuideExFactory.Geo
 * only in its fifth argument, true here. Loading the class registers the type under LongName, and
 * a failed registration throws. Every collection the factory makes passes through Create and the
 * Spectro2GuideIn<T> constructor, which rejects any geometry set other than Geometries.
 * Measurements use the dedicated Spectro2GuideInMeasurement. Decode reads an id first and either
 * builds a new factory or returns one the context already holds.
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
    /// Instrument type of the Spectro2GuideIn geometry.
    /// </summary>
    [Serializable]
    public class Spectro2GuideInFactory : SpectrophotometerType
    {
        public const string LongName = "Spectro2GuideIn";

        /// <summary>
        /// Filled by nothing shown here; the same dictionary goes to the base class from both
        /// instance constructors.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = new Range(400, 31, 10);

        /// <summary>
        /// Placeholder geometry spec (spot, flags): the exact one is not in the first commit; this
        /// is the Diffuse/8 form of the sibling Diffuse/8 factories.
        /// </summary>
        public static readonly Geometry Geo = new Geometry(0, 8, 0, 20, true, false);
        /// <summary>
        /// The Spectro2GuideIn&lt;T&gt; constructor compares collections against this set, so a
        /// collection with an extra, missing or different geometry is rejected.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

        /// <summary>
        /// These are LCHweights.Paint under Geo; Wade exposes them under the name dEcmc.
        /// </summary>
        public static readonly Spectro2GuideIn<LCHweights> WadeSpectro2GuideIn = Create(LCHweights.Paint);

        /// <summary>
        /// Placeholder background: the reference panels are not in the first commit, so a flat
        /// 50 % spectrum stands in, as in the sibling MA91Factory.
        /// </summary>
        private static readonly Spectro2GuideIn<R> Bogus = Create(new R(0, Range, Enumerable.Repeat(0.5, 31).ToArray()));

        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("dEcmc", WadeSpectro2GuideIn); }
        }

        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        static Spectro2GuideInFactory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<Spectro2GuideInFactory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public Spectro2GuideInFactory()
            : base(references, Create(Range))
        {
        }

        public static Spectro2GuideIn<T> Create<T>(T GeoD8)
        {
            // The constructor check passes here because the only key is Geo.
            return new Spectro2GuideIn<T>(new Geometries<T>(1) { { Geo, GeoD8 } });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                // The Spectro2GuideIn<R> constructor throws ArgumentException for a mismatched
                // geometry set, and that exception is rethrown. A null geometries is reported as
                // ArgumentNullException instead.
                return new Spectro2GuideInMeasurement(name, instrumentID, calibrated, new Spectro2GuideIn<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an " + LongName);

            // This is a second check: after Is<Range> passes, the constructor still tests the
            // geometry set.
            return new Spectro2GuideIn<T>(source);
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // Returns the measurement unchanged only if it already is a Spectro2GuideIn<R>, and
            // null otherwise.
            return measurement as Spectro2GuideIn<R>;
        }

        public override string ToString()
        {
            return LongName;
        }

        protected Spectro2GuideInFactory(DecodeContext context)
            : base(context, references)
        {
        }

        public static Spectro2GuideInFactory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                // Example: an id of -1 decodes a new factory through the protected constructor,
                // while an id of 3 returns context[3] cast to this type.
                return id < 0 ? new Spectro2GuideInFactory(context) : (Spectro2GuideInFactory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }
    }
}
