/*
 * Describes the Selvera 200 Ex instrument type through static data (range, its one geometry,
 * default aperture, Wade weights and a flat background), and registers it under LongName when the
 * class is first initialized. Every instance, whether built by the public constructor or by
 * Decode, shares the static references dictionary. CreateMeasurement wraps reflectance geometries
 * in Selvera200Ex<R> and returns a Selvera200ExMeasurement with the default aperture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Factory for Selvera200Ex
    /// </summary>
    [Serializable]
    public class Selvera200ExFactory : SpectrophotometerType
    {
        /// <summary>
        /// This is the registration key and the ToString result. It is also the instrument type
        /// that Selvera200ExMeasurement writes and that its copy constructor and ConvertOrNull
        /// compare against.
        /// </summary>
        public const string LongName = "Selvera 200 Ex";

        /// <summary>
        /// Shared by every instance and by the decode constructor, so all Selvera 200 Ex
        /// factories use the same references.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        /// <summary>
        /// Range of Selvera 200 Ex.
        /// </summary>
        public readonly static Range Range = new(400, 31, 10, false);

        /// <summary>
        /// CreateMeasurement always assigns this aperture, so HasDefaultSettings holds for those
        /// measurements unless decoded instrument-specific data sets another.
        /// </summary>
        public readonly static Aperture DefaultAperture = Aperture.LAV;

        /// <inheritdoc cref="Selvera200InFactory.Geo"/>
        public readonly static Geometry Geo = new(0, 8, 0, 22, false, false);

        /// <summary>
        /// Geometries of Selvera 200 Ex. 
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new(new[] { Geo });

        /// <summary>
        /// Wade for Selvera 200 Ex
        /// </summary>
        public static readonly GeometriesTyped<LCHweights> WadeSelvera200Ex = Create(new LCHweights(1, 1.5, 1, 1));

        /// <inheritdoc/>
        public override Range GetRange() => Range;

        /// <inheritdoc/>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>?> Wade => new("Wade(2008)", WadeSelvera200Ex);

        /// <summary>
        /// Static initializers run in textual order, so Geo and Geometries must stay declared above
        /// this field and the Wade field, because Create validates against Geometries. The array
        /// holds 31 entries of 0.5.
        /// </summary>
        static readonly Selvera200Ex<R> Bogus = Create<R>(new(R.DefaultGlossCorrection, Range, new double[] { 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 }));

        /// <inheritdoc/>
        public override GeometriesBase<R> Background => Bogus;

        /// <summary>
        /// The body runs after every static field initializer above, so the instrument data is
        /// complete before registration. If registration fails, the exception makes the type
        /// unusable.
        /// </summary>
        static Selvera200ExFactory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<Selvera200ExFactory>(LongName))
                throw new FractalException("Could not register: Selvera 200 Ex");
        }

        /// <summary>
        /// Hands the base the shared references and a Selvera200Ex&lt;Range&gt; that maps the
        /// single geometry to Range.
        /// </summary>
        public Selvera200ExFactory() : base(references, Create(Range)) { }


        /// <summary>
        /// create support
        /// </summary>
        public static Selvera200Ex<T> Create<T>(T Geo)
            => new(new Geometries<T>(3) { { Selvera200ExFactory.Geo, Geo } });

        /// <inheritdoc/>
        public override Data.Measurement CreateMeasurement(string name,
                                                   string instrumentID,
                                                   bool calibrated,
                                                   GeometriesBase<R> geometries,
                                                   GeometriesBase<float>? gloss = null,
                                                   InstrumentInfo? info = null)
        {
            // A null geometries argument is reported as ArgumentNullException wrapping the
            // original exception. Other failures are rethrown, such as a set the Selvera200Ex
            // constructor rejects.
            try
            {
                return new Selvera200ExMeasurement(name, instrumentID, calibrated, new Selvera200Ex<R>(geometries), DefaultAperture, gloss, info);
            }
            catch (System.Exception ex)
            {
                if (geometries is null)
                    throw new ArgumentNullException(nameof(geometries), ex);
                throw ex;
            }
        }

        /// <inheritdoc/>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is(this))
                throw new ArgumentException("source is not an Selvera 200 Ex");
           
            // The constructor checks source against Geometries again and throws ArgumentException
            // on mismatch.
            return new Selvera200Ex<T>(source);
        }

        /// <inheritdoc/>
        public override GeometriesTyped<R>? Convert(GeometriesTyped<R> measurement, double gloss) 
            => measurement as Selvera200Ex<R>;

        public override string ToString()
        {
            return LongName;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected Selvera200ExFactory(DecodeContext context) : base(context, references) { }

        /// <summary>
        /// Retrieves a Selvera200ExFactory object from a decode context.
        /// </summary>
        /// <param name="context">The <see cref="DecodeContext"/> with the encoded data.</param>
        /// <returns>The decoded value.</returns>
        public static Selvera200ExFactory Decode(DecodeContext context)
        {
            try
            {
                // A negative id means a new factory follows and is read by the protected
                // constructor. Otherwise the id points to an object already decoded in this
                // context, e.g. refId 2 returns context[2] cast to this type.
                var refId = context.ReadInt32();
                if (refId < 0)
                    return new Selvera200ExFactory(context);
                else
                    return (Selvera200ExFactory)context[refId];
            }
            catch (Exception ex)
            {
                // A null context is reported as ArgumentNullException wrapping whatever the read
                // threw.
                if (context is null)
                    throw new ArgumentNullException(nameof(context), ex);
                throw ex;
            }
        }
    }
}
