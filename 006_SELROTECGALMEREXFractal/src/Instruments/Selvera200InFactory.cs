/*
 * Describes the Selvera 200 In instrument type through static data (range, its single
 * gloss-included geometry, default aperture, Wade weights and a flat background), and registers it
 * under LongName on first class initialization. CreateMeasurement validates reflectance geometries
 * through Selvera200In<R> and returns a Selvera200InMeasurement with the default aperture. Decode
 * restores factories either freshly or by back-reference.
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
    /// Factory for Selvera200In
    /// </summary>
    [Serializable]
    public class Selvera200InFactory : SpectrophotometerType
    {
        /// <summary>
        /// This is the registration key and ToString result, and the instrument type
        /// Selvera200InMeasurement records and matches on in ConvertOrNull and its copy
        /// constructor.
        /// </summary>
        public const string LongName = "Selvera 200 In";

        /// <summary>
        /// Shared by every instance, including those built by the decode constructor. It is
        /// assigned in the static constructor, after all field initializers have run.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references;

        /// <summary>
        /// Range of Selvera 200 In.
        /// </summary>
        public readonly static Range Range = new(400, 31, 10, false);

        /// <summary>
        /// CreateMeasurement always uses this aperture, and HasDefaultSettings compares against it.
        /// </summary>
        public readonly static Aperture DefaultAperture = Aperture.LAV;

        /// <summary>
        /// Geometry of Selvera 200 In. 
        /// </summary>
        public readonly static Geometry Geo = new(0, 8, 0, 22, true, false);

        /// <summary>
        /// Geometries of Selvera 200 In. 
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new(new[] { Geo });

        /// <summary>
        /// Wade for Selvera 200 In
        /// </summary>
        public static readonly GeometriesTyped<LCHweights> WadeSelvera200In = Create(new LCHweights(1, 1.5, 1, 1));

        /// <inheritdoc/>
        public override Range GetRange() => Range;

        /// <inheritdoc/>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>?> Wade => new("Wade(2008)", WadeSelvera200In);

        /// <summary>
        /// Declared after Geo and Geometries on purpose: static initializers run in order, and
        /// Create checks the new set against Geometries. The array has 31 entries, all 0.5.
        /// </summary>
        static readonly Selvera200In<R> Bogus = Create<R>(new(R.DefaultGlossCorrection, Range, new double[] { 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 }));

        /// <inheritdoc/>
        public override GeometriesBase<R> Background => Bogus;

        /// <summary>
        /// Registration runs only once the static fields are set. A false result from Register
        /// becomes a FractalException, and the class cannot then be initialized.
        /// </summary>
        static Selvera200InFactory()
        {
            references = new Dictionary<string, GeometriesBase<R>>();

            if (!SpectrophotometerType.Register<Selvera200InFactory>(LongName))
                throw new FractalException("Could not register: Selvera 200 In");
        }

        /// <summary>
        /// The base receives the shared references and the single geometry mapped to Range.
        /// </summary>
        public Selvera200InFactory() : base(references, Create(Range)) { }


        /// <summary>
        /// create support
        /// </summary>
        public static Selvera200In<T> Create<T>(T Geo)
            => new(new Geometries<T>(3) { { Selvera200InFactory.Geo, Geo } });

        /// <inheritdoc/>
        public override Data.Measurement CreateMeasurement(string name,
                                                   string instrumentID,
                                                   bool calibrated,
                                                   GeometriesBase<R> geometries,
                                                   GeometriesBase<float>? gloss = null,
                                                   InstrumentInfo? info = null)
        {
            try
            {
                // Wrapping in Selvera200In<R> rejects sets that do not match Geometries. Geo
                // differs from the Ex geometry only in its fifth argument, so Ex data fails here.
                return new Selvera200InMeasurement(name, instrumentID, calibrated, new Selvera200In<R>(geometries), DefaultAperture, gloss, info);
            }
            catch (System.Exception ex)
            {
                // Null geometries becomes ArgumentNullException carrying the original exception as
                // inner.
                if (geometries is null)
                    throw new ArgumentNullException(nameof(geometries), ex);
                throw ex;
            }
        }

        /// <inheritdoc/>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // Two checks apply: Is against this factory here, then the Selvera200In constructor's
            // check against Geometries.
            if (!source.Is(this))
                throw new ArgumentException("source is not an Selvera 200 In");
           
            return new Selvera200In<T>(source);
        }

        /// <inheritdoc/>
        public override GeometriesTyped<R>? Convert(GeometriesTyped<R> measurement, double gloss) 
            => measurement as Selvera200In<R>;

        public override string ToString()
        {
            return LongName;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected Selvera200InFactory(DecodeContext context) : base(context, references) { }

        /// <summary>
        /// Retrieves a Selvera200InFactory object from a decode context.
        /// </summary>
        /// <param name="context">The <see cref="DecodeContext"/> with the encoded data.</param>
        /// <returns>The decoded value.</returns>
        public static Selvera200InFactory Decode(DecodeContext context)
        {
            try
            {
                // For example, refId -1 decodes a new factory through the protected constructor,
                // while refId 0 returns the object already stored at context[0].
                var refId = context.ReadInt32();
                if (refId < 0)
                    return new Selvera200InFactory(context);
                else
                    return (Selvera200InFactory)context[refId];
            }
            catch (Exception ex)
            {
                // A null context is reported as ArgumentNullException. Any other exception
                // propagates.
                if (context is null)
                    throw new ArgumentNullException(nameof(context), ex);
                throw ex;
            }
        }
    }
}
