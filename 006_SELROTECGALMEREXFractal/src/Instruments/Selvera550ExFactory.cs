using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// A class for creating Selvera 550 Ex geometries objects and
    /// for creating measurements from said objects.
    /// </summary>
    [Serializable]
    public class Selvera550ExFactory : SpectrophotometerType
    {
        #region Base Fields

        /// <summary>
        /// The long name which uniquely identifies the
        /// measurement geometry.
        /// </summary>
        public const string LongName = "Selvera 550 Ex";

        /// <summary>
        /// References table for publicly available sets of reference
        /// data such as color formula weights and wavelength dependent
        /// measurement geometry corrections.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references =
            new Dictionary<string, GeometriesBase<R>>();

        #endregion

        #region Device Fields

        /// <summary>
        /// Device minimum and maximum measured wavelengths and         
        /// data interval.
        /// </summary>
        public static readonly Range Range = new Range(400, 31, 10, false);

        /// <summary>
        /// Default aperture.
        /// </summary>
        public static readonly Aperture DefaultAperture = Aperture.LAV;

        #endregion

        #region Geometry Fields

        /// <summary>
        /// Geometry parameters.
        /// </summary>
        public static readonly Geometry Geo = new Geometry(
            0, 8, 0, 26, false, false);

        /// <summary>
        /// All geometries of this measurement geometry description.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries =
            new ReadOnlyCollection<Geometry>(new[] { Geo });

        #endregion

        #region Base Properties

        /// <summary>
        /// A publicly available set of reference data.
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>(
                "Wade(2008)", WadeSelvera550Ex); }
        }
        /// <summary>
        /// Background correction "Geometries" object of measurements.
        /// </summary>
        public override GeometriesBase<R> Background
        {
            get { return Bogus; }
        }

        #endregion

        #region Base Methods

        /// <summary>
        /// Gets the device hardcoded measured wavelengths and data interval.
        /// </summary>
        /// <returns>Device hardcoded measured wavelengths and data interval</returns>
        public override Range GetRange()
        {
            return Range;
        }

        #endregion

        #region Wade Fields

        /// <summary>
        /// A publicly available set of color formula weights.
        /// </summary>
        public static readonly GeometriesTyped<LCHweights> WadeSelvera550Ex =
            Create(new LCHweights(1, 1.5, 1, 1));

        #endregion

        #region Bogus Field

        private static readonly Selvera550Ex<R> Bogus = Create(new R(
            R.DefaultGlossCorrection, Range,
            new double[]
                {
                    .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5,
                    .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5,
                    .5, .5, .5
                }));

        #endregion

        #region Constructors & Destructor

        static Selvera550ExFactory()
        {
            // Register this class as the base class referenced by
            // "Selvera 550 Ex" strings in serialized data streams.
            if (!Register<Selvera550ExFactory>(
                LongName)) throw new FractalException(
                    "Could not register: " + LongName);
        }

        /// <summary>
        /// Instantiates Selvera 550 Ex geometries object and
        /// measurement factory.
        /// </summary>
        public Selvera550ExFactory()
            : base(references, Create(Range)) { }

        #endregion

        #region Creation Methods

        /// <summary>
        /// Create a new Selvera 550 Ex geometries object.
        /// </summary>
        /// <param name="Geo">Included light geometry.</param>
        /// <returns>A new Selvera 550 Ex geometries object.</returns>
        public static Selvera550Ex<T> Create<T>(T Geo)
        {
            return new Selvera550Ex<T>(
                new Geometries<T>(3)
                    {
                        {Selvera550ExFactory.Geo, Geo}
                    });
        }

        /// <summary>
        /// Creates a Selvera 550 Ex measurement from geometries
        /// and a device defined description.
        /// </summary>
        /// <param name="name">Display name of measurement.</param>
        /// <param name="instrumentID">Spectrophotometer unique identifier.</param>
        /// <param name="calibrated">Set true if calibrated with white tile,
        /// false otherwise.</param>
        /// <param name="geometries">Measurement geometries, descriptive meta-data.</param>
        /// <param name="gloss">Gloss measurement.</param>
        /// <param name="info">Data aquisition equipment information.</param>
        /// <returns>A new Selvera 550 Ex measurement.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="geometries" /> is
        /// <c>Null</c>.</exception>   
        public override Measurement CreateMeasurement(
            string name, string instrumentID, bool calibrated,
            GeometriesBase<R> geometries,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null)
        {
            try
            {
                return new Selvera550ExMeasurement(name, instrumentID, calibrated,
                    new Selvera550Ex<R>(geometries), Aperture.Undefined, gloss, info);
            }
            catch (Exception e)
            {
                if (geometries == null)
                    throw new ArgumentNullException("geometries", e);
                throw;
            }
        }

        /// <summary>
        /// Create a new object of the same type as this object, but with
        /// the same geometry structure as a supplied geometries.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">Geometries context.</param>
        /// <returns>A new Selvera 550 Ex object.</returns>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an Selvera 550 Ex");
            return new Selvera550Ex<T>(source);
        }

        #endregion

        #region Calculation Methods

        /// <summary>
        /// Calculates reference measurement from a measurement of another
        /// measurement geometry.
        /// </summary>
        /// <param name="measurement">A measurement of a measurement geometry
        /// other than this.</param>
        /// <param name="gloss">A single primary observation geometry gloss measurement.</param>
        /// <returns>If this is a measurement geometry defining a non-reference
        /// geometry then geometries with that measurement geometry are returned,
        /// otherwise null.</returns>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            return measurement as Selvera550Ex<R>;
        }

        #endregion

        #region Base Methods

        /// <summary>
        /// Name of measurement geometries description.
        /// </summary>
        /// <returns>Name of geometries description.</returns>
        public override string ToString()
        {
            return LongName;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Deserializes a <c>Selvera550ExFactory</c>.
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera550ExFactory</c>.</param>
        protected Selvera550ExFactory(DecodeContext context)
            : base(context, references) { }

        /// <summary>
        /// Deserialize a <c>Selvera550ExFactory</c> in a depth-safe manner.
        /// </summary>
        /// <param name="context">A context for deserializing
        /// a <c>Selvera550Ex</c>.</param>
        /// <returns>A <c>Selvera550ExFactory</c> at the
        /// current position in the context, or <c>Null</c>
        /// if one could not be determined.</returns>
        /// <remarks>Using this method is preferable to using
        /// the constructor taking a <c>DecodeContext</c> directly
        /// for top-level deserialization.</remarks>
        public static new Selvera550ExFactory Decode(DecodeContext context)
        {
            try
            {
                int i = context.ReadInt32();
                return i < 0 ? new Selvera550ExFactory(context) :
                    (Selvera550ExFactory)context[i];
            }
            catch (Exception e)
            {
                if (context == null)
                    throw new ArgumentNullException("context", e);
                throw;
            }
        }

        #endregion
    }
}
