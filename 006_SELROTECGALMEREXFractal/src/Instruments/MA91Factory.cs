/*
 * Describes a spectrophotometer type with three geometries, named 25°, 45° and 75°, that share one
 * 35-point range. Static initializers build the geometries, identical provisional LCH weights for
 * each geometry, and a flat background spectrum. The static constructor then creates the shared
 * references dictionary and registers the type under LongName. Instances pass that dictionary and
 * a geometry-to-Range map to the base class. Create builds typed three-geometry sets,
 * CreateMeasurement wraps raw data into an MA91Measurement, and Decode restores serialized
 * factories.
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
    public class MA91Factory : SpectrophotometerType
    {
        public const string LongName = "Xrite MA91";

        /// <summary>
        /// Shared by all instances via both base constructors, and assigned in the static
        /// constructor.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        /// <summary>
        /// MA91's Range
        /// </summary>
        public static readonly Range Range = new Range(380, 35, 10);

        /// <summary>
        /// MA91's distinct geometries
        /// </summary>
        public static readonly Geometry Geo25 = new Geometry(45, 20, 0, 12);
        public static readonly Geometry Geo45 = new Geometry(45, 0, 0, 12);
        public static readonly Geometry Geo75 = new Geometry(45, 30, 180, 12);
        /// <summary>
        /// Every MA91 set is checked against this list, so its entries must stay in line with the
        /// three keys Create adds.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo25, Geo45, Geo75 });

        /// <summary>
        /// Provisional weights for these geometries.
        /// The same LCH weights are applied to the different geometries.
        /// </summary>
        public static readonly MA91<LCHweights> WadeProvisional =
            Create(
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1),
                new LCHweights(0.3333333333333333, 1.5, 1, 1));


        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(provisional)", WadeProvisional); }
        }

        /// <summary>
        /// Convert to the MA91 by casting.
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns>If the supplied measurement is made with a different type of instrument, this method returns null.</returns>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // A cast only: gloss is not used, and a set from another instrument type yields null.
            return measurement as MA91<R>;
        }

        /// <summary>
        /// Three identical spectra with the value 0.5 at each of the 35 Range points, one per
        /// geometry, served by Background.
        /// </summary>
        private static readonly MA91<R> Bogus =
            Create(
                new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()),
                new R(0, Range, Enumerable.Repeat(0.5, 35).ToArray()));

        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        static MA91Factory()
        {
            // The dictionary is set before Register is called; if registration fails, the
            // exception makes any later use of the type fail with a TypeInitializationException.
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<MA91Factory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        /// <summary>
        /// With T = Range, each of the three geometries maps to the same Range instance.
        /// </summary>
        public MA91Factory()
            : base(references, Create(Range, Range, Range))
        {
        }


        /// <summary>
        /// Strong typed version of geometries in Xrite MA91
        /// </summary>
        public static MA91<T> Create<T>(T Geo25, T Geo45, T Geo75)
        {
            // The MA91 constructor validates the finished set against Geometries, so passing
            // values for other keys would throw ArgumentException.
            return new MA91<T>(new Geometries<T>(3)
            { 
                { MA91Factory.Geo25, Geo25 },
                { MA91Factory.Geo45, Geo45 },
                { MA91Factory.Geo75, Geo75 }
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                // A null geometries argument turns whatever is thrown here into
                // ArgumentNullException, keeping the original as inner exception.
                return new MA91Measurement(name, instrumentID, calibrated, new MA91<R>(geometries), gloss, info);
            }
            catch (Exception e) { throw (geometries == null) ? new ArgumentNullException("geometries", e) : e; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // Sources that fail the Is check against this factory get ArgumentException instead of
            // a wrapped set.
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an Xrite MA91");

            return new MA91<T>(source);
        }

        public override string ToString()
        {
            return LongName;
        }

        protected MA91Factory(DecodeContext context)
            :base(context, references)
        {
        }

        public static MA91Factory Decode(DecodeContext context)
        {
            try
            {
                var id = context.ReadInt32();
                // A negative id reads a new factory through the protected constructor; other ids
                // look up an object already decoded. A null context surfaces as
                // ArgumentNullException.
                return id < 0 ? new MA91Factory(context) : (MA91Factory)context[id];
            }
            catch (Exception e) { throw (context == null) ? new ArgumentNullException("context", e) : e; }
        }
    }
}
