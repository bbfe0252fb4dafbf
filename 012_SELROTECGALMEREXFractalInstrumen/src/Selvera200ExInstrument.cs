using System;
using AN.Drivers.SelveRa;
using AN.Drivers.SelveRa.Info;
using SELROTEC.GALMEREX.Fractal.Extensions;
using AN.Drivers.SelveRa.Enums;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Representation of the Selvera 200 Ex
    /// </summary>
    public class Selvera200ExInstrument : SelveRaBaseInstrument<Selvera200ExMeasurement>
    {
        /// <summary>
        /// Unlike the 800 Ex, this instrument has no status-based constructor, so its configuration
        /// holds only the last calibration date.
        /// </summary>
        public Selvera200ExInstrument(SelveRaConnection connection)
            : base(connection, Selvera200ExFactory.Create<Range>(Selvera200ExFactory.Range))
        {
            Initialize();
        }

        /// <summary>
        /// Initialize the configuration.
        /// </summary>
        private void Initialize()
        {
            var configuration = new Selvera200ExConfiguration();
            // A missing calibration date becomes DateTime.MinValue.
            configuration.LastCalibration = LastCalibrated ?? DateTime.MinValue;
            Configuration = configuration;
        }
        protected override SpecularComponent SpecularSetting => SpecularComponent.SCE;
        /// <summary>
        /// The instrument make e.g.: Konica Minolta, Xrite, SelveRa.
        /// </summary>
        public override string Make => "SelveRa";
        /// <summary>
        /// The instrument model.
        /// </summary>
        public override string Model => "DC200 ";
        protected override string InstrumentName => "Selvera 200 Ex";
        /// <summary>
        /// The driver is created on first use and then reused.
        /// </summary>
        protected override BaseDriver Driver => _driver = _driver ?? new DriverDC200(null, null);
        /// <summary>
        /// The settings used for this device.
        /// <para>
        /// <see cref="ICanMeasureConfiguration.Communication"/> 
        /// <see cref="ICanMeasureConfiguration.Components"/> 
        /// <see cref="ICanMeasureConfiguration.Observer"/>
        /// <see cref="ICanMeasureConfiguration.Illuminant"/> 
        /// <see cref="ICanMeasureConfiguration.ColorSpace"/> 
        /// <see cref="ICanMeasureConfiguration.ObservedTime"/> 
        /// are not supported and will be changed to an appropriate setting.
        /// </para>
        /// </summary>
        public override ICanMeasureConfiguration Configuration { get; set; }
        /// <summary>
        /// A new switch is built on every read; because the Model string ends in a space, the
        /// switch name does too.
        /// </summary>
        protected override System.Diagnostics.BooleanSwitch Tracing => new System.Diagnostics.BooleanSwitch(Model ?? "", $"Trace for {InstrumentName}");
        private BaseDriver _driver;
        /// <summary>
        /// Creates a new <see cref="Selvera200ExMeasurement"/> with the given values.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="instrumentID"></param>
        /// <param name="calibrated"></param>
        /// <param name="curve"></param>
        /// <param name="gloss"></param>
        /// <param name="info"></param>
        /// <param name="creator"></param>
        /// <param name="created"></param>
        /// <returns></returns>
        protected override Selvera200ExMeasurement CreateMeasurement(string name, string instrumentID, bool calibrated, double[] curve, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
        {
            // The curve must match the length of the 200 Ex factory range.
            var reflection = Selvera200ExFactory.Create<R>(new R(R.DefaultGlossCorrection, Selvera200ExFactory.Range, curve));
            return new Selvera200ExMeasurement(name, instrumentID, calibrated, reflection, aperture, gloss, info, creator, created);
        }
        /// <summary>
        /// Static form used to create measurements without an instrument instance.
        /// </summary>
        public static Selvera200ExMeasurement Create(string name, string instrumentID, bool calibrated, double[] curve, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
        {
            var reflection = Selvera200ExFactory.Create<R>(new R(R.DefaultGlossCorrection, Selvera200ExFactory.Range, curve));
            return new Selvera200ExMeasurement(name, instrumentID, calibrated, reflection, aperture, gloss, info, creator, created);
        }

        protected override IMeasurementResult<Selvera200ExMeasurement> CreateMeasurementResult(ICanMeasureConfiguration configuration)
        {
            return new Selvera200ExMeasurementResult(configuration);
        }
    }
}
