using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Factory for instruments that are characterized as Minolta CM3600D In.
    /// </summary>
    [Serializable]
    public class CM3600DInFactory : SpectrophotometerType
    {
        /// <summary>
        /// Gets the long name for the instrument type.
        /// </summary>
        public const string LongName = "Minolta CM3600D In";

        /// <summary>
        /// Gets the default measurement geometry range.
        /// </summary>
        public static readonly Range Range = new Range(400, 31, (byte)10, false);
        /// <summary>
        /// Gets the default aperturefor this instrument type.
        /// </summary>
        public static readonly Instruments.Diffuse8.Aperture DefaultAperture
            = Instruments.Diffuse8.Aperture.LAV;
        /// <summary>
        /// Gets the default measurement geometry.
        /// </summary>
        public static readonly Geometry Geo = new Geometry(0, 8, 0, (byte)25, true, false);
        /// <summary>
        /// Gets a single element sequence containing the default measurement geometry.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries
            = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo });
        /// <summary>
        /// Gets a measurement data set with Wade 2008 default reference spectra weights.
        /// </summary>
        public static readonly GeometriesTyped<LCHweights> WadeCM3600DIn = Create(new LCHweights(1d, 1.5, 1d, 1d));
        /// <summary>
        /// Gets a measurement data set with the reference spectrum for Leneta Black.
        /// </summary>
        public static readonly CM3600DIn<R> LenetaBlack = Create(new R(
            R.DefaultGlossCorrection,
            Range, new double[] {
                0.05755, 0.05785, 0.0572, 0.0576, 0.05775, 0.0578, 0.05775, 0.0579, 0.0579, 0.05815, 0.05835, 0.0581,
                0.05855, 0.05875, 0.05915, 0.05915, 0.0595, 0.05995, 0.0598, 0.0601, 0.0605, 0.06105, 0.06085,
                0.06155, 0.06205, 0.06245, 0.06225, 0.06315, 0.06365, 0.0637, 0.0639
            }
        ));
        /// <summary>
        /// Gets a measurement data set with the reference spectrum for Leneta White.
        /// </summary>
        public static readonly CM3600DIn<R> LenetaWhite = Create(new R(
            R.DefaultGlossCorrection,
            Range, new double[] {
                0.72535, 0.74725, 0.7676, 0.78445, 0.8, 0.8146, 0.826, 0.8363, 0.84425, 0.8514, 0.8579, 0.86255, 0.86505,
                0.8672, 0.8694, 0.87075, 0.87195, 0.87345, 0.875, 0.87675, 0.87825, 0.881, 0.8847, 0.8878, 0.8924, 0.89625,
                0.8986, 0.89975, 0.901, 0.9014, 0.9019
            }
        ));
        /// <summary>
        /// Gets a measurement data set with the reference spectrum for Tin.
        /// </summary>
        public static readonly CM3600DIn<R> Tin = Create(new R(
            R.DefaultGlossCorrection,
            Range, new double[] {
                0.4388, 0.64515, 0.75445, 0.76175, 0.7572, 0.7533, 0.74945, 0.7461, 0.74095, 0.73685, 0.73265, 0.72785,
                0.723, 0.71845, 0.7137, 0.70875, 0.70375, 0.69935, 0.69475, 0.6897, 0.6853, 0.68055, 0.67595, 0.671, 0.667,
                0.66275, 0.658, 0.653, 0.6486, 0.6441, 0.6405
            }
        ));
        /// <summary>
        /// Gets a measurement data set with the reference spectrum for HTE OptiBlack.
        /// </summary>
        public static readonly CM3600DIn<R> HteBlack = Create(new R(
            R.DefaultGlossCorrection,
            Range, new double[] {
                0.07435, 0.0821, 0.0854, 0.0858, 0.08605, 0.08595, 0.08615, 0.08585, 0.08575, 0.0854, 0.08565, 0.0852,
                0.0849, 0.0845, 0.084, 0.08315, 0.0819, 0.0804, 0.0791, 0.07875, 0.0782, 0.07735, 0.07655, 0.0768, 0.07675,
                0.0773, 0.0775, 0.0782, 0.07825, 0.07715, 0.0766
            }
        ));
        /// <summary>
        /// Gets a measurement data set with the reference spectrum for HTE OptiWhite.
        /// </summary>
        public static readonly CM3600DIn<R> HteWhite = Create(new R(
            R.DefaultGlossCorrection,
            Range, new double[] {
                0.4388, 0.64515, 0.75445, 0.76175, 0.7572, 0.7533, 0.74945, 0.7461, 0.74095, 0.73685, 0.73265, 0.72785,
                0.723, 0.71845, 0.7137, 0.70875, 0.70375, 0.69935, 0.69475, 0.6897, 0.6853, 0.68055, 0.67595, 0.671, 0.667,
                0.66275, 0.658, 0.653, 0.6486, 0.6441, 0.6405
            }
        ));
        /// <summary>
        /// Gets a measurement data set with the reference spectrum for Byko Black.
        /// </summary>
        public static readonly CM3600DIn<R> BykoBlack = Create(new R(
            R.DefaultGlossCorrection,
            Range, new double[] {
                0.05385, 0.0538, 0.05305, 0.05325, 0.0532, 0.053, 0.0528, 0.05245, 0.0523, 0.0521, 0.0521, 0.05205, 0.05215,
                0.05195, 0.05215, 0.05205, 0.0519, 0.0522, 0.0517, 0.05165, 0.0518, 0.0517, 0.0515, 0.05135, 0.05155,
                0.05145, 0.05105, 0.05155, 0.0517, 0.05135, 0.05115
            }
        ));
        /// <summary>
        /// Gets a measurement data set with the reference spectrum for Byko White.
        /// </summary>
        public static readonly CM3600DIn<R> BykoWhite = Create(new R(
            R.DefaultGlossCorrection,
            Range, new double[] {
                0.67825, 0.7034, 0.7234, 0.7417, 0.7593, 0.77605, 0.7889, 0.7999, 0.80715, 0.81505, 0.823, 0.8281, 0.83085,
                0.833, 0.83555, 0.8347, 0.8298, 0.82635, 0.83005, 0.8368, 0.83955, 0.8405, 0.84355, 0.8489, 0.85725, 0.8649,
                0.8708, 0.8721, 0.8712, 0.87005, 0.8699
            }
        ));
        /// <summary>
        /// A list of known reference spectra.
        /// </summary>
        internal static readonly IDictionary<string, GeometriesBase<R>> references = new Dictionary<string, GeometriesBase<R>>
        {
            { "Leneta Black", LenetaBlack },
            { "Leneta White", LenetaWhite },
            { "Tin", Tin },
            { "HTE Black", HteBlack },
            { "HTE White", HteWhite },
            { "Byko Black", BykoBlack },
            { "Byko White", BykoWhite }
        };
        /// <summary>
        /// Registers the instrument type.
        /// </summary>
        static CM3600DInFactory()
        {
            // Registration runs once per AppDomain from the static constructor, so a duplicate
            // long name stops the type from initializing at all instead of leaving two entries
            // under one name.
            if (!Register<CM3600DInFactory>(LongName))
            {
                // An exception here surfaces as a TypeInitializationException, and every later use
                // of this type in the same AppDomain fails the same way.
                throw new Exceptions.FractalException("Could not register: " + LongName);
            }
        }
        /// <summary>
        /// Gets the measurement geometry range for this instrument type.
        /// </summary>
        /// <returns>A valid range for measurements made with this instrument type.</returns>
        public override Range GetRange() { return Range; }
        /// <summary>
        /// Gets a measurement data set with Wade 2008 default reference spectra weights.
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            // The key "Wade(2008)" is fixed text, so callers matching on it must use this exact
            // spelling.
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeCM3600DIn); }
        }
        /// <summary>
        /// Gets the reference spectrum for the instrument background.
        /// </summary>
        public override GeometriesBase<R> Background { get { return Tin; } }
        /// <summary>
        /// Initializes a new instance of the <see cref="CM3600DInFactory"/> class.
        /// </summary>
        public CM3600DInFactory() : base(references, Create(Range)) { }
        /// <summary>
        /// Creates a new instance of the <see cref="CM3600DIn{T}"/> class.
        /// </summary>
        /// <typeparam name="T">The data type of the geometry values.</typeparam>
        /// <param name="Geo">The measurement geometry data value.</param>
        /// <returns>An new instance of the <see cref="CM3600DIn{T}"/> class.</returns>
        public static CM3600DIn<T> Create<T>(T Geo) { return new CM3600DIn<T>(new Geometries<T>(3) { { CM3600DInFactory.Geo, Geo } }); }
        /// <summary>
        /// Creates a new <see cref="Data.Measurement"/>.
        /// </summary>
        /// <param name="name">The name of the measurement.</param>
        /// <param name="instrumentID">The ID of the measuring instrument.</param>
        /// <param name="calibrated">true, if the instrument was properly calibrated; otherwise false.</param>
        /// <param name="geometries">The geometric data set.</param>
        /// <param name="gloss">The optional geometric gloss data seat.</param>
        /// <param name="info">Additional instrument information.</param>
        /// <returns>A new <see cref="Data.Measurement"/> instance.</returns>
        public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated,
            GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null)
        {
            // The try block keeps the normal path free of argument checks; a null geometries is
            // only identified after construction has already failed.
            try
            {
                // The aperture is always the default and the creator is always null, so the
                // measurement never gets a creator or creation date through this factory method.
                return new CM3600DInMeasurement(name, instrumentID, calibrated,
                    new CM3600DIn<R>(geometries), DefaultAperture, gloss, info, null);
            }
            catch (Exception ex)
            {
                // A null geometries is reported as ArgumentNullException, with the original
                // failure kept as the inner exception.
                if (geometries == null) { throw new ArgumentNullException(nameof(geometries), ex); }
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }
        /// <summary>
        /// Re-creates a geometric dataset with suitable level of data redundancy.
        /// </summary>
        /// <typeparam name="T">The data type of the geometric dataset.</typeparam>
        /// <param name="source">The source geometric dataset.</param>
        /// <returns>A new instance of <see cref="CM3600DIn{T}"/>.</returns>
        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // A dataset whose geometries do not match this instrument type is rejected before it
            // is wrapped.
            if (!source.Is(this)) { throw new ArgumentException("source is not an Minolta CM3600D In"); }
            return new CM3600DIn<T>(source);
        }
        /// <summary>
        /// Convert a geometric dataset to a new one adjusted to a different gloss component level.
        /// </summary>
        /// <param name="measurement">Measurement geometry data set to convert.</param>
        /// <param name="gloss">Gloss component of the new measurement data set.</param>
        /// <returns>A new version of the geometry data set adjusted to the glosss component.</returns>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        { return measurement as CM3600DIn<R>; }
        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>The instrument type long name.</returns>
        public override string ToString() { return LongName; }
        /// <summary>
        /// Initializes a new instance of the <see cref="CM3600DInFactory"/> class.
        /// </summary>
        /// <param name="context">The description of the encoded data.</param>
        protected CM3600DInFactory(DecodeContext context) : base(context, references) { }
        /// <summary>
        /// Decodes serialized data.
        /// </summary>
        /// <param name="context">The description of the encoded data to decode.</param>
        /// <returns>The deserialized original object.</returns>
        public new static CM3600DInFactory Decode(DecodeContext context)
        {
            // The leading Int32 tells a new object apart from a back-reference: a negative value
            // means the factory's data follows in the stream, and any other value is an index of
            // an object already decoded in this context.
            try
            {
                var refnr = context.ReadInt32();
                // A back-reference must point to a CM3600DInFactory; any other type there throws
                // InvalidCastException.
                return refnr < 0 ? new CM3600DInFactory(context) : (CM3600DInFactory)context[refnr];
            }
            catch (Exception ex)
            {
                // A null context first fails at ReadInt32 and is only then reported as
                // ArgumentNullException, with that failure as the inner exception.
                if (context == null) { throw new ArgumentNullException(nameof(context), ex); }
                throw ex;
            }
        }
    }
}
