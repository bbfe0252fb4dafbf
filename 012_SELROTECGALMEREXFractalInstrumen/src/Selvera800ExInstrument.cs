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
    /// Representation of the Selvera 800 Ex
    /// </summary>
    public class Selvera800ExInstrument : SelveRaBaseInstrument<Selvera800ExMeasurement>
    {
        /// <summary>
        /// The base receives the wavelength range built by the 800 Ex factory, so measurements
        /// created later must use the same factory range to match it.
        /// </summary>
        public Selvera800ExInstrument(SelveRaConnection connection)
            : base(connection, Selvera800ExFactory.Create<Range>(Selvera800ExFactory.Range))
        {
            // Runs without a status object, so every status-derived value in the configuration
            // falls back to its default here.
            Initialize();
        }

        public Selvera800ExInstrument(SelveRaConnection connection, ISelveRaStatusExtended status)
            : this(connection)
        {
            // The chained constructor has already built a configuration; assigning the status and
            // initializing again replaces it with one that reflects the instrument status.
            _status = status;
            Initialize();
        }
        /// <summary>
        /// Initialize the configuration.
        /// </summary>
        private void Initialize()
        {
            var configuration = new Selvera800ExConfiguration();
            // A missing calibration date becomes DateTime.MinValue, so a never-calibrated device
            // reports the lowest possible date instead of null.
            configuration.LastCalibration = LastCalibrated ?? DateTime.MinValue;
            configuration.RemainingCalibration = RemainingCalibrationTime;
            configuration.ReferenceAvailable = IsReferenceFileAvailable;
            // The status interval string is read as whole hours; a null or blank value stores no
            // interval, and non-numeric text makes Convert.ToInt32 throw.
            configuration.InstrumentCalibrationInterval = string.IsNullOrWhiteSpace(_status?.CalibrationTimeInterval) ? (TimeSpan?)null : new TimeSpan(Convert.ToInt32(_status?.CalibrationTimeInterval), 0, 0);
            // Without a status this compares null with a setting and is always false.
            configuration.Calibrated = _status?.SelveraStatus.Calibration is CalibrationSetting.Reflection or CalibrationSetting.Transmission && RemainingCalibrationTime > 0;
            Configuration = configuration;
        }
        /// <summary>
        /// Gets the remaining instrument calibration time.
        /// </summary>
        protected override double? RemainingCalibrationTime => !string.IsNullOrWhiteSpace(_status?.RemainingCalibrationTime?.Trim()) ? (double?)Convert.ToDouble(_status?.RemainingCalibrationTime?.Trim()) : base.RemainingCalibrationTime;
        /// <summary>
        /// Only the specular-excluded geometry is reported for this model.
        /// </summary>
        protected override SpecularComponent SpecularSetting => SpecularComponent.SCE;
        /// <summary>
        /// The instrument make e.g.: Konica Minolta, Xrite, SelveRa.
        /// </summary>
        public override string Make => "Selvera";
        /// <summary>
        /// The instrument model.
        /// </summary>
        public override string Model => "DC800";
        protected override string InstrumentName => "Selvera 800 Ex";
        /// <summary>
        /// The driver is created on first use and then reused for later calls.
        /// </summary>
        protected override BaseDriver Driver => _driver = _driver ?? new DriverDC800(null, null);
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
        /// A new switch is built on every read, so its state is not kept between reads.
        /// </summary>
        protected override System.Diagnostics.BooleanSwitch Tracing => new System.Diagnostics.BooleanSwitch(Model ?? "", $"Trace for {InstrumentName}");
        private readonly ISelveRaStatusExtended _status;
        private BaseDriver _driver;
        /// <summary>
        /// Creates a new <see cref="Selvera800ExMeasurement"/> with the given values.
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
        protected override Selvera800ExMeasurement CreateMeasurement(string name, string instrumentID, bool calibrated, double[] curve, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
        {
            // The curve is wrapped with the default gloss correction and the factory range; its
            // length must match that range.
            var reflection = Selvera800ExFactory.Create<R>(new R(R.DefaultGlossCorrection, Selvera800ExFactory.Range, curve));
            return new Selvera800ExMeasurement(name, instrumentID, calibrated, reflection, aperture, gloss, info, creator, created);
        }
        /// <summary>
        /// Static twin of CreateMeasurement so the measurement result can build an averaged
        /// measurement without an instrument instance.
        /// </summary>
        public static Selvera800ExMeasurement Create(string name, string instrumentID, bool calibrated, double[] curve, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
        {
            var reflection = Selvera800ExFactory.Create<R>(new R(R.DefaultGlossCorrection, Selvera800ExFactory.Range, curve));
            return new Selvera800ExMeasurement(name, instrumentID, calibrated, reflection, aperture, gloss, info, creator, created);
        }

        protected override IMeasurementResult<Selvera800ExMeasurement> CreateMeasurementResult(ICanMeasureConfiguration configuration)
        {
            return new Selvera800ExMeasurementResult(configuration);
        }
    }
}
