/*
 * Holds a LabScan XE measurement: the spectra from the base Measurement plus an aperture and a UV
 * setting. Those two settings travel as XML text through GetInstrumentSpecificData and
 * SetInstrumentSpecificData, using HunterLabSpecificSettings as the carrier. ConvertOrNull and the
 * copy constructor turn a generic measurement into this type, but only when its instrument type
 * string equals the factory's LongName.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    #region Using Directives

    using Data;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    #endregion

    [Serializable]
    public class LabScanXeMeasurement : Measurement, ILabScanXeMeasurement
    {
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(HunterLabSpecificSettings));

        static LabScanXeMeasurement()
        {
            // Calling a static member runs LabScanXeFactory's static constructor, so the
            // instrument is registered before any measurement exists. The returned value is
            // discarded.
            LabScanXeFactory.Create(0);
        }

        protected LabScanXeMeasurement()
        {

        }

        public LabScanXeMeasurement(string name, string instrumentID, bool calibrated, LabScanXe<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
            : base(name, LabScanXeFactory.LongName, instrumentID, calibrated, geometries, gloss, info)
        {
            // A null creator is allowed and leaves the base value as it is. An empty or
            // whitespace-only creator is rejected.
            if ((creator != null) && (string.IsNullOrWhiteSpace(creator)))
            {
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", nameof(creator));
            }

            if (created.HasValue)
            {
                this.Created = created.Value;
            }

            if (!(creator is null))
            {
                this.Creator = creator;
            }

            // Both settings start as undefined or unknown. The overload that takes them overwrites
            // these defaults after this constructor finishes.
            this.Aperture = Diffuse8.Aperture.Undefined;
            this.HunterLabUVSetting = HunterLabUVSetting.Unknown;
        }

        public LabScanXeMeasurement(string name, string instrumentID, bool calibrated, LabScanXe<R> geometries, Diffuse8.Aperture aperture, HunterLabUVSetting hunterLabUVSetting, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
    : this(name, instrumentID, calibrated, geometries, gloss, info, creator, created)
        {
            this.Aperture = aperture;
            this.HunterLabUVSetting = hunterLabUVSetting;
        }

        /// <summary>
        /// The base copy runs first, and the instrument type check runs after it. When source is
        /// null, any failure inside the try is rethrown as ArgumentNullException.
        /// </summary>
        public LabScanXeMeasurement(IMeasurement source)
            : base(source)
        {
            try
            {
                if (source.InstrumentType != LabScanXeFactory.LongName)
                {
                    throw new ArgumentException("Instrument type of source measurement is not HunterLab LabScan XE.", nameof(source));
                }
            }
            catch (Exception ex) when (source is null)
            {
                throw new ArgumentNullException(nameof(source), ex);
            }
        }

        /// <summary>
        /// An existing LabScanXeMeasurement is returned as the same instance. Another measurement
        /// is copied only when its type string matches. The argument must not be null, because its
        /// InstrumentType is read directly.
        /// </summary>
        public static LabScanXeMeasurement ConvertOrNull(IMeasurement measurement)
        {
            var r = measurement as LabScanXeMeasurement;
            if (!(measurement is LabScanXeMeasurement))
            {
                if (measurement.InstrumentType != "HunterLab LabScan XE")
                {
                    return null;
                }

                r = new LabScanXeMeasurement(measurement);
            }

            return r;
        }

        public IEnumerable<KeyValuePair<int, double>> Geo
        {
            get
            {
                // Single throws unless exactly one geometry's name equals the text form of the
                // factory's geometry.
                return ((IMeasurement)this).Geometries.Single(g => g.Geometry == LabScanXeFactory.Geo.ToString(true)).Values;
            }
        }

        public HunterLabUVSetting HunterLabUVSetting
        {
            get;
            protected set;
        }

        public Diffuse8.Aperture Aperture
        {
            get;
            protected set;
        }

        internal override void SetInstrumentSpecificData()
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // DTDs are rejected and no resolver is set, so the XML cannot pull in external
            // content. If the result is not a HunterLabSpecificSettings, both properties keep
            // their current values.
            var r = Serializer.Deserialize(XmlReader.Create(new StringReader(this.InstrumentSpecificData), settings)) as HunterLabSpecificSettings;
            if (r is null)
            {
                return;
            }

            Aperture = r.Aperture;
            HunterLabUVSetting = r.HunterLabUVSetting;
        }

        internal override string GetInstrumentSpecificData()
        {
            // Writes the current settings as XML that SetInstrumentSpecificData can read back.
            var sb = new StringBuilder();
            Serializer.Serialize(new StringWriter(sb), new HunterLabSpecificSettings
        {
            Aperture = this.Aperture,
            HunterLabUVSetting = this.HunterLabUVSetting
        });

            return sb.ToString();
        }

        public override IReadOnlyDictionary<string, object> SpecificData
        {
            get
            {
                // A new read-only dictionary is built on each access, with both settings under
                // fixed keys.
                return new Helper.ReadOnlyDictionary<string, object>(new Dictionary<string, object>
            {
                { "HunterLabUVSetting", this.HunterLabUVSetting },
                { "Aperture", Aperture }
                });
            }
        }
    }
}
