/*
 * Holds one instrument reading as a measurement with nullable texture, sparkle and status values,
 * image paths and optional texture data, together with an XML data class that mirrors those values
 * and two generic geometry wrappers. Construction sets the values from arguments, from another
 * measurement of the same class, or from a generic measurement's SpecificData and Pictures
 * dictionaries. SpecificData and Pictures rebuild those dictionaries under the same keys the copy
 * constructor reads, so values survive a round trip. GetInstrumentSpecificData writes the values
 * to XML through one shared serializer, and SetInstrumentSpecificData reads that XML back.
 * TextureData moves between a decoded object and a byte buffer: it is decoded on first read and
 * encoded only on request.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Instruments {
  /// <summary>
  /// This is an CALLABEX reading. Texture values are nullable and null means "not measured". The
  /// instrument type passed to the base is always "CALLABEX".
  /// </summary>
  [Serializable]
  public class CALLABEXMeasurement : Data.Measurement {
 #region Construction

    /// <summary>
    /// Created once for the class and shared by SetInstrumentSpecificData and
    /// GetInstrumentSpecificData, so both read and write the same XML shape.
    /// </summary>
    private static readonly System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(CALLABEXSpecificData));

    /// <summary>
    /// Runs once, before the class is first used, and registers six named geometries in the shared
    /// MeasurementGeometry table. CALLABEXFactory.Create is called before any of its Geo fields are
    /// read, and the registration lines depend on that order.
    /// </summary>
    static CALLABEXMeasurement() {
      CALLABEXFactory.Create(0, 0, 0, 0, 0, 0);
      Fractal.Data.MeasurementGeometry.Geometries.Add("CALLABEX -15°", CALLABEXFactory.GeoMin15);
      Fractal.Data.MeasurementGeometry.Geometries.Add("CALLABEX +15°", CALLABEXFactory.GeoPlus15);
      Fractal.Data.MeasurementGeometry.Geometries.Add("CALLABEX 25°", CALLABEXFactory.Geo25);
      Fractal.Data.MeasurementGeometry.Geometries.Add("CALLABEX 45°", CALLABEXFactory.Geo45);
      Fractal.Data.MeasurementGeometry.Geometries.Add("CALLABEX 75°", CALLABEXFactory.Geo75);
      Fractal.Data.MeasurementGeometry.Geometries.Add("CALLABEX 110°", CALLABEXFactory.Geo110);
    } // cctor()

    /// <summary>
    /// Sets no values, so every nullable property and image path stays null.
    /// </summary>
    protected CALLABEXMeasurement() { } // .ctor()

    /// <summary>Initializes a new instance of the <see cref="CALLABEXMeasurement"/> class.</summary>
    public CALLABEXMeasurement(string name, string instrumentID, bool calibrated, CALLABEX<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null)
      : this(name, instrumentID, calibrated, geometries, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, gloss, info) { } // .ctor()

    /// <summary>Initializes a new instance of the <see cref="CALLABEXMeasurement"/> class.</summary>
    public CALLABEXMeasurement(string name, string instrumentID, bool calibrated, CALLABEX<R> geometries, 
      float? diffuseCoarseness, float? coarseness, float? glints25, float? glints45, float? glints75,  float? graininess, 
      float? sparklingGrade15, float? sparklingIntensity15, float? sparklingArea15, 
      float? sparklingGrade45, float? sparklingIntensity45, float? sparklingArea45, 
      float? sparklingGrade75, float? sparklingIntensity75, float? sparklingArea75, 
      double? bodyHumidity, int? fluorescence, bool? motionFault, string model, int? libraryVersion, 
      GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null) 
      : this(name, instrumentID, calibrated, geometries,
      diffuseCoarseness, coarseness, glints25, glints45, glints75, graininess,
      sparklingGrade15, sparklingIntensity15, sparklingArea15,
      sparklingGrade45, sparklingIntensity45, sparklingArea45,
      sparklingGrade75, sparklingIntensity75, sparklingArea75,
      bodyHumidity, fluorescence, motionFault, model, libraryVersion,
      null, null, null, null, null, null, gloss, info) { } // .ctor()

    /// <summary>Initializes a new instance of the <see cref="CALLABEXMeasurement"/> class.</summary>
    public CALLABEXMeasurement(string name, string instrumentID, bool calibrated, CALLABEX<R> geometries,
      float? diffuseCoarseness, float? coarseness, float? glints25, float? glints45, float? glints75, float? graininess, 
      float? sparklingGrade15, float? sparklingIntensity15, float? sparklingArea15, 
      float? sparklingGrade45, float? sparklingIntensity45, float? sparklingArea45, 
      float? sparklingGrade75, float? sparklingIntensity75, float? sparklingArea75, 
      double? bodyHumidity, int? fluorescence, bool? motionFault, string model, int? libraryVersion, 
      string imagesPath, string imageDiffuse8, string image15, string image45, string image75,
      BYKmacTextureData textureData = null, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null,
      string creator = null, DateTime? created = null)
      : base(name, "CALLABEX", instrumentID, calibrated, geometries, gloss, info) {
      // A null creator keeps the base value, but a non-null one must hold visible text. For
      // example, "  " throws here, before any property is set.
      if (creator != null && string.IsNullOrWhiteSpace(creator))
        throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", nameof(creator));
      // The TextureData setter also clears the encoded buffer, so a new instance never carries
      // stale bytes.
      this.TextureData = textureData;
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
      this.BodyHumidity = bodyHumidity;
      this.Fluorescence = fluorescence;
      this.MotionFault = motionFault;
      this.Model = model;
      this.LibraryVersion = libraryVersion;
      this.ImagesPath = imagesPath;
      this.ImageDiffuse8 = imageDiffuse8;
      this.Image15 = image15;
      this.Image45 = image45;
      this.Image75 = image75;
      // Created and Creator are overwritten only when the caller supplies them; otherwise the
      // values set by the base constructor remain.
      if (created.HasValue) this.Created = created.Value;
      if (creator != null) this.Creator = creator;
    } // .ctor()

    /// <summary>Initializes a new instance of the <see cref="CALLABEXMeasurement"/> class.</summary>
    public CALLABEXMeasurement(IMeasurement source)
      : base(source) {
      // Inside this block a null source fails on its first member access, and the catch rethrows
      // that as ArgumentNullException with the original exception as the inner one. Any other
      // failure is rethrown unchanged.
      try {
        // Any other instrument type is rejected, even if its SpecificData holds matching keys.
        if (source.InstrumentType != "CALLABEX") throw new ArgumentException("Instrument type of source measurement is not CALLABEX.", nameof(source));
        // 创建副本
        var copy = source as CALLABEXMeasurement;
        // A source of this same class gives up its values property by property. Reading
        // copy.TextureData first decodes the source's buffer if the source holds only encoded
        // bytes.
        if (copy != null) {
          this.TextureData = copy.TextureData;
          this.DiffuseCoarseness = copy.DiffuseCoarseness;
          this.Coarseness = copy.Coarseness;
          this.Glints25 = copy.Glints25;
          this.Glints45 = copy.Glints45;
          this.Glints75 = copy.Glints75;
          this.Graininess = copy.Graininess;
          this.SparklingGrade15 = copy.SparklingGrade15;
          this.SparklingIntensity15 = copy.SparklingIntensity15;
          this.SparklingArea15 = copy.SparklingArea15;
          this.SparklingGrade45 = copy.SparklingGrade45;
          this.SparklingIntensity45 = copy.SparklingIntensity45;
          this.SparklingArea45 = copy.SparklingArea45;
          this.SparklingGrade75 = copy.SparklingGrade75;
          this.SparklingIntensity75 = copy.SparklingIntensity75;
          this.SparklingArea75 = copy.SparklingArea75;
          this.BodyHumidity = copy.BodyHumidity;
          this.Fluorescence = copy.Fluorescence;
          this.MotionFault = copy.MotionFault;
          this.Model = copy.Model;
          this.LibraryVersion = copy.LibraryVersion;
          this.ImagesPath = copy.ImagesPath;
          this.ImageDiffuse8 = copy.ImageDiffuse8;
          this.Image15 = copy.Image15;
          this.Image45 = copy.Image45;
          this.Image75 = copy.Image75;
        } else {
          // 复制指定属性
          foreach (var entry in source.SpecificData)
            switch (entry.Key) {
              // The "as" conversions yield null when the boxed value has another type. For
              // example, a boxed double 2.5 under "Coarseness" leaves Coarseness null. Keys that
              // match no case are ignored.
              case "DiffuseCoarseness": this.DiffuseCoarseness = entry.Value as float?; break;
              case "Coarseness": this.Coarseness = entry.Value as float?; break;
              case "Glints25": this.Glints25 = entry.Value as float?; break;
              case "Glints45": this.Glints45 = entry.Value as float?; break;
              case "Glints75": this.Glints75 = entry.Value as float?; break;
              case "Graininess": this.Graininess = entry.Value as float?; break;
              case "SparklingGrade15": this.SparklingGrade15 = entry.Value as float?; break;
              case "SparklingIntensity15": this.SparklingIntensity15 = entry.Value as float?; break;
              case "SparklingArea15": this.SparklingArea15 = entry.Value as float?; break;
              case "SparklingGrade45": this.SparklingGrade45 = entry.Value as float?; break;
              case "SparklingIntensity45": this.SparklingIntensity45 = entry.Value as float?; break;
              case "SparklingArea45": this.SparklingArea45 = entry.Value as float?; break;
              case "SparklingGrade75": this.SparklingGrade75 = entry.Value as float?; break;
              case "SparklingIntensity75": this.SparklingIntensity75 = entry.Value as float?; break;
              case "SparklingArea75": this.SparklingArea75 = entry.Value as float?; break;
              case "BodyHumidity": this.BodyHumidity = entry.Value as double?; break;
              case "Fluorescence": this.Fluorescence = entry.Value as int?; break;
              case "MotionFault": this.MotionFault = entry.Value as bool?; break;
              // The value is turned into its string form through a dynamic call, whatever its
              // runtime type.
              case "Model": this.Model = ((dynamic)entry.Value).ToString(); break;
              case "LibraryVersion": this.LibraryVersion = entry.Value as int?; break;
              // This is a direct cast, so a non-null value of another type throws
              // InvalidCastException, which the catch passes on unchanged.
              case "TextureData": this.TextureData = (BYKmacTextureData)(entry.Value ?? null); break;
            } // for.each
          // 创建图片路径
          this.ImagesPath = null;
          // The common folder is taken from the first picture's directory. It drops to an empty
          // string as soon as a later path does not start with it, and stays empty after that,
          // because every path starts with "". For example, "C:\img\a.png" gives "C:\img", and a
          // later "D:\b.png" makes it "". With no pictures it stays null.
          foreach (var pair in source.Pictures) {
            if (this.ImagesPath == null)
              this.ImagesPath = System.IO.Path.GetDirectoryName(pair.Value);
            else if (!pair.Value.StartsWith(this.ImagesPath, StringComparison.Ordinal))
              this.ImagesPath = string.Empty;
          }
          // 创建图片
          foreach (var pair in source.Pictures)
            switch (pair.Key) {
              // These are the same four keys that the Pictures getter writes, so pictures
              // round-trip between the two. Other keys are skipped.
              case "D/8°": this.ImageDiffuse8 = pair.Value; break;
              case "15°": this.Image15 = pair.Value; break;
              case "45°": this.Image45 = pair.Value; break;
              case "75°": this.Image75 = pair.Value; break;
            }
        }
      } catch (Exception ex) { throw source == null ? new ArgumentNullException(nameof(source), ex) : ex; }
    } // .ctor()

    public static CALLABEXMeasurement ConvertOrNull(IMeasurement measurement) {
      var result = measurement as CALLABEXMeasurement;
      // Instances that are already CALLABEXMeasurement are returned as they are, with no copy. Other
      // CALLABEX sources are converted. Sources of any other instrument type give null. A null
      // measurement fails on the InstrumentType access.
      if (!(measurement is CALLABEXMeasurement))
        result = measurement.InstrumentType != "CALLABEX" ? null : new CALLABEXMeasurement(measurement);
      // This is either the same instance, a new converted copy, or null.
      return result;
    } // ConvertOrNull()

 #endregion // Construction
 #region Properties

    /// <summary>
    /// Each value can be set only by this class or a subclass: once by a constructor, or again when
    /// SetInstrumentSpecificData reloads them from XML.
    /// </summary>
    public float? DiffuseCoarseness { get; protected set; }
    public float? Coarseness { get; protected set; }
    public float? Glints25 { get; protected set; }
    public float? Glints45 { get; protected set; }
    public float? Glints75 { get; protected set; }
    public float? Graininess { get; protected set; }
    public float? SparklingGrade15 { get; protected set; }
    public float? SparklingIntensity15 { get; protected set; }
    public float? SparklingArea15 { get; protected set; }
    public float? SparklingGrade45 { get; protected set; }
    public float? SparklingIntensity45 { get; protected set; }
    public float? SparklingArea45 { get; protected set; }
    public float? SparklingGrade75 { get; protected set; }
    public float? SparklingIntensity75 { get; protected set; }
    public float? SparklingArea75 { get; protected set; }
    /// <summary>
    /// When this is null, Pictures reports no pictures at all, even if the single image paths are
    /// set. An empty string still lets them through.
    /// </summary>
    public string ImagesPath { get; protected set; }
    public string ImageDiffuse8 { get; protected set; }
    public string Image15 { get; protected set; }
    public string Image45 { get; protected set; }
    public string Image75 { get; protected set; }
    public double? BodyHumidity { get; protected set; }
    public int? Fluorescence { get; protected set; }
    public bool? MotionFault { get; protected set; }
    public string Model { get; protected set; }
    public int? LibraryVersion { get; protected set; }

    /// <summary>
    /// A new dictionary is built on each read, and it holds only the values that are present. For
    /// example, a reading with only Coarseness = 1.2 gives one entry. The keys match the copy
    /// constructor's switch cases. Image paths are not included here; they travel through Pictures.
    /// </summary>
    public override IReadOnlyDictionary<string, object> SpecificData {
      get {
        var data = new Dictionary<string, object>();
        if (this.DiffuseCoarseness.HasValue) data.Add("DiffuseCoarseness", this.DiffuseCoarseness.Value);
        if (this.Coarseness.HasValue) data.Add("Coarseness", this.Coarseness.Value);
        if (this.Glints25.HasValue) data.Add("Glints25", this.Glints25.Value);
        if (this.Glints45.HasValue) data.Add("Glints45", this.Glints45.Value);
        if (this.Glints75.HasValue) data.Add("Glints75", this.Glints75.Value);
        if (this.Graininess.HasValue) data.Add("Graininess", this.Graininess.Value);
        if (this.SparklingGrade15.HasValue) data.Add("SparklingGrade15", this.SparklingGrade15.Value);
        if (this.SparklingIntensity15.HasValue) data.Add("SparklingIntensity15", this.SparklingIntensity15.Value);
        if (this.SparklingArea15.HasValue) data.Add("SparklingArea15", this.SparklingArea15.Value);
        if (this.SparklingGrade45.HasValue) data.Add("SparklingGrade45", this.SparklingGrade45.Value);
        if (this.SparklingIntensity45.HasValue) data.Add("SparklingIntensity45", this.SparklingIntensity45.Value);
        if (this.SparklingArea45.HasValue) data.Add("SparklingArea45", this.SparklingArea45.Value);
        if (this.SparklingGrade75.HasValue) data.Add("SparklingGrade75", this.SparklingGrade75.Value);
        if (this.SparklingIntensity75.HasValue) data.Add("SparklingIntensity75", this.SparklingIntensity75.Value);
        if (this.SparklingArea75.HasValue) data.Add("SparklingArea75", this.SparklingArea75.Value);
        if (this.BodyHumidity.HasValue) data.Add("BodyHumidity", this.BodyHumidity.Value);
        if (this.Fluorescence.HasValue) data.Add("Fluorescence", this.Fluorescence.Value);
        if (this.MotionFault.HasValue) data.Add("MotionFault", this.MotionFault.Value);
        // Model is left out when it is empty as well as when it is null, so a copy made from this
        // dictionary gets Model null instead of "".
        if (!string.IsNullOrEmpty(this.Model)) data.Add("Model", this.Model);
        if (this.LibraryVersion.HasValue) data.Add("LibraryVersion", this.LibraryVersion.Value);
        // TextureData is emitted for the copy constructor, which accepts a "TextureData" key.
        if (this.TextureData != null) data.Add("TextureData", this.TextureData);
        return new Helper.ReadOnlyDictionary<string, object>(data);
      } // get
    } // SpecificData

    /// <summary>
    /// This may be null, when there are no pictures, or empty, when the pictures lie in different
    /// folders.
    /// </summary>
    public override string PictureStorage { get { return this.ImagesPath; } }

    /// <summary>
    /// Each image path that is null is skipped, so the result can hold anywhere from none to all
    /// four entries.
    /// </summary>
    public override IReadOnlyDictionary<string, string> Pictures {
      get {
        if (this.ImagesPath == null) return NoPictures;
        var pics = new Dictionary<string, string>(4);
        if (this.ImageDiffuse8 != null) pics.Add("D/8°", this.ImageDiffuse8);
        if (this.Image15 != null) pics.Add("15°", this.Image15);
        if (this.Image45 != null) pics.Add("45°", this.Image45);
        if (this.Image75 != null) pics.Add("75°", this.Image75);
        return new Helper.ReadOnlyDictionary<string, string>(pics);
      }
    } // Pictures

 #endregion // Properties

    /// <summary>
    /// Reads the XML held in the base InstrumentSpecificData string. Every value from it replaces
    /// the current one, nulls included. If the result is not a CALLABEXSpecificData, all properties
    /// are left unchanged. TextureData is not part of this XML and is left as it is.
    /// </summary>
    internal override void SetInstrumentSpecificData() {
      var InstrumentSpecificData = Serializer.Deserialize(new System.IO.StringReader(this.InstrumentSpecificData)) as CALLABEXSpecificData;
      if (InstrumentSpecificData == null) return;
      this.DiffuseCoarseness = InstrumentSpecificData.DiffuseCoarseness;
      this.Coarseness = InstrumentSpecificData.Coarseness;
      this.Glints25 = InstrumentSpecificData.Glints25;
      this.Glints45 = InstrumentSpecificData.Glints45;
      this.Glints75 = InstrumentSpecificData.Glints75;
      this.Graininess = InstrumentSpecificData.Graininess;
      this.SparklingGrade15 = InstrumentSpecificData.SparklingGrade15;
      this.SparklingIntensity15 = InstrumentSpecificData.SparklingIntensity15;
      this.SparklingArea15 = InstrumentSpecificData.SparklingArea15;
      this.SparklingGrade45 = InstrumentSpecificData.SparklingGrade45;
      this.SparklingIntensity45 = InstrumentSpecificData.SparklingIntensity45;
      this.SparklingArea45 = InstrumentSpecificData.SparklingArea45;
      this.SparklingGrade75 = InstrumentSpecificData.SparklingGrade75;
      this.SparklingIntensity75 = InstrumentSpecificData.SparklingIntensity75;
      this.SparklingArea75 = InstrumentSpecificData.SparklingArea75;
      this.Fluorescence = InstrumentSpecificData.Fluorescence;
      this.BodyHumidity = InstrumentSpecificData.BodyHumidity;
      this.MotionFault = InstrumentSpecificData.MotionFault;
      this.Model = InstrumentSpecificData.Model;
      this.LibraryVersion = InstrumentSpecificData.LibraryVersion;
      this.ImageDiffuse8 = InstrumentSpecificData.ImageDiffuse8;
      this.ImagesPath = InstrumentSpecificData.ImagesPath;
      this.Image15 = InstrumentSpecificData.Image15;
      this.Image45 = InstrumentSpecificData.Image45;
      this.Image75 = InstrumentSpecificData.Image75;
    } // SetInstrumentSpecificData()

    /// <summary>
    /// Produces the XML that SetInstrumentSpecificData reads back. It covers every value and image
    /// path but not TextureData.
    /// </summary>
    internal override string GetInstrumentSpecificData() {
      var result = new System.Text.StringBuilder();
      var nss = new System.Xml.Serialization.XmlSerializerNamespaces();
      // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
      // default xsi and xsd namespace declarations to the root element.
      nss.Add("", "");
      Serializer.Serialize(new System.IO.StringWriter(result), new CALLABEXSpecificData {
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
        BodyHumidity = this.BodyHumidity,
        Fluorescence = this.Fluorescence,
        MotionFault = this.MotionFault,
        Model = this.Model,
        LibraryVersion = this.LibraryVersion,
        Image15 = this.Image15,
        Image45 = this.Image45,
        Image75 = this.Image75,
        ImageDiffuse8 = this.ImageDiffuse8,
        ImagesPath = this.ImagesPath
      }, nss);
      // The StringWriter writes straight into this builder, so the builder holds the whole
      // document once Serialize returns.
      return result.ToString();
    } // GetInstrumentSpecificData()

    /// <summary>
    /// The decoded texture data. It can be held alone, with bufferTextureData, or not at all while
    /// only the buffer is set.
    /// </summary>
    BYKmacTextureData cacheTextureData;
 #region IO

    /// <summary>
    /// Decodes the buffer on the first read when only bytes are held, and then keeps the decoded
    /// object. The lock is taken on the byte array itself.
    /// </summary>
    public BYKmacTextureData TextureData {
      get {
        if (this.cacheTextureData == null && this.bufferTextureData != null)
          lock (this.bufferTextureData)
            using (var ms = new System.IO.MemoryStream(this.bufferTextureData)) {
              var ctx = new DecodeContext(ms);
              this.cacheTextureData = new BYKmacTextureData(ctx);
            }
        return this.cacheTextureData;
      }
      // Clearing the buffer makes EncodeTextureData encode the new value next time, instead of
      // keeping bytes from the old one. Setting null clears both forms.
      protected set {
        this.bufferTextureData = null;
        this.cacheTextureData = value;
      }
    } // TextureData

    /// <summary>
    /// Fills the buffer from the decoded object only when no bytes exist yet. After this call both
    /// forms are held. If nothing is decoded, nothing changes.
    /// </summary>
    protected override void EncodeTextureData() {
      // 对纹理数据编码
      if (this.bufferTextureData == null && this.cacheTextureData != null)
        lock (this.cacheTextureData)
          using (var ms = new System.IO.MemoryStream()) {
            using (var ctx = new EncodeContext(ms))
              this.cacheTextureData.Encode(ctx);
            // This runs after the encode context's using block has closed, so the bytes include
            // whatever the context writes when it is disposed.
            this.bufferTextureData = ms.ToArray();
          }
    } // EncodeTextureData()

 #endregion // IO
 #region Settings

    /// <summary>
    /// Returns true only when Graininess and all nine sparkling grade, intensity and area values
    /// are present. The coarseness and glints values play no part in this check.
    /// </summary>
    public override bool HasDefaultSettings() {
      return this.Graininess.HasValue && this.SparklingGrade15.HasValue && this.SparklingIntensity15.HasValue && this.SparklingArea15.HasValue && this.SparklingGrade45.HasValue && this.SparklingIntensity45.HasValue && this.SparklingArea45.HasValue && this.SparklingGrade75.HasValue && this.SparklingIntensity75.HasValue && this.SparklingArea75.HasValue;
    } // HasDefaultSettings()

 #endregion // Settings

  } // class CALLABEXMeasurement

  #region Specific Data

/// <summary>仪器特定的数据。</summary>
[Serializable]
public class CALLABEXSpecificData {

    #region instrument specific data
/// <summary>
/// These public get/set properties mirror the measurement's values one for one, in the shape that
/// XmlSerializer writes and reads through GetInstrumentSpecificData and SetInstrumentSpecificData.
/// </summary>
public System.Nullable<float> DiffuseCoarseness
    {
        get;
        set;
    }


    public System.Nullable<float> Coarseness
    {
        get;
        set;
    }


    public System.Nullable<float> Glints25
    {
        get;
        set;
    }


    public System.Nullable<float> Glints45
    {
        get;
        set;
    }


    public System.Nullable<float> Glints75
    {
        get;
        set;
    }


    public System.Nullable<float> Graininess
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingGrade15
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingIntensity15
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingArea15
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingGrade45
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingIntensity45
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingArea45
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingGrade75
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingIntensity75
    {
        get;
        set;
    }


    public System.Nullable<float> SparklingArea75
    {
        get;
        set;
    }


    /// <summary>
    /// BodyHumidity is the one double among the values; the measurement property uses the same
    /// type, so no conversion happens in either direction.
    /// </summary>
    public System.Nullable<double> BodyHumidity
    {
        get;
        set;
    }


    public System.Nullable<int> Fluorescence
    {
        get;
        set;
    }


    public System.Nullable<bool> MotionFault
    {
        get;
        set;
    }


    public string Model
    {
        get;
        set;
    }


    public System.Nullable<int> LibraryVersion
    {
        get;
        set;
    }

/// <summary>
/// The image paths are stored in the XML with the values, so they come back through
/// SetInstrumentSpecificData.
/// </summary>
public string ImagesPath
    {
        get;
        set;
    }


    public string ImageDiffuse8
    {
        get;
        set;
    }


    public string Image15
    {
        get;
        set;
    }


    public string Image45
    {
        get;
        set;
    }


    public string Image75
    {
        get;
        set;
    }



    #endregion

    #region 构造

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create the object during
    /// deserialization.
    /// </summary>
    public CALLABEXSpecificData()
    {
    }
    #endregion
}
  #endregion // Specific Data

  /// <summary>AutomatchicVision 几何条件。</summary>
  [Serializable]
  public class AutomatchicVision<T> : GeometriesTyped<T> {

    #region 构造

    /// <summary>初始化 AutomatchicVision 类的新实例。</summary>
    /// <param name="geometries">A Geometries object to copy.</param>
    /// <exception cref="System.ArgumentException">Parameter 'geometries' does not match the AutomatchicVision geometries.</exception>
    public AutomatchicVision(GeometriesBase<T> geometries)
      : base(geometries) {
      // The base copies the geometries first, and then the result is compared with the
      // AutomatchicVision set. Any mismatch throws, so an instance can only hold that set.
      if (!this.Is(AutomatchicVisionFactory.Geometries)) throw new ArgumentException("Supplied geometries don't match AutomatchicVision geometries.", nameof(geometries));
    } // .ctor()

    /// <summary>
    /// Used only by Decode, when the stream holds a new object instead of a back-reference.
    /// </summary>
    protected AutomatchicVision(DecodeContext context) : base(context) { } // .ctor()

    #endregion // 构造

    #region I/O

    /// <summary>
    /// A negative Int32 means a new object follows in the stream and is read through the decoding
    /// constructor. Zero or more indexes an object the context has already decoded, and that object
    /// is cast to this type. For example, -1 decodes a new object and 3 returns context[3]. A null
    /// context is reported as ArgumentNullException.
    /// </summary>
    public new static AutomatchicVision<T> Decode(DecodeContext context) {
      try {
        var obj = context.ReadInt32();
        return obj < 0 ? new AutomatchicVision<T>(context) : (AutomatchicVision<T>)context[obj];
      } catch (Exception ex) { throw context == null ? new ArgumentNullException(nameof(context), ex) : ex; }
    } // Decode()

    #endregion // I/O

    /// <summary>
    /// Returns a fixed name, whatever the geometry values are.
    /// </summary>
    public override string ToString() { return "AutomatchicVision"; }

  } // class AutomatchicVision

  /// <summary>AutomatchicVision Diffuse/8°In 几何条件。</summary>
  [Serializable]
  public class AutomatchicVisionDiffuse8In<T> : GeometriesTyped<T> {

    #region 构造

    /// <summary>Initializes a new instance of the AutomatchicVisionDiffuse8In class and copies the values from the specified Geometries.</summary>
    /// <param name="geometries">该条件。
    /// </param>
    /// <exception cref="System.ArgumentException">参数 <paramref name="geometries"/> 与 AutomatchicVision Diffuse/8°In 几何条件不匹配。</exception>
    public AutomatchicVisionDiffuse8In(GeometriesBase<T> geometries)
      : base(geometries) {
      // This is the same check as AutomatchicVision, made against the Diffuse/8°In set, but the
      // exception does not name the parameter.
      if (!this.Is(AutomatchicVisionDiffuse8InFactory.Geometries)) throw new ArgumentException("Supplied geometries doesn't match AutomatchicVision Diffuse/8°In geometry.");
    } // .ctor()

    protected AutomatchicVisionDiffuse8In(DecodeContext context) : base(context) { } // .ctor()

    #endregion // 构造

    #region I/O

    /// <summary>
    /// Uses the same scheme as AutomatchicVision.Decode: a negative marker decodes a new object,
    /// and any other value indexes one the context has already read.
    /// </summary>
    public new static AutomatchicVisionDiffuse8In<T> Decode(DecodeContext context) {
      try {
        var obj = context.ReadInt32();
        return obj < 0 ? new AutomatchicVisionDiffuse8In<T>(context) : (AutomatchicVisionDiffuse8In<T>)context[obj];
      } catch (Exception ex) { throw context == null ? new ArgumentNullException(nameof(context), ex) : ex; }
    } // Decode()

    #endregion // I/O

    /// <summary>
    /// Returns a fixed name, whatever the geometry values are.
    /// </summary>
    public override string ToString() { return "AutomatchicVision Diffuse/8°In"; }

  } // class AutomatchicVisionDiffuse8In
}
