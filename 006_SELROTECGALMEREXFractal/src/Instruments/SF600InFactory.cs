using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Selvera Spectrophotomer Factory 
	/// </summary>
	[Serializable]
	public class SF600InFactory : SpectrophotometerType
	{
		#region Fields

		/// <summary>
		/// The name of the Selvera Spectrophotometer
		/// </summary>
		public const string LongName = "Selvera SF600 In";

		/// <summary>
		/// The geometry insertion
		/// </summary>
		internal static readonly IDictionary<string, GeometriesBase<R>> references;

		/// <summary>
		/// The wavelength sampling and range.
		/// </summary>
		public static readonly Range Range = new Range(400, 31, 10, false);

		/// <summary>
		/// The default aperture
		/// </summary>
		public static readonly Aperture DefaultAperture = Aperture.LAV;

		/// <summary>
		/// The geometry Definition for the SF600.
		/// </summary>
		public static readonly Geometry Geo = new Geometry(0, 8, 0, 26, true, false);
		#endregion Fields

		/// <summary>
		/// Only one geometry is listed, so every measurement for this instrument holds exactly one
		/// entry keyed by Geo.
		/// </summary>
		public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

		/// <summary>
		/// The weights are wrapped in the single SF600 geometry through Create, so they line up
		/// with measurements made on this instrument.
		/// </summary>
		public static readonly GeometriesTyped<LCHweights> WadeSF600In = Create(new LCHweights(1, 1.5, 1, 1));

		#region Geometries

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> Tin = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.433254391d, 0.645910978d, 0.747962058d, 0.761787653d, 0.760410488d, 0.756233931d, 0.752275884d, 0.748796284d, 0.744330764d, 0.739082217d, 0.735521615d, 0.730451584d, 0.725490034d, 0.720746517d, 0.715861738d, 0.710996449d, 0.705851912d, 0.70043993d, 0.698455215d, 0.690347731d, 0.686205328d, 0.681901157d, 0.675982416d, 0.670697749d, 0.666390717d, 0.661798477d, 0.657425106d, 0.652412772d, 0.649854779d, 0.642874181d, 0.638741076d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> HteWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.433254391d, 0.645910978d, 0.747962058d, 0.761787653d, 0.760410488d, 0.756233931d, 0.752275884d, 0.748796284d, 0.744330764d, 0.739082217d, 0.735521615d, 0.730451584d, 0.725490034d, 0.720746517d, 0.715861738d, 0.710996449d, 0.705851912d, 0.70043993d, 0.698455215d, 0.690347731d, 0.686205328d, 0.681901157d, 0.675982416d, 0.670697749d, 0.666390717d, 0.661798477d, 0.657425106d, 0.652412772d, 0.649854779d, 0.642874181d, 0.638741076d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> HteBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.074017987d, 0.081436418d, 0.084820122d, 0.086094841d, 0.086534157d, 0.086488545d, 0.086310342d, 0.086258307d, 0.086068355d, 0.085716046d, 0.085511714d, 0.085100293d, 0.084865622d, 0.084370762d, 0.083921961d, 0.082552537d, 0.081510007d, 0.080257207d, 0.079698481d, 0.078506023d, 0.07780055d, 0.077089779d, 0.07671494d, 0.076603107d, 0.076651856d, 0.076896153d, 0.077244341d, 0.077210747d, 0.076969571d, 0.076641791d, 0.076329701d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> LenetaWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.711903095d, 0.737644255d, 0.758449614d, 0.775462091d, 0.791843176d, 0.806868672d, 0.820152223d, 0.83104372d, 0.842588842d, 0.850444555d, 0.8585096d, 0.863837183d, 0.867788076d, 0.872022569d, 0.873846054d, 0.876442909d, 0.877682269d, 0.879680634d, 0.885643303d, 0.882681191d, 0.886796534d, 0.889119089d, 0.892654657d, 0.897508025d, 0.902570188d, 0.906629145d, 0.910678387d, 0.912361681d, 0.913283408d, 0.912169218d, 0.91434741d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> LenetaBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.058662884d, 0.058547016d, 0.058514856d, 0.058469348d, 0.058673121d, 0.058576435d, 0.058466259d, 0.058523044d, 0.058552582d, 0.058415812d, 0.058538415d, 0.058624811d, 0.058789305d, 0.058958091d, 0.059296545d, 0.059335262d, 0.059490409d, 0.059710957d, 0.060203563d, 0.060160298d, 0.060486577d, 0.060694799d, 0.061035328d, 0.061308369d, 0.061583545d, 0.061808214d, 0.061994776d, 0.062067125d, 0.062426317d, 0.062929504d, 0.063429445d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> BykoWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.679920554d, 0.708017051d, 0.730068922d, 0.748223841d, 0.76534903d, 0.781500399d, 0.795244098d, 0.804894328d, 0.814693213d, 0.82210511d, 0.830745697d, 0.835220218d, 0.838626087d, 0.842171133d, 0.843212545d, 0.842487931d, 0.837539613d, 0.834692478d, 0.841413796d, 0.842442751d, 0.846299648d, 0.847699285d, 0.84987551d, 0.855942249d, 0.864647985d, 0.872766614d, 0.878574193d, 0.880586922d, 0.87915957d, 0.876628399d, 0.878733575d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> BykoBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.055484466d, 0.055168472d, 0.055027027d, 0.054755479d, 0.054736786d, 0.054377865d, 0.054007709d, 0.053792261d, 0.053526692d, 0.053131897d, 0.05296018d, 0.052764539d, 0.052733805d, 0.052658737d, 0.052742507d, 0.052494921d, 0.052364659d, 0.052243017d, 0.052369252d, 0.052003011d, 0.051989879d, 0.051850006d, 0.051761705d, 0.051643856d, 0.051469442d, 0.051170543d, 0.050959509d, 0.050667875d, 0.050714336d, 0.050951105d, 0.051027831d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> CoilWhite = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.420940d, 0.692696d, 0.851350d, 0.883058d, 0.880318d, 0.878586d, 0.875411d, 0.871780d, 0.868637d, 0.864820d, 0.861184d, 0.857174d, 0.853533d, 0.849042d, 0.845102d, 0.841166d, 0.837342d, 0.832920d, 0.829444d, 0.824683d, 0.820834d, 0.816509d, 0.812055d, 0.807151d, 0.802334d, 0.798387d, 0.794033d, 0.788968d, 0.784741d, 0.779952d, 0.773795d }));

		/// <summary>
		/// The Geometry for the SF600
		/// </summary>
		public static readonly SF600In<R> CoilBlack = Create(new R(R.DefaultGlossCorrection, Range, new[] { 0.050208d, 0.049839d, 0.050114d, 0.050303d, 0.049935d, 0.049862d, 0.049638d, 0.049499d, 0.049391d, 0.049165d, 0.049069d, 0.048971d, 0.048850d, 0.048678d, 0.048574d, 0.048544d, 0.048571d, 0.048415d, 0.048291d, 0.048404d, 0.048255d, 0.048088d, 0.048101d, 0.048062d, 0.047926d, 0.047815d, 0.047692d, 0.047369d, 0.047522d, 0.047905d, 0.047864d }));

		#endregion //Geometries
		/// <summary>
		/// Gets the wavelength sampling and range.
		/// </summary>
		/// <returns>Range.</returns>
		public override Range GetRange()
		{
			// Returns the static Range, so every instance of this factory shares the same
			// wavelength sampling.
			return Range;
		}

		#region Modules

		/// <summary>
		/// Gets the Wade modul.
		/// </summary>
		/// <value>The Wade formular parameters.</value>
		public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
		{
			// The key string is the label this Wade weighting is exposed under, and the value is
			// the shared static weight set.
			get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeSF600In); }
		}
		#endregion Modules
        public override GeometriesBase<R> Background
        {
            // The tin panel reading serves as the background reference, so changing Tin also
            // changes the background.
            get { return Tin; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SF600InFactory"/> class.
        /// </summary>
        /// <exception cref="Exceptions.FractalException">Could not register.</exception>
        static SF600InFactory()
        {
			// The static fields above are initialised in textual order before this constructor
			// body runs, so every panel reading exists when the table is built. The keys are the
			// panel names callers look up, and a duplicate key would make the dictionary
			// initializer throw.
			references = new Dictionary<string, GeometriesBase<R>>
			{
				{"Leneta Black", LenetaBlack},
				{"Leneta White", LenetaWhite},
				{"Tin", Tin},
				{"HTE Black", HteBlack},
				{"HTE White", HteWhite},
				{"Byko Black", BykoBlack},
				{"Byko White", BykoWhite},
				{"Coil Black", CoilBlack},
				{"Coil White", CoilWhite}
			};
			// Registration happens only after references is filled, because registering may create
			// instances whose constructor reads references. A failed registration aborts type
			// initialisation, so later use of the type fails with a TypeInitializationException.
			if (!Register<SF600InFactory>(LongName))
				throw new FractalException("Could not register: " + LongName);
        }

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SF600InFactory" /> class.
		/// </summary>
		public SF600InFactory() : base(references, Create(Range)) { }

		#endregion Constructor

		#region Create measurement

		/// <summary>
		/// Wraps one value of any type under the single SF600 geometry, so the result always has
		/// exactly one entry.
		/// </summary>
		public static SF600In<T> Create<T>(T Geo)
		{
			// The capacity of 1 matches the single geometry. The class field Geo is named in full
			// because the parameter of the same name hides it.
			return new SF600In<T>(new Geometries<T>(1) { { SF600InFactory.Geo, Geo } });
		}

		/// <summary>
		/// Creates a new spectrophotometer measurement.
		/// </summary>
		/// <param name="name">The name of the new measurement.</param>
		/// <param name="instrumentID">The instrument identifier.</param>
		/// <param name="calibrated">if set to <c>true</c> [calibrated].</param>
		/// <param name="geometries">The R-geometries.</param>
		/// <param name="gloss">The gloss geometries if any of the geometries includes a gloss angle.</param>
		/// <param name="info">Instrument information.</param>
		/// <returns>Measurement.</returns>
		/// <exception cref="System.ArgumentNullException">geometries</exception>
		public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries,
			GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null)
		{
			// The null check is postponed to the failure path, so a successful call does no extra
			// work. A null geometries argument only surfaces as whatever the construction throws,
			// which is then rewrapped.
			try
			{
				// New measurements start with an undefined aperture, so HasDefaultSettings reports
				// false until an aperture is set or read back from stored data.
				return new SF600InMeasurement(name, instrumentID, calibrated, new SF600In<R>(geometries), Aperture.Undefined, gloss, info);
			}
			catch (Exception e)
			{
				// A null argument is reported as ArgumentNullException with the original failure
				// as its inner exception. Any other failure is rethrown unchanged with its stack
				// trace.
				if (geometries == null)
					throw new ArgumentNullException("geometries", e);
				throw;
			}
		}
		#endregion Create measurement

		#region Recreate geometries

		/// <summary>
		/// Recreates geometries of specified geometry or measurement.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns>GeometriesTyped&lt;R&gt;.</returns>
		/// <exception cref="System.ArgumentException">source is not an Selvera SF600 In</exception>
		public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
		{
			// Refuses geometries that do not match this instrument, so the SF600In constructor
			// never sees a foreign layout.
			if (!source.Is(this))
				throw new ArgumentException("source is not an Selvera SF600 In");
			return new SF600In<T>(source);
		}

		#endregion Recreate geometries

		#region Converter

		/// <summary>
		/// Converts the geometries into another format (if supported). 
		/// </summary>
		/// <param name="measurement">The measurement.</param>
		/// <param name="gloss">The gloss angle (only used for Reference Calibration converters).</param>
		/// <returns>Geometries in new format.</returns>
		public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
		{
			//Nothing to convert!
			return measurement as SF600In<R>;
		}

		#endregion Converter

		#region To string

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>SF600In.</returns>
		public override string ToString()
		{
			// The display name is the same string the factory registers under.
			return LongName;
		}

		#endregion To string

		#region Encoding and decoding

		/// <summary>
		/// Initializes a new instance of the <see cref="SF600InFactory" /> class.
		/// </summary>
		/// <param name="context">The starting context for decoding.</param>
		protected SF600InFactory(DecodeContext context) : base(context, references) { }

		/// <summary>
		/// Decodes the begining of a binary stream to a <see cref="SF600InFactory" />.
		/// </summary>
		/// <param name="context">The decode context.</param>
		/// <returns>SF600InFactory.</returns>
		/// <exception cref="System.ArgumentNullException">context</exception>
		public static SF600InFactory Decode(DecodeContext context)
		{
			// Same pattern as CreateMeasurement: a null context is only detected after ReadInt32
			// fails.
			try
			{
				// A negative index means a new object follows in the stream. A value of zero or
				// more points back to an object already decoded in this context.
				var casedIndex = context.ReadInt32();
				// The cast throws InvalidCastException if the referenced object is not an
				// SF600InFactory.
				return (casedIndex < 0) ? new SF600InFactory(context) : (SF600InFactory) context[casedIndex];
			}
			catch (Exception e)
			{
				if (context == null)
					throw new ArgumentNullException("context", e);
				throw;
			}
		}
		#endregion Encoding and decoding
	}

	#region Measurement

	/// <summary>
	/// A spectrophotometer measurement.
	/// </summary>
	[Serializable]
	public class SF600InMeasurement : Data.Measurement
	{
		#region Serializer

		/// <summary>
		/// The serializer that serializes Diffuse8SpecificData.
		/// </summary>
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));

		/// <summary>
		/// Initializes static members of the <see cref="SF600InMeasurement"/> class.
		/// </summary>
		static SF600InMeasurement()
		{
			// "Fake" a Measurment to init everything
			SF600InFactory.Create(0);
		}

		#endregion Serializer

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SF600InMeasurement" /> class.
		/// </summary>
		protected SF600InMeasurement() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="SF600InMeasurement" /> class.
        /// </summary>
        /// <param name="name">The measurement name or description.</param>
        /// <param name="instrumentID">The instrument identifier.</param>
        /// <param name="calibrated">if set to <c>true</c> the measurement is calibrated.</param>
        /// <param name="geometries">The color geometries.</param>
        /// <param name="aperture">The aperture.</param>
        /// <param name="gloss">The gloss geometries.</param>
        /// <param name="info">Instrument serial number and firmware version.</param>
        /// <param name="creator">The creator.</param>
        /// <param name="created">The time created.</param>
        /// <exception cref="System.ArgumentException">Creator contains only whitespace characters.</exception>
        public SF600InMeasurement(string name, string instrumentID, bool calibrated, SF600In<R> geometries, Aperture aperture, GeometriesBase<float> gloss = null,
			Data.InstrumentInfo info = null, string creator = null, DateTime? created = null)
			: base(name, "Selvera SF600 In", instrumentID, calibrated, geometries, gloss, info)
		{
			// The aperture is stored before validation, but if creator is rejected the exception
			// means no instance is returned anyway.
			Aperture = aperture;
			// Null keeps the creator set by the base class. An empty or whitespace-only string is
			// rejected instead of being stored.
			if (creator != null && String.IsNullOrWhiteSpace(creator)) throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
			// Created and Creator are only overwritten when supplied, so the base class defaults
			// stay in place otherwise.
			if (created != null) Created = created.Value;
			if (creator != null) Creator = creator;
		}

		/// <summary>
		/// Gets the aperture.
		/// </summary>
		/// <value>The aperture.</value>
		public Aperture Aperture { get; protected set; }


        /// <summary>
        /// Gets the instrument specific data.
        /// </summary>
        /// <value>The instrument specific data.</value>
        public override IReadOnlyDictionary<string, object> SpecificData
        {
            get
            {
                // A fresh dictionary is built on every read, so callers always see the current
                // Aperture and cannot change the stored value through it.
                return new Helper.ReadOnlyDictionary<string, object>(
                    new Dictionary<string, object>(1) 
            { 
                { "Aperture",Aperture }
            });
            }
        }

		#region Can save specific data

		/// <summary>
		/// Sets the instrument specific data.
		/// </summary>
		internal override void SetInstrumentSpecificData()
		{
			// InstrumentSpecificData must hold XML written by GetInstrumentSpecificData. Malformed
			// XML makes Deserialize throw, while a different root type gives null and leaves
			// Aperture unchanged.
			var res = Serializer.Deserialize(new StringReader(InstrumentSpecificData)) as Diffuse8SpecificData;
			if (res == null) return;
			Aperture = res.Aperture;
		}
		/// <summary>
		/// Gets the instrument specific data.
		/// </summary>
		/// <returns>System.String.</returns>
		internal override string GetInstrumentSpecificData()
		{
			// This writes XML text into the builder, and SetInstrumentSpecificData reads the same
			// format back.
			var re = new StringBuilder();
			var writer = new StringWriter(re);
			Serializer.Serialize(writer, new Diffuse8SpecificData { Aperture = Aperture });
			return re.ToString();
		}
		#endregion Can save specific data
		#endregion Constructor

        #region Converting constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SF600InMeasurement" /> class.
        /// </summary>
        /// <param name="source">The source measurement.</param>
        /// <exception cref="System.ArgumentNullException">source</exception>
        ///<exception cref="System.ArgumentException">Instrument type of source measurement is not Selvera SF600 In</exception>
        public SF600InMeasurement(IMeasurement source)
            : base(source)
        {
            try
            {
                // Only the instrument type is compared, so the base constructor has already copied
                // the data by the time a mismatch is rejected.
                if (source.InstrumentType != SF600InFactory.LongName)
                    throw new ArgumentException("Instrument type of source measurement is not " + SF600InFactory.LongName + ".", "source");
            }
            catch (Exception e)
            {
                // A null source fails inside the base constructor before this try block runs, so
                // this branch only rewraps failures raised here.
                if (source == null)
                    throw new ArgumentNullException("source", e);
                throw;
            }
        }

        /// <summary>
        /// Converts the specified measurement to a SF600 measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns>A SF600 measurement or <c>null</c> (if its not possible to convert)</returns>
        public static SF600InMeasurement ConvertOrNull(IMeasurement measurement)
        {
            // An object that is already an SF600InMeasurement is returned as it is, without making
            // a copy.
            var res = measurement as SF600InMeasurement;
            if (!(measurement is SF600InMeasurement))
            {
                // Returns null only when the instrument type does not match. A null measurement
                // makes this line throw NullReferenceException.
                if (measurement.InstrumentType != SF600InFactory.LongName) return null;
                res = new SF600InMeasurement(measurement);
            }
            return res;
        }

        #endregion
        public IEnumerable<KeyValuePair<int, double>> Geo
        {
            // Single throws unless exactly one geometry carries the SF600 geometry name.
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == SF600InFactory.Geo.ToString(true)).Values; }
        }
		public override bool HasDefaultSettings()
		{
			// Only the aperture counts as a setting, so an Undefined aperture is never the
			// default.
			return Aperture == SF600InFactory.DefaultAperture;
		}
	}

	#endregion Measurement
}
