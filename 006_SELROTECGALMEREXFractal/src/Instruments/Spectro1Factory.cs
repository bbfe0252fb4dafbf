/*
 * Describes a spectrophotometer type with one measuring geometry, Geo, and a range holding 31
 * values. The static constructor creates an empty reference dictionary and registers the factory
 * under its long name. It throws a FractalException if registration is refused. Create puts one
 * value under Geo in a Spectro1<T>; that wrapper also builds the LCHweights pair, the background
 * and the base range data. CreateMeasurement, ReCreate and Convert pass geometry sets through the
 * same wrapper. Decode either builds a new factory from the context or returns one the context
 * already holds.
 */
using SELROTEC.GALMEREX.Fractal.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class Spectro1Factory : SpectrophotometerType
    {
        public const string LongName = "Spectro 1";

        /// <summary>
        /// Starts empty, is filled in the static constructor, and is passed to the base class by
        /// both instance constructors.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = new Range(400, 31, 10);

        public static readonly Geometry Geo = new Geometry(0, 0, 0, 8);

        public override Range GetRange()
        {
            return Range;
        }

        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo });

        public static readonly GeometriesTyped<LCHweights> WadeSpectro1 = Create(new LCHweights(1, 1.5, 1, 1));

        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get
            {
                return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade", WadeSpectro1);
            }
        }

        /// <summary>
        /// Background spectrum of 31 values, each 0.5, matching the count given as the middle
        /// argument of Range.
        /// </summary>
        private static readonly Spectro1<R> Bogus = Create(new R(R.DefaultGlossCorrection, Range, new double[] { 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 }));

        public override GeometriesBase<R> Background
        {
            get
            {
                return Bogus;
            }
        }

        static Spectro1Factory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            // Static field initializers run before this body, so Range, Geo and the spectra
            // already exist when the type registers.
            if (!Register<Spectro1Factory>(LongName))
                throw new FractalException("Could not register: " + LongName);
        }

        public Spectro1Factory()
            : base(references, Create(Range))
        { }

        public static Spectro1<T> Create<T>(T Geo)
        {
            return new Spectro1<T>(
              new Geometries<T>(1)
            {
                { Spectro1Factory.Geo, Geo }
            });
        }

        public override Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                return new Spectro1Measurement(name, instrumentID, calibrated, new Spectro1<R>(geometries), gloss, info);
            }
            catch (Exception ex)
            {
                // A null geometries argument is reported as an ArgumentNullException that keeps
                // the first failure as its inner exception; any other failure is rethrown
                // unchanged.
                if (geometries == null)
                    throw new ArgumentNullException("geometries", ex);
                throw;
            }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is(this))
                throw new ArgumentException("source is not an " + LongName);

            return new Spectro1<T>(source);
        }

        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            // gloss is not read, and a measurement that is not a Spectro1<R> comes back as null.
            var M = measurement as Spectro1<R>;
            return M;
        }

        public override string ToString()
        {
            return LongName;
        }


        protected Spectro1Factory(DecodeContext context) :
            base(context, references)
        { }

        public static Spectro1Factory Decode(DecodeContext context)
        {
            try
            {
                // A negative index means the factory's data follows in the context and is decoded
                // here. Any other index returns the object the context holds at that position,
                // cast to this type.
                int index = context.ReadInt32();
                return index < 0 ? new Spectro1Factory(context) : (Spectro1Factory)context[index];
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);
                throw;
            }
        }
    }
}
