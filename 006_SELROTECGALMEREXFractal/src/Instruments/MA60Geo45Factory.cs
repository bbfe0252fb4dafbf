/*
 * Describes a spectrophotometer type with one 45° geometry over a 35-point spectral range. Static
 * field initializers run first and build the geometry list, provisional LCH weights and a flat
 * background spectrum. The static constructor then creates the shared references dictionary and
 * registers the type under LongName. Each instance hands that dictionary to the base class
 * together with a geometry-to-Range map. Callers build typed geometry sets with Create, wrap raw
 * data into measurements with CreateMeasurement, and read serialized factories back through
 * Decode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class MA60Geo45Factory : SpectrophotometerType
    {
        public const string LongName = "Xrite MA60Geo45";

        /// <summary>
        /// Shared by every instance through both base constructors, and assigned in the static
        /// constructor rather than here.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        /// <summary>
        /// MA60Geo45's Range
        /// </summary>
        public static readonly Range Range = new Range(380, 35, 10);

        /// <summary>
        /// MA60Geo45, unique geometries
        /// </summary>
        public static readonly Geometry Geo45 = new Geometry(45, 0, 0, 12);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo45 });

        /// <summary>
        /// Static initializers run in textual order, so Geo45 is already set when Create uses it as
        /// the single key.
        /// </summary>
        public static readonly MA60Geo45<LCHweights> Wade45 = Create<LCHweights>(
            new LCHweights(1, 1.5, 1, 1)); 


        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(provisional)", Wade45); }
        }

        /// <summary>
        /// Convert to the MA60Geo45 by casting.
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns>If the supplied measurement is made with a different type of instrument, this method returns null.</returns>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // A pure type test: gloss is ignored, and a set of any other instrument type gives
            // null rather than an exception.
            return measurement as MA60Geo45<R>;
        }

        /// <summary>
        /// A constant value of 0.5 at each of the 35 points of Range, which Background returns; the
        /// 35 matches the count passed to Range.
        /// </summary>
        private static readonly MA60Geo45<R> Bogus =
            Create(new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()));

        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        static MA60Geo45Factory()
        {
            // Assigned before Register, so the dictionary exists whatever registration does; a
            // failed registration throws here, and later use of the type then fails with a
            // TypeInitializationException.
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<MA60Geo45Factory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        /// <summary>
        /// The base receives a set that maps Geo45 to Range itself, which is Create with T = Range.
        /// </summary>
        public MA60Geo45Factory()
            : base(references, Create(Range))
        {
        }


        /// <summary>
        /// Strong typed version of geometries in Xrite MA60Geo45
        /// </summary>
        public static MA60Geo45<T> Create<T>(T Geo45)
        {
            return new MA60Geo45<T>(new Geometries<T>(4)
            { 
                { MA60Geo45Factory.Geo45, Geo45 }
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                // If geometries is null, whatever this construction throws is rethrown as
                // ArgumentNullException, with the original as inner exception.
                return new MA60Geo45Measurement(name, instrumentID, calibrated, new MA60Geo45<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // Any source whose Is check against this factory fails is rejected with
            // ArgumentException before it is wrapped.
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an Xrite MA60Geo45");

            return new MA60Geo45<T>(source);
        }

        public override string ToString()
        {
            return LongName;
        }

        protected MA60Geo45Factory(DecodeContext context)
            :base(context, references)
        {
        }

        public static MA60Geo45Factory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                // A negative id means a new factory follows in the stream and is read by the
                // protected constructor; otherwise id indexes an object this context has already
                // decoded, which is cast back. A null context fails on ReadInt32 and surfaces as
                // ArgumentNullException.
                return id < 0 ? new MA60Geo45Factory(context) : (MA60Geo45Factory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }

    }
}
