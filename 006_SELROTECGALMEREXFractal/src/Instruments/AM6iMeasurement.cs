/*
 * Represents a single AM6i reading: the base Measurement carries the six spectral geometries, and
 * this class adds five optional scalar values (coarseness and glints), four optional image file
 * names with their folder, and lazily decoded texture data. The static constructor builds the
 * shared XML serializer and registers the six AM6i geometries in MeasurementGeometry.Geometries.
 * Values enter in four ways: through the constructors, by conversion from another IMeasurement
 * using the string keys below, by XML through SetInstrumentSpecificData, or by decoding the
 * texture buffer. GetInstrumentSpecificData writes the same ten properties back out as XML, and
 * the SpecificData and Pictures dictionaries expose them again under those same keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class AM6iMeasurement : Measurement, IAM6iMeasurement
    {
        /// <summary>
        /// These keys are used both to read a foreign measurement's SpecificData and to build this
        /// class's SpecificData, so renaming one breaks conversion of data already stored under the
        /// old name.
        /// </summary>
        private const string DiffuseCoarsenessKey = "DiffuseCoarseness";
        private const string CoarsenessKey        = "Coarseness";
        private const string Glints25Key          = "Glints25";
        private const string Glints45Key          = "Glints45";
        private const string Glints75Key          = "Glints75";
        /// <summary>
        /// Picture keys are shared in the same way by the conversion constructor and the Pictures
        /// property.
        /// </summary>
        private const string ImageDiffuse8Key     = "D/8°";
        private const string Image15Key           = "15°";
        private const string Image45Key           = "45°";
        private const string Image75Key           = "75°";
        /// <summary>
        /// Created once in the static constructor and used by both SetInstrumentSpecificData and
        /// GetInstrumentSpecificData.
        /// </summary>
        private static readonly XmlSerializer Serializer;

        static AM6iMeasurement()
        {
            Serializer = new XmlSerializer(typeof(AM6iSpecificData));
            // The returned value is discarded; the call runs before the registrations below read
            // the geometry fields of AM6iFactory.
            AM6iFactory.Create<int>(0, 0, 0, 0, 0, 0);
            // register geometries
            MeasurementGeometry.Geometries.Add("AM6i -15°", AM6iFactory.GeoMin15);
            MeasurementGeometry.Geometries.Add("AM6i +15°", AM6iFactory.GeoPlus15);
            MeasurementGeometry.Geometries.Add("AM6i 25°", AM6iFactory.Geo25);
            MeasurementGeometry.Geometries.Add("AM6i 45°", AM6iFactory.Geo45);
            MeasurementGeometry.Geometries.Add("AM6i 75°", AM6iFactory.Geo75);
            MeasurementGeometry.Geometries.Add("AM6i 110°", AM6iFactory.Geo110);
        }

        /// <summary>
        /// Leaves every AM6i-specific property null and the texture empty.
        /// </summary>
        protected AM6iMeasurement() : base() {}

        /// <summary>
        /// Chains to the full constructor, leaving all scalar values, image names and texture data
        /// null.
        /// </summary>
        public AM6iMeasurement(string name, string instrumentID, bool calibrated, AM6i<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
            : this(name, instrumentID, calibrated, geometries, default(float?), default(float?), default(float?), default(float?), default(float?),
                   null, null, null, null, null, null, gloss, info) {}

        /// <summary>
        /// Same as the full constructor, but without images or texture data.
        /// </summary>
        public AM6iMeasurement(string name, string instrumentID, bool calibrated, AM6i<R> geometries, float? diffuseCoarseness, float? coarseness,
                               float? glints25, float? glints45, float? glints75,
                               GeometriesBase<float> gloss = null, InstrumentInfo info = null)
            : this(name, instrumentID, calibrated, geometries, diffuseCoarseness, coarseness, glints25, glints45, glints75,
                   null, null, null, null, null, null, gloss, info) {}

        public AM6iMeasurement(string name, string instrumentID, bool calibrated, AM6i<R> geometries, float? diffuseCoarseness, float? coarseness,
                               float? glints25, float? glints45, float? glints75,
                               string imagesPath, string imageDiffuse8, string image15, string image45, string image75,
                               BYKmacTextureData textureData = null, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
            : base(name, "AM6i", instrumentID, calibrated, geometries, gloss, info)
        {
            // A null creator is allowed and keeps whatever the base set, but a non-null value made
            // only of whitespace, such as "  " or "", throws.
            if (creator != null && string.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");

            this.TextureData = textureData;

            this.DiffuseCoarseness = diffuseCoarseness;
            this.Coarseness        = coarseness;
            this.Glints25          = glints25;
            this.Glints45          = glints45;
            this.Glints75          = glints75;

            this.ImagesPath      = imagesPath;
            this.ImageDiffuse8   = imageDiffuse8;
            this.Image15         = image15;
            this.Image45         = image45;
            this.Image75         = image75;

            // Created and Creator are only overwritten when they are given, so otherwise the
            // values set by the base constructor stay in place.
            if (created != null)
                this.Created = created.Value;
            if (creator != null)
                this.Creator = creator;
        }

        /// <summary>
        /// Copies an arbitrary IMeasurement into AM6i form; the base copy runs first, and the
        /// instrument type check only happens afterwards.
        /// </summary>
        public AM6iMeasurement(IMeasurement source)
            : base(source)
        {
            try
            {
                if (source.InstrumentType != "AM6i")
                    throw new ArgumentException("Instrument type of source measurement is not AM6i.", "source");

                AM6iMeasurement measurement = source as AM6iMeasurement;

                // When the source is already an AM6iMeasurement, its typed properties are copied
                // directly and the key lookups are skipped.
                if (measurement != null)
                {
                    this.DiffuseCoarseness = measurement.DiffuseCoarseness;
                    this.Coarseness        = measurement.Coarseness;
                    this.Glints25          = measurement.Glints25;
                    this.Glints45          = measurement.Glints45;
                    this.Glints75          = measurement.Glints75;

                    this.ImagesPath        = measurement.ImagesPath;
                    this.ImageDiffuse8     = measurement.ImageDiffuse8;
                    this.Image15           = measurement.Image15;
                    this.Image45           = measurement.Image45;
                    this.Image75           = measurement.Image75;
                }
                else
                {
                    // Keys that are not recognised are ignored. A value that is not a boxed float,
                    // for example a boxed double, becomes null through the as cast.
                    foreach (var value in source.SpecificData)
                    {
                        switch (value.Key)
                        {
                            case DiffuseCoarsenessKey: this.DiffuseCoarseness = value.Value as float?; break;
                            case CoarsenessKey:        this.Coarseness        = value.Value as float?; break;
                            case Glints25Key:          this.Glints25          = value.Value as float?; break;
                            case Glints45Key:          this.Glints45          = value.Value as float?; break;
                            case Glints75Key:          this.Glints75          = value.Value as float?; break;
                        }
                    }

                    // derive images path from the picture paths
                    this.ImagesPath = null;
                    // ImagesPath becomes the folder of the first picture. If a later picture path
                    // does not start with that folder (an ordinal, case-sensitive comparison),
                    // ImagesPath becomes an empty string. For example, C:\img\a.png followed by
                    // C:\img\b.png gives C:\img, but a following D:\x.png gives "". With no
                    // pictures it stays null, and Pictures then reports none.
                    foreach (var picture in source.Pictures)
                    {
                        if (this.ImagesPath == null)
                        {
                            this.ImagesPath = Path.GetDirectoryName(picture.Value);
                        }
                        else
                        {
                            if (!picture.Value.StartsWith(this.ImagesPath, StringComparison.Ordinal))
                            {
                                this.ImagesPath = string.Empty;
                                break;
                            }
                        }
                    }

                    // The image properties keep the source's full path strings, not names relative
                    // to ImagesPath.
                    foreach (var picture in source.Pictures)
                    {
                        switch (picture.Key)
                        {
                            case ImageDiffuse8Key: this.ImageDiffuse8 = picture.Value; break;
                            case Image15Key:       this.Image15       = picture.Value; break;
                            case Image45Key:       this.Image45       = picture.Value; break;
                            case Image75Key:       this.Image75       = picture.Value; break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A null source only surfaces here, as a NullReferenceException from
                // source.InstrumentType, and it is rethrown as ArgumentNullException with that
                // exception as the inner one.
                if (source == null)
                    throw new ArgumentNullException("source", e);
                else
                    throw e;
            }
        }

        /// <summary>
        /// Rebuilds the six geometries from the legacy interface's sequences. It keeps only the
        /// values in enumeration order and drops the int keys, pairs them with the default gloss
        /// correction and AM6iFactory.Range, and marks the result calibrated, with no images or
        /// texture.
        /// </summary>
        [Obsolete("IAM6iMeasurement will be removed soon.")]
        public AM6iMeasurement(IAM6iMeasurement measurement, string name = "Unknown", string instrumentID = "Unknown")
            : this(name, instrumentID, true, new AM6i<R>(new Geometries<R>()
                                                            {
                                                                { AM6iFactory.GeoMin15, new R(R.DefaultGlossCorrection, AM6iFactory.Range,
                                                                                              measurement.Geo15Neg.Select(c => c.Value).ToArray())},
                                                                { AM6iFactory.GeoPlus15, new R(R.DefaultGlossCorrection, AM6iFactory.Range,
                                                                                               measurement.Geo15Pos.Select(c => c.Value).ToArray())},
                                                                { AM6iFactory.Geo25, new R(R.DefaultGlossCorrection, AM6iFactory.Range,
                                                                                               measurement.Geo25.Select(c => c.Value).ToArray())},
                                                                { AM6iFactory.Geo45, new R(R.DefaultGlossCorrection, AM6iFactory.Range,
                                                                                               measurement.Geo45.Select(c => c.Value).ToArray())},
                                                                { AM6iFactory.Geo75, new R(R.DefaultGlossCorrection, AM6iFactory.Range,
                                                                                               measurement.Geo75.Select(c => c.Value).ToArray())},
                                                                { AM6iFactory.Geo110, new R(R.DefaultGlossCorrection, AM6iFactory.Range,
                                                                                               measurement.Geo110.Select(c => c.Value).ToArray())}
                                                            }),
                   measurement.DiffuseCoarseness, measurement.Coarseness, measurement.Glints25, measurement.Glints45, measurement.Glints75)
        {}

        /// <summary>
        /// Returns the same instance, not a copy, when the argument is already an AM6iMeasurement,
        /// and null for any other instrument type. A null argument throws NullReferenceException on
        /// the InstrumentType access.
        /// </summary>
        public static AM6iMeasurement ConvertOrNull(IMeasurement measurement)
        {
            var result = measurement as AM6iMeasurement;
            if (result != null)
                return result;

            if (measurement.InstrumentType != "AM6i")
                return null;

            return new AM6iMeasurement(measurement);
        }

        public float? DiffuseCoarseness { get; protected set; }

        public float? Coarseness { get; protected set; }

        public float? Glints25 { get; protected set; }

        public float? Glints45 { get; protected set; }

        public float? Glints75 { get; protected set; }

        public string ImagesPath { get; protected set; }

        public string ImageDiffuse8 { get; protected set; }

        public string Image15 { get; protected set; }

        public string Image45 { get; protected set; }

        public string Image75 { get; protected set; }

        /// <summary>
        /// Contains only the scalar values that are not null, under the keys the conversion
        /// constructor reads back, so converting through SpecificData keeps them.
        /// </summary>
        public override IReadOnlyDictionary<string, object> SpecificData
        {
            get
            {
                var dictionary = new Dictionary<string, object>(4);

                if (this.DiffuseCoarseness != null)
                    dictionary.Add(DiffuseCoarsenessKey, this.DiffuseCoarseness.Value);
                if (this.Coarseness != null)
                    dictionary.Add(CoarsenessKey, this.Coarseness.Value);
                if (this.Glints25 != null)
                    dictionary.Add(Glints25Key, this.Glints25.Value);
                if (this.Glints45 != null)
                    dictionary.Add(Glints45Key, this.Glints45.Value);
                if (this.Glints75 != null)
                    dictionary.Add(Glints75Key, this.Glints75.Value);

                return new ReadOnlyDictionary<string, object>(dictionary);
            }
        }

        /// <summary>
        /// This may be null (no images), empty (pictures in mixed folders after conversion), or a
        /// folder path.
        /// </summary>
        public override string PictureStorage
        {
            get { return this.ImagesPath; }
        }

        public override IReadOnlyDictionary<string, string> Pictures
        {
            get
            {
                // A null ImagesPath hides all image names, even ones that are set. An empty
                // ImagesPath does not hide them.
                if (this.ImagesPath == null)
                    return NoPictures;

                var dictionary = new Dictionary<string, string>(4);

                if (this.ImageDiffuse8 != null)
                    dictionary.Add(ImageDiffuse8Key, this.ImageDiffuse8);
                if (this.Image15 != null)
                    dictionary.Add(Image15Key, this.Image15);
                if (this.Image45 != null)
                    dictionary.Add(Image45Key, this.Image45);
                if (this.Image75 != null)
                    dictionary.Add(Image75Key, this.Image75);

                return new ReadOnlyDictionary<string, string>(dictionary);
            }
        }

        /// <summary>
        /// Single finds the geometry by its ToString(true) name and throws
        /// InvalidOperationException if none matches or more than one matches. The same holds for
        /// the five accessors below.
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> Geo15Neg
        {
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == AM6iFactory.GeoMin15.ToString(true)).Values; }
        }

        public IEnumerable<KeyValuePair<int, double>> Geo15Pos
        {
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == AM6iFactory.GeoPlus15.ToString(true)).Values; }
        }

        public IEnumerable<KeyValuePair<int, double>> Geo25
        {
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == AM6iFactory.Geo25.ToString(true)).Values; }
        }

        public IEnumerable<KeyValuePair<int, double>> Geo45
        {
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == AM6iFactory.Geo45.ToString(true)).Values; }
        }

        public IEnumerable<KeyValuePair<int, double>> Geo75
        {
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == AM6iFactory.Geo75.ToString(true)).Values; }
        }

        public IEnumerable<KeyValuePair<int, double>> Geo110
        {
            get { return ((IMeasurement)this).Geometries.Single(g => g.Geometry == AM6iFactory.Geo110.ToString(true)).Values; }
        }

        internal override void SetInstrumentSpecificData()
        {
            // With DTD processing prohibited, input that contains a DOCTYPE makes the reader throw
            // an XmlException, and with no resolver no external resources are fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            var deserialized = Serializer.Deserialize(XmlReader.Create(new StringReader(this.InstrumentSpecificData), settings)) as AM6iSpecificData;
            if (deserialized == null)
                return;

            // All ten properties are overwritten, including with nulls, so values set before the
            // call are not kept.
            this.DiffuseCoarseness = deserialized.DiffuseCoarseness;
            this.Coarseness        = deserialized.Coarseness;
            this.Glints25          = deserialized.Glints25;
            this.Glints45          = deserialized.Glints45;
            this.Glints75          = deserialized.Glints75;

            this.ImageDiffuse8     = deserialized.ImageDiffuse8;
            this.ImagesPath        = deserialized.ImagesPath;
            this.Image15           = deserialized.Image15;
            this.Image45           = deserialized.Image45;
            this.Image75           = deserialized.Image75;
        }

        /// <summary>
        /// Counterpart of SetInstrumentSpecificData: it serializes the same ten properties through
        /// the shared serializer.
        /// </summary>
        internal override string GetInstrumentSpecificData()
        {
            var data = new StringBuilder();
            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            ns.Add("", "");

            Serializer.Serialize(new StringWriter(data), new AM6iSpecificData
            {
                Coarseness = this.Coarseness,
                DiffuseCoarseness = this.DiffuseCoarseness,
                Glints25 = this.Glints25,
                Glints45 = this.Glints45,
                Glints75 = this.Glints75,
                Image15 = this.Image15,
                Image45 = this.Image45,
                Image75 = this.Image75,
                ImageDiffuse8 = this.ImageDiffuse8,
                ImagesPath = this.ImagesPath
            }, ns);

            return data.ToString();
        }

        #region Texture
        /// <summary>
        /// Holds the decoded texture object. bufferTextureData holds the encoded bytes, and either
        /// one may be set without the other.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private BYKmacTextureData cacheTextureData;

        public BYKmacTextureData TextureData
        {
            get
            {
                // Decodes on the first read when only the encoded bytes exist, then serves the
                // cached object. The lock is taken on the byte array itself.
                if (cacheTextureData == null && bufferTextureData != null)
                {
                    lock (bufferTextureData)
                    {
                        using (var bufferStream = new System.IO.MemoryStream(bufferTextureData))
                        {
                            var context = new DecodeContext(bufferStream);
                            cacheTextureData = new BYKmacTextureData(context);
                        }
                    }
                }
                return cacheTextureData;
            }
            protected set
            {
                // Clearing the buffer prevents stale encoded bytes from being decoded over the new
                // value. Setting null clears both.
                bufferTextureData = null;
                cacheTextureData = value;
            }
        }

        protected override void EncodeTextureData()
        {
            // Encodes only when there are no bytes yet and a decoded object exists. After the
            // setter runs, the buffer is null, so the new value is encoded on the next call.
            if (bufferTextureData == null && cacheTextureData != null)
            {
                lock (cacheTextureData)
                {
                    using (var bufferStream = new System.IO.MemoryStream())
                    {
                        using (var context = new EncodeContext(bufferStream))
                        {
                            cacheTextureData.Encode(context);
                        }
                        bufferTextureData = bufferStream.ToArray();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// True only when all five scalar values are present. Images and texture data do not count.
        /// </summary>
        public override bool HasDefaultSettings()
        {
            return Coarseness != null && DiffuseCoarseness != null && Glints25 != null && Glints45 != null && Glints75 != null;
        }
    }
}
