/*
 * Defines the SpectroEye single-geometry wrapper, the factory that describes and registers the
 * instrument, and its measurement type. SpectroEyeFactory's static constructor registers it under
 * LongName. SpectroEyeMeasurement's static constructor touches the factory so that this
 * registration has run before any measurement exists. The factory builds SpectroEye values through
 * Create and validates geometry sets. It also creates and converts measurements. Decode methods
 * read an int from a DecodeContext: a negative value means a new object follows, and any other
 * value is used as an index into the context. DynamicSerializer is a plain holder for three
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

using System.IO;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Helper;

using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class SpectroEye<T> : GeometriesTyped<T>
    {
        public SpectroEye(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // Only a geometry set equal to the one-entry Geometries list is accepted.
            if (!Is(SpectroEyeFactory.Geometries))
                throw new ArgumentException("Supplied geometries don't match " + SpectroEyeFactory.LongName + " geometries.", "geometries");
        }

        protected SpectroEye(DecodeContext context)
            : base(context) { }

        /// <summary>
        /// A null context makes ReadInt32 fail, and that failure is rethrown as an
        /// ArgumentNullException that wraps it; a non-null context's errors pass through unchanged.
        /// </summary>
        public static SpectroEye<T> Decode(DecodeContext context)
        {
            try
            {
                int idx = context.ReadInt32();
                return idx < 0 ? new SpectroEye<T>(context) : (SpectroEye<T>)context[idx];
            }
            catch (Exception e)
            {
                if (context == null) throw new ArgumentNullException("context", e);
                throw;
            }
        }

        public override string ToString()
        {
            return SpectroEyeFactory.LongName;
        }
    }

    [Serializable]
    public class SpectroEyeFactory : SpectrophotometerType
    {
        public const string LongName = "Xrite SpectroEye";
        /// <summary>
        /// This one dictionary is handed to the base by both constructors, so all factory instances
        /// share it.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references = new Dictionary<string, GeometriesBase<R>>();
        public static readonly Range Range = new Range(400, 31, 10, false);

        /// <summary>
        /// Static initializers run in textual order, so Geo and Geometries must stay above
        /// WadeSpectroEye and Bogus, whose Create calls read Geo and are checked against
        /// Geometries.
        /// </summary>
        public static readonly Geometry Geo = new Geometry(45, 0, 0, 6);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] {
            Geo
        });


        public static readonly GeometriesTyped<LCHweights> WadeSpectroEye = Create(new LCHweights(1.0, 1.5, 1.0, 1));

        /// <summary>
        /// There are 31 identical 0.5 values, and this constant spectrum is what Background
        /// returns.
        /// </summary>
        private static readonly SpectroEye<R> Bogus = Create(new R(R.DefaultGlossCorrection, Range,
            0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5,
            0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5));
        public override Range GetRange()
        {
            return Range;
        }

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeSpectroEye); }
        }

        public override GeometriesBase<R> Background { get { return Bogus; } }

        /// <summary>
        /// This runs after all the field initializers; if registration fails, the first use of the
        /// type throws a TypeInitializationException.
        /// </summary>
        static SpectroEyeFactory()
        {
            if (!Register<SpectroEyeFactory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public SpectroEyeFactory()
            : base(references, Create(Range)) { }

        /// <summary>
        /// The parameter Geo hides the static field, so the key has to be written as
        /// SpectroEyeFactory.Geo.
        /// </summary>
        public static SpectroEye<T> Create<T>(T Geo)
        {
            return new SpectroEye<T>(new Geometries<T>(1) {{SpectroEyeFactory.Geo, Geo}});
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                // A geometry set that doesn't match throws from the SpectroEye constructor; a null
                // one is rethrown as an ArgumentNullException.
                return new SpectroEyeMeasurement(name, instrumentID, calibrated, new SpectroEye<R>(geometries), gloss, info);
            }
            catch (Exception e)
            {
                if (geometries == null) throw new ArgumentNullException("geometries", e);
                throw;
            }
        }

        /// <summary>
        /// Gloss is ignored; the result is null unless measurement already is a
        /// SpectroEye&lt;R&gt;.
        /// </summary>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            return measurement as SpectroEye<R>;
        }

        public override string ToString()
        {
            return LongName;
        }

        protected SpectroEyeFactory(DecodeContext context)
            : base(context, references) { }

        public static SpectroEyeFactory Decode(DecodeContext context)
        {
            try
            {
                int idx = context.ReadInt32();
                return idx < 0 ? new SpectroEyeFactory(context) : (SpectroEyeFactory)context[idx];
            }
            catch (Exception e)
            {
                if (context == null) throw new ArgumentNullException("context", e);
                throw;
            }
        }


        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // An ArgumentException is thrown when source doesn't match this factory's geometries.
            if (!source.Is(this))
                throw new ArgumentException("source is not an " + LongName);
            return new SpectroEye<T>(source);
        }
    }

    [Serializable]
    public class SpectroEyeMeasurement : Measurement {
        /// <summary>
        /// Touching SpectroEyeFactory runs its static constructor, which registers the instrument.
        /// </summary>
        static SpectroEyeMeasurement()
        {
            // ReSharper disable once ObjectCreationAsStatement
            SpectroEyeFactory.Create(0);
        }

        protected SpectroEyeMeasurement()
        { }
        public SpectroEyeMeasurement(string name, string instrumentID, bool calibrated, SpectroEye<R> geometries,
            GeometriesBase<float> gloss = null, 
            InstrumentInfo info = null, string creator = null, DateTime? created = null)
            : base(name, "Xrite SpectroEye", instrumentID, calibrated, geometries, gloss, info)
        {
            if (!(creator == null || !string.IsNullOrWhiteSpace(creator)))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
            if (created.HasValue)
                Created = created.Value;
            if (creator != null)
                Creator = creator;
        }

        public SpectroEyeMeasurement(IMeasurement source) : base(source) {
            try
            {
                if (source.InstrumentType != "Xrite SpectroEye")
                    throw new ArgumentException("Instrument type of source measurement is not Xrite SpectroEye.", "source");
            }
            catch (Exception e)
            {
                // A null source is turned into an ArgumentNullException only here, after the
                // failed property access.
                if (source == null) throw new ArgumentNullException("source", e);
                throw;
            }
        }

        public static SpectroEyeMeasurement ConvertOrNull(IMeasurement measurement)
        {
            var spectroEyeMeasurement = measurement as SpectroEyeMeasurement;
            // An existing instance is returned itself; a matching type string gets a new wrapper,
            // and anything else gives null.
            return spectroEyeMeasurement ?? (measurement.InstrumentType == "Xrite SpectroEye" ? new SpectroEyeMeasurement(measurement) : null);
        }

        public IEnumerable<KeyValuePair<int, double>> Geo
        {
            get
            {                                     
                // Single throws unless exactly one geometry has the name from Geo.ToString(true).
                return ((IMeasurement)this).Geometries.Single(g => g.Geometry == SpectroEyeFactory.Geo.ToString(true)).Values;
            }
        }
    }

    /// <summary>
    /// It has public setters and a parameterless constructor, the shape XmlSerializer needs.
    /// </summary>
    public class DynamicSerializer
    {
        public string K { get; set; }
        public string V { get; set; }
        public string T { get; set; }
        public DynamicSerializer() { }
        public DynamicSerializer(string k, string v, string t)
        {
            K = k; V = v; T = t;
        }
    }
}
