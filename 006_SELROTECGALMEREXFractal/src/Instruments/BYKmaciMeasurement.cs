using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Represents a measurement performed by a <c>BYK-mac i</c> instrument.
    /// </summary>
    [Serializable]
    public class BYKmaciMeasurement : Measurement, IBYKmaciMeasurement
    {
        /// <summary>
        /// Obsolete. Initializer.
        /// </summary>
        static BYKmaciMeasurement()
        {
            // One XmlSerializer for the type is built here and shared by SetInstrumentSpecificData
            // and GetInstrumentSpecificData, so the costly serializer setup happens once per
            // AppDomain rather than on every load or save.
            Serializer = new XmlSerializer(typeof(BYKmaciSpecificData));

            // Add obsolete geometries to IBYKmacMeasurement
            BYKmaciFactory.Create(0, 0, 0, 0, 0, 0);
            // Dictionary.Add throws on a duplicate key. If any of these names is already
            // registered, type initialization fails and every later use of BYKmaciMeasurement
            // throws TypeInitializationException. The factory call above runs first, so keep it
            // before these lines.
            MeasurementGeometry.Geometries.Add("BYK-mac i -15°", BYKmaciFactory.GeoMin15);
            MeasurementGeometry.Geometries.Add("BYK-mac i +15°", BYKmaciFactory.GeoPlus15);
            MeasurementGeometry.Geometries.Add("BYK-mac i 25°", BYKmaciFactory.Geo25);
            MeasurementGeometry.Geometries.Add("BYK-mac i 45°", BYKmaciFactory.Geo45);
            MeasurementGeometry.Geometries.Add("BYK-mac i 75°", BYKmaciFactory.Geo75);
            MeasurementGeometry.Geometries.Add("BYK-mac i 110°", BYKmaciFactory.Geo110);
        }

        /// <summary>
        /// For inheriting classes only.
        /// </summary>
        protected BYKmaciMeasurement() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of measurement. Shouldn't be empty or consist solely of whitespace characters.</param>
        /// <param name="instrumentID">Instrument ID. Can't be empty or consist solely of whitespace characters.</param>
        /// <param name="calibrated">Whether the instrument was calibrated during the time of this measurement.</param>
        /// <param name="geometries">Geometries of the measurement. Can't be null or empty.</param>
        public BYKmaciMeasurement(string name, string instrumentID, bool calibrated, BYKmaci<R> geometries,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null)
            : this(name, instrumentID, calibrated, geometries,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                gloss, info)
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of measurement. Shouldn't be empty or consist solely of whitespace characters.</param>
        /// <param name="instrumentID">Instrument ID. Can't be empty or consist solely of whitespace characters.</param>
        /// <param name="calibrated">Whether the instrument was calibrated during the time of this measurement.</param>
        /// <param name="geometries">Geometries of the measurement. Can't be null or empty.</param>
        public BYKmaciMeasurement(string name, string instrumentID, bool calibrated, BYKmaci<R> geometries,
            float? diffuseCoarseness, float? coarseness,
            float? glints25, float? glints45, float? glints75,
            float? graininess,
            float? sparklingGrade15, float? sparklingIntensity15, float? sparklingArea15,
            float? sparklingGrade45, float? sparklingIntensity45, float? sparklingArea45,
            float? sparklingGrade75, float? sparklingIntensity75, float? sparklingArea75,
            float? intEmission,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null)
            : this(name, instrumentID, calibrated, geometries,
                diffuseCoarseness, coarseness, glints25, glints45, glints75, graininess, sparklingGrade15, sparklingIntensity15, sparklingArea15, sparklingGrade45, sparklingIntensity45, sparklingArea45, sparklingGrade75, sparklingIntensity75, sparklingArea75, intEmission,
                null, null, null, null, null, null, gloss, info)
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of measurement. Shouldn't be empty or consist solely of whitespace characters.</param>
        /// <param name="instrumentID">Instrument ID. Can't be empty or consist solely of whitespace characters.</param>
        /// <param name="calibrated">Whether the instrument was calibrated during the time of this measurement.</param>
        /// <param name="geometries">Geometries of the measurement. Can't be null or empty.</param>
        public BYKmaciMeasurement(string name, string instrumentID, bool calibrated, BYKmaci<R> geometries,
            float? diffuseCoarseness, float? coarseness,
            float? glints25, float? glints45, float? glints75,
            float? graininess,
            float? sparklingGrade15, float? sparklingIntensity15, float? sparklingArea15,
            float? sparklingGrade45, float? sparklingIntensity45, float? sparklingArea45,
            float? sparklingGrade75, float? sparklingIntensity75, float? sparklingArea75,
            float? intEmission,
            string imagesPath, string imageDiffuse8, string image15, string image45, string image75,
            BYKmacTextureData textureData = null, GeometriesBase<float> gloss = null, InstrumentInfo info = null,
            string creator = null, DateTime? created = null)
            : base(name, "BYK-mac i", instrumentID, calibrated, geometries, gloss, info)
        {
            // Null means no creator and keeps the base value. An empty or whitespace-only string
            // is rejected.
            if (creator != null && string.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", nameof(creator));

            // Set fields
            this.TextureData = textureData;
            // Assigning through the TextureData setter also discards any encoded texture buffer.
            this.DiffuseCoarseness = diffuseCoarseness;
            this.Coarseness = coarseness;
            this.Glints25 = glints25;
            this.Glints45 = glints45;
            this.Glints75 = glints75;
            this.Graininess = graininess;
            this.SparklingGrade15 = sparklingGrade15;
            this.SparklingIntensity15 = sparklingIntensity15;
            this.SparklingArea15 = sparklingArea15;
            this.SparklingGrade45 = sparklingGrade45;
            this.SparklingIntensity45 = sparklingIntensity45;
            this.SparklingArea45 = sparklingArea45;
            this.SparklingGrade75 = sparklingGrade75;
            this.SparklingIntensity75 = sparklingIntensity75;
            this.SparklingArea75 = sparklingArea75;
            this.IntEmission = intEmission;

            // Image paths are stored as given. No check is made that the files exist or lie under
            // ImagesPath.
            this.ImagesPath = imagesPath;
            this.ImageDiffuse8 = imageDiffuse8;
            this.Image15 = image15;
            this.Image45 = image45;
            this.Image75 = image75;

            // Created and Creator only override the base values when supplied. Null keeps whatever
            // the base constructor set.
            if (created is not null)
                this.Created = created.Value;
            if (creator is not null)
                this.Creator = creator;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public BYKmaciMeasurement(IMeasurement source)
            : base(source)
        {
            // A null source makes the member access below throw. That exception is caught and
            // reported as ArgumentNullException, with the original exception as inner exception.
            // Other failures, including the instrument-type check, are rethrown.
            try
            {
                // Check input
                if (source.InstrumentType != "BYK-mac i") throw new ArgumentException("Instrument type of source measurement is not BYK-mac i.", nameof(source));

                // In case of copy constructor
                if (source is BYKmaciMeasurement m)
                {
                    // Texture data is shared by reference with the source rather than deep-copied.
                    this.TextureData = m.TextureData;
                    this.DiffuseCoarseness = m.DiffuseCoarseness;
                    this.Coarseness = m.Coarseness;
                    this.Glints25 = m.Glints25;
                    this.Glints45 = m.Glints45;
                    this.Glints75 = m.Glints75;
                    this.Graininess = m.Graininess;
                    this.SparklingGrade15 = m.SparklingGrade15;
                    this.SparklingIntensity15 = m.SparklingIntensity15;
                    this.SparklingArea15 = m.SparklingArea15;
                    this.SparklingGrade45 = m.SparklingGrade45;
                    this.SparklingIntensity45 = m.SparklingIntensity45;
                    this.SparklingArea45 = m.SparklingArea45;
                    this.SparklingGrade75 = m.SparklingGrade75;
                    this.SparklingIntensity75 = m.SparklingIntensity75;
                    this.SparklingArea75 = m.SparklingArea75;
                    this.IntEmission = m.IntEmission;

                    // Image paths are copied as is. The folder is not recomputed as it is for
                    // generic sources below.
                    this.ImagesPath = m.ImagesPath;
                    this.ImageDiffuse8 = m.ImageDiffuse8;
                    this.Image15 = m.Image15;
                    this.Image45 = m.Image45;
                    this.Image75 = m.Image75;
                }
                else
                {
                    // In case of generic IMeasurement
                    foreach (var data in source.SpecificData)
                        switch (data.Key)
                        {
                            // "as float?" only accepts a boxed float. A boxed double, an int or a
                            // string becomes null instead of being converted, so the source must
                            // store these values exactly as float, as SpecificData does. Unknown
                            // keys are ignored.
                            case nameof(DiffuseCoarseness): this.DiffuseCoarseness = data.Value as float?; break;
                            case nameof(Coarseness): this.Coarseness = data.Value as float?; break;
                            case nameof(Glints25): this.Glints25 = data.Value as float?; break;
                            case nameof(Glints45): this.Glints45 = data.Value as float?; break;
                            case nameof(Glints75): this.Glints75 = data.Value as float?; break;
                            case nameof(Graininess): this.Graininess = data.Value as float?; break;
                            case nameof(SparklingGrade15): this.SparklingGrade15 = data.Value as float?; break;
                            case nameof(SparklingIntensity15): this.SparklingIntensity15 = data.Value as float?; break;
                            case nameof(SparklingArea15): this.SparklingArea15 = data.Value as float?; break;
                            case nameof(SparklingGrade45): this.SparklingGrade45 = data.Value as float?; break;
                            case nameof(SparklingIntensity45): this.SparklingIntensity45 = data.Value as float?; break;
                            case nameof(SparklingArea45): this.SparklingArea45 = data.Value as float?; break;
                            case nameof(SparklingGrade75): this.SparklingGrade75 = data.Value as float?; break;
                            case nameof(SparklingIntensity75): this.SparklingIntensity75 = data.Value as float?; break;
                            case nameof(SparklingArea75): this.SparklingArea75 = data.Value as float?; break;
                            case nameof(IntEmission): this.IntEmission = data.Value as float?; break;
                            // The value is assigned through dynamic, so a value of the wrong type
                            // fails at run time inside the setter instead of becoming null.
                            case nameof(TextureData): this.TextureData = data.Value as dynamic; break;
                        }

                    // The common folder is taken from the first picture's directory. Any later
                    // picture whose path does not start with that folder turns ImagesPath into an
                    // empty string. Because every string starts with "", it then stays empty.
                    // Example: C:\m\a.png and C:\m\b.png give "C:\m". Adding D:\x.png gives "".
                    // With no pictures it stays null, so Pictures returns NoPictures. An empty
                    // string still exposes the pictures.
                    this.ImagesPath = null;
                    foreach (var picture in source.Pictures)
                        if (this.ImagesPath == null) this.ImagesPath = Path.GetDirectoryName(picture.Value);
                        else if (!picture.Value.StartsWith(this.ImagesPath, StringComparison.Ordinal)) this.ImagesPath = string.Empty;

                    // These keys must match the ones produced by Pictures, so that converting
                    // between sources keeps each image on its angle. Other keys are ignored.
                    foreach (var picture in source.Pictures)
                        switch (picture.Key)
                        {
                            // The key "D/8°" is mapped to the diffuse image. The angle keys map to
                            // the matching fixed-angle images.
                            case "D/8°": this.ImageDiffuse8 = picture.Value; break;
                            case "15°": this.Image15 = picture.Value; break;
                            case "45°": this.Image45 = picture.Value; break;
                            case "75°": this.Image75 = picture.Value; break;
                        }
                }
            }
            catch (Exception ex)
            {
                if (source == null) throw new ArgumentNullException(nameof(source), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Creates a new <see cref="BYKmaciMeasurement"/> with values from <paramref name="measurement"/>.
        /// </summary>
        [Obsolete("IBYKmaciMeasurement will be removed soon.")]
        public BYKmaciMeasurement(IBYKmaciMeasurement measurement, string name = "Unknown", string instrumentID = "Unknown")
            : this(name, instrumentID, true, new BYKmaci<R>(new Geometries<R>()
            {
                { BYKmaciFactory.GeoMin15, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, measurement.Geo15Neg.Select(c => c.Value).ToArray()) },
                { BYKmaciFactory.GeoPlus15, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, measurement.Geo15Pos.Select(c => c.Value).ToArray()) },
                { BYKmaciFactory.Geo25, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, measurement.Geo25.Select(c => c.Value).ToArray()) },
                { BYKmaciFactory.Geo45, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, measurement.Geo45.Select(c => c.Value).ToArray()) },
                { BYKmaciFactory.Geo75, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, measurement.Geo75.Select(c => c.Value).ToArray()) },
                { BYKmaciFactory.Geo110, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, measurement.Geo110.Select(c => c.Value).ToArray()) }
            }),
            measurement.DiffuseCoarseness, measurement.Coarseness, measurement.Glints25, measurement.Glints45, measurement.Glints75, measurement.Graininess,
            measurement.SparklingGrade15, measurement.SparklingIntensity15, measurement.SparklingArea15,
            measurement.SparklingGrade45, measurement.SparklingIntensity45, measurement.SparklingArea45,
            measurement.SparklingGrade75, measurement.SparklingIntensity75, measurement.SparklingArea75,
            measurement.IntEmission) { }

        /// <summary>
        /// Converts a given measurement to BYKmaciMeasurement if possible.
        /// If conversion is not possible, returns null.
        /// </summary>
        public static BYKmaciMeasurement ConvertOrNull(IMeasurement measurement)
        {
            // An instance that is already a BYKmaciMeasurement is returned as is, not copied, so
            // changes through either reference affect both. A null argument throws at the
            // instrument-type check.
            var m = measurement as BYKmaciMeasurement;

            if(m is null)
            {
                // Sources from any other instrument return null here, so the copy constructor's
                // ArgumentException is never reached from this method.
                if (measurement.InstrumentType != "BYK-mac i")
                    return null;
                m = new BYKmaciMeasurement(measurement);
            }

            return m;
        }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? DiffuseCoarseness { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Coarseness { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Glints25 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Glints45 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Glints75 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Graininess { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingGrade15 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingIntensity15 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingArea15 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingGrade45 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingIntensity45 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingArea45 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingGrade75 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingIntensity75 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingArea75 { get; protected set; }

        /// <summary>
        /// Gets a nullable value of float measured during this measurement.
        /// </summary>
        public float? IntEmission { get; protected set; }

        /// <summary>
        /// Gets a path to where the measurement images for this measurement are stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string ImagesPath { get; protected set; }

        /// <summary>
        /// Gets a full path to where the diffuse-direct images for this measurement are stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string ImageDiffuse8 { get; protected set; }

        /// <summary>
        /// Gets a full path to where the 15° image for this measurement is stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string Image15 { get; protected set; }

        /// <summary>
        /// Gets a full path to where the 45° image for this measurement is stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string Image45 { get; protected set; }

        /// <summary>
        /// Gets a full path to where the 75° image for this measurement is stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string Image75 { get; protected set; }

        /// <summary>
        /// Gets specific data for BYK-mac i measurements.
        /// </summary>
        public override IReadOnlyDictionary<string, object> SpecificData
        {
            // A new dictionary is built on every read. Only non-null values are added, so a
            // missing key means the value was not measured. Each value other than the texture data
            // is a boxed float, which is the form the copy constructor reads back with "as float?".
            get
            {
                var data = new Dictionary<string, object>();

                if (this.DiffuseCoarseness != null) data.Add(nameof(DiffuseCoarseness), DiffuseCoarseness.Value);
                if (this.Coarseness != null) data.Add(nameof(Coarseness), Coarseness.Value);
                if (this.Glints25 != null) data.Add(nameof(Glints25), Glints25.Value);
                if (this.Glints45 != null) data.Add(nameof(Glints45), Glints45.Value);
                if (this.Glints75 != null) data.Add(nameof(Glints75), Glints75.Value);
                if (this.Graininess != null) data.Add(nameof(Graininess), Graininess.Value);

                if (this.SparklingGrade15 != null) data.Add(nameof(SparklingGrade15), SparklingGrade15.Value);
                if (this.SparklingIntensity15 != null) data.Add(nameof(SparklingIntensity15), SparklingIntensity15.Value);
                if (this.SparklingArea15 != null) data.Add(nameof(SparklingArea15), SparklingArea15.Value);
                if (this.SparklingGrade45 != null) data.Add(nameof(SparklingGrade45), SparklingGrade45.Value);
                if (this.SparklingIntensity45 != null) data.Add(nameof(SparklingIntensity45), SparklingIntensity45.Value);
                if (this.SparklingArea45 != null) data.Add(nameof(SparklingArea45), SparklingArea45.Value);
                if (this.SparklingGrade75 != null) data.Add(nameof(SparklingGrade75), SparklingGrade75.Value);
                if (this.SparklingIntensity75 != null) data.Add(nameof(SparklingIntensity75), SparklingIntensity75.Value);
                if (this.SparklingArea75 != null) data.Add(nameof(SparklingArea75), SparklingArea75.Value);

                if (this.IntEmission != null) data.Add(nameof(IntEmission), IntEmission.Value);
                if (this.TextureData != null) data.Add(nameof(TextureData), TextureData);

                return new ReadOnlyDictionary<string, object>(data);
            }
        }
        /// <summary>
        /// Returns <see cref="ImagesPath"/>.
        /// </summary>
        public override string PictureStorage => ImagesPath;
        /// <summary>
        /// Gets a readonly dictionary of max 4 pictures: (key, value) = ("D/8°", <see cref="ImageDiffuse8"/>), ("15°", <see cref="Image15"/>), ("45°", <see cref="Image45"/>) and ("75°", <see cref="Image75"/>).
        /// </summary>
        public override IReadOnlyDictionary<string, string> Pictures
        {
            get
            {
                // A null ImagesPath hides every image, even when the individual image paths are
                // set. An empty ImagesPath does not hide them.
                if (this.ImagesPath is null) return NoPictures;

                // At most four entries, so the capacity is fixed at four. Null image paths are
                // left out rather than stored as null values.
                var dict = new Dictionary<string, string>(4);
                if (this.ImageDiffuse8 is not null) dict.Add("D/8°", ImageDiffuse8);
                if (this.Image15 is not null) dict.Add("15°", Image15);
                if (this.Image45 is not null) dict.Add("45°", Image45);
                if (this.Image75 is not null) dict.Add("75°", Image75);
                return new ReadOnlyDictionary<string, string>(dict);
            }
        }

        /// <summary>
        /// Gets a collection of measured features at -15° geometry.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo15Neg => ((IMeasurement)this).Geometries.Single(g => g.Geometry == BYKmaciFactory.GeoMin15.ToString(true)).Values;
        /// <summary>
        /// Gets a collection of measured features at +15° geometry.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo15Pos => ((IMeasurement)this).Geometries.Single(g => g.Geometry == BYKmaciFactory.GeoPlus15.ToString(true)).Values;
        /// <summary>
        /// Gets a collection of measured features at 25° geometry.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo25 => ((IMeasurement)this).Geometries.Single(g => g.Geometry == BYKmaciFactory.Geo25.ToString(true)).Values;
        /// <summary>
        /// Gets a collection of measured features at 45° geometry.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo45 => ((IMeasurement)this).Geometries.Single(g => g.Geometry == BYKmaciFactory.Geo45.ToString(true)).Values;
        /// <summary>
        /// Gets a collection of measured features at 75° geometry.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo75 => ((IMeasurement)this).Geometries.Single(g => g.Geometry == BYKmaciFactory.Geo75.ToString(true)).Values;
        /// <summary>
        /// Gets a collection of measured features at 110° geometry.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo110 => ((IMeasurement)this).Geometries.Single(g => g.Geometry == BYKmaciFactory.Geo110.ToString(true)).Values;

        /// <summary>
        /// Loads the instrument specific data into specific data fields.
        /// </summary>
        internal override void SetInstrumentSpecificData()
        {
            // DTD processing is prohibited and no resolver is set, so entity declarations and
            // external references in the stored XML are never expanded or fetched. Malformed XML
            // makes Deserialize throw InvalidOperationException.
            var serializer = Serializer;
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            var specificData = serializer.Deserialize(XmlReader.Create(new StringReader(this.InstrumentSpecificData), settings)) as BYKmaciSpecificData;
            // A null result leaves every field unchanged instead of clearing it.
            if (specificData is null) return; // ERROR! ERR41: Invalid instrument-specific XML-data

            // Save deserialized instrument specific data
            this.DiffuseCoarseness = specificData.DiffuseCoarseness;
            this.Coarseness = specificData.Coarseness;
            this.Glints25 = specificData.Glints25;
            this.Glints45 = specificData.Glints45;
            this.Glints75 = specificData.Glints75;
            this.Graininess = specificData.Graininess;
            this.SparklingGrade15 = specificData.SparklingGrade15;
            this.SparklingIntensity15 = specificData.SparklingIntensity15;
            this.SparklingArea15 = specificData.SparklingArea15;
            this.SparklingGrade45 = specificData.SparklingGrade45;
            this.SparklingIntensity45 = specificData.SparklingIntensity45;
            this.SparklingArea45 = specificData.SparklingArea45;
            this.SparklingGrade75 = specificData.SparklingGrade75;
            this.SparklingIntensity75 = specificData.SparklingIntensity75;
            this.SparklingArea75 = specificData.SparklingArea75;
            this.IntEmission = specificData.IntEmission;

            // Texture data is not part of this XML. It travels in its own encoded buffer, see
            // EncodeTextureData.
            this.ImageDiffuse8 = specificData.ImageDiffuse8;
            this.ImagesPath = specificData.ImagesPath;
            this.Image15 = specificData.Image15;
            this.Image45 = specificData.Image45;
            this.Image75 = specificData.Image75;
        }

        /// <summary>
        /// Encodes the instrument specific data into an XML string.
        /// </summary>
        internal override string GetInstrumentSpecificData()
        {
            // Add namespaces
            var sb = new StringBuilder();
            // An empty prefix mapped to an empty namespace stops the serializer from writing the
            // xsi and xsd namespace declarations on the root element.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            var serializer = Serializer;
            var data = new BYKmaciSpecificData()
            {
                Coarseness = this.Coarseness,
                DiffuseCoarseness = this.DiffuseCoarseness,
                Glints25 = this.Glints25,
                Glints45 = this.Glints45,
                Glints75 = this.Glints75,
                Graininess = this.Graininess,
                SparklingGrade15 = this.SparklingGrade15,
                SparklingIntensity15 = this.SparklingIntensity15,
                SparklingArea15 = this.SparklingArea15,
                SparklingGrade45 = this.SparklingGrade45,
                SparklingIntensity45 = this.SparklingIntensity45,
                SparklingArea45 = this.SparklingArea45,
                SparklingGrade75 = this.SparklingGrade75,
                SparklingIntensity75 = this.SparklingIntensity75,
                SparklingArea75 = this.SparklingArea75,
                IntEmission = this.IntEmission,

                Image15 = this.Image15,
                Image45 = this.Image45,
                Image75 = this.Image75,
                ImageDiffuse8 = this.ImageDiffuse8,
                ImagesPath = this.ImagesPath
            };
            // StringWriter reports UTF-16 as its encoding, so the XML declaration in the returned
            // string names utf-16.
            serializer.Serialize(new StringWriter(sb), data, ns);
            return sb.ToString();
        }

        #region TextureData

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BYKmacTextureData cacheTextureData;

        /// <summary>
        /// Gets the <see cref="BYKmacTextureData"/> of this measurement.
        /// </summary>
        public BYKmacTextureData TextureData
        {
            // Texture data is decoded lazily from the encoded buffer on first read and then
            // cached. Later reads return the cache without decoding again. Both may be null, in
            // which case null is returned.
            get
            {
                // If is already cached, return that
                if (this.cacheTextureData != null)
                    return this.cacheTextureData;

                // Check if there is stored data to decode
                if (this.bufferTextureData != null)
                    lock (this.bufferTextureData) // To ensure thread safety
                        using (var memory = new MemoryStream(this.bufferTextureData))
                        {
                            // The lock is taken on the buffer array itself. Two threads reading
                            // together therefore decode one at a time, although the second may
                            // decode again if it passed the cache check before the first finished.
                            var cx = new DecodeContext(memory);
                            this.cacheTextureData = new BYKmacTextureData(cx);
                        }

                // Returns cache no matter what
                return this.cacheTextureData;
            }
            // Setting texture data drops the encoded buffer so that a stale encoding is never kept
            // next to a newer object. Encoding is deferred until EncodeTextureData runs.
            protected set
            {
                // Discard buffer since it will soon be outdated, won't encode until needed
                this.bufferTextureData = null;
                this.cacheTextureData = value;
            }
        }

        /// <summary>
        /// Encodes the TextureData field and replaces the buffer of this Measurement.
        /// </summary>
        protected override void EncodeTextureData()
        {
            // Encoding only happens when there is a cached object and no buffer yet. An existing
            // buffer is kept as it is, and a null cache leaves the buffer unchanged.
            if (this.bufferTextureData == null && cacheTextureData != null)
                lock (this.cacheTextureData) // To ensure thread safety
                    using (var memory = new MemoryStream())
                    {
                        using (var cx2 = new EncodeContext(memory))
                            cacheTextureData.Encode(cx2);

                        // ToArray copies the stream contents after the encode context is disposed,
                        // so any data it flushes on dispose is included.
                        bufferTextureData = memory.ToArray();
                    }
        }
        #endregion

        /// <summary>
        /// Returns true if the emission, graininess and all sparkling values of this measurement are set. Otherwise, false.
        /// </summary>
        public override bool HasDefaultSettings()
        {
            // Coarseness, diffuse coarseness and glints are not required. Only emission,
            // graininess and the nine sparkling values at 15°, 45° and 75° decide the result.
            if (IntEmission == null) return false;
            if (Graininess == null) return false;
            if (SparklingGrade15 == null) return false;
            if (SparklingIntensity15 == null) return false;
            if (SparklingArea15 == null) return false;
            if (SparklingGrade45  == null) return false;
            if (SparklingIntensity45 == null) return false;
            if (SparklingArea45 == null) return false;
            if (SparklingGrade75 == null) return false;
            if (SparklingIntensity75 == null) return false;
            if (SparklingArea75 == null) return false;
            return true;
        }

        /// <summary>
        /// Assigned only in the static constructor and shared by all instances.
        /// </summary>
        readonly static XmlSerializer Serializer;
    }

    /// <summary>
    /// Encapsulates data items that are specific for <see cref="BYKmaciMeasurement"/>.
    /// </summary>
    [Serializable]
    public class BYKmaciSpecificData
    {
        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? DiffuseCoarseness { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Coarseness { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Glints25 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Glints45 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Glints75 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? Graininess { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingGrade15 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingIntensity15 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingArea15 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingGrade45 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingIntensity45 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingArea45 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingGrade75 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingIntensity75 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? SparklingArea75 { get; set; }

        /// <summary>
        /// Gets or sets a nullable value of float measured during this measurement.
        /// </summary>
        public float? IntEmission { get; set; }

        #region Image paths

        /// <summary>
        /// Gets or sets a path to where the measurement images for this measurement are stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string ImagesPath { get; set; }

        /// <summary>
        /// Gets or sets a full path to where the diffuse-direct images for this measurement are stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string ImageDiffuse8 { get; set; }

        /// <summary>
        /// Gets or sets a full path to where the 15° image for this measurement is stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string Image15 { get; set; }

        /// <summary>
        /// Gets or sets a full path to where the 45° image for this measurement is stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string Image45 { get; set; }

        /// <summary>
        /// Gets or sets a full path to where the 75° image for this measurement is stored locally.
        /// Returns null if no images are stored.
        /// </summary>
        public string Image75 { get; set; }
        #endregion
    }
}
