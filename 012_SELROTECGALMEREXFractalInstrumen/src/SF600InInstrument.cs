/*
 * Adapts the SF600 device to the shared SelveRa base instrument. The base gets a factory result
 * over SF600InFactory.Range, and the configuration is seeded with the last calibration date. Raw
 * curves become measurements through the same factory steps, both in the protected
 * CreateMeasurement override and in the static Create. Result objects are built from the run's
 * configuration.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments {
    using AN.Drivers.SelveRa;
    using AN.Drivers.SelveRa.Info;
    using System;
    using System.Diagnostics;
    using Data;

    /// <summary>
    /// Holder of specification and methods to comply to the interface so it can be used
    /// by a host software at one certain version.
    /// </summary>
    /// <include file='../Documentation/Drivers.xml' path='drivers/driver/named[@name="SF600InInstrument"]/*' />
    public class SF600InInstrument: SelveRaBaseInstrument<SF600InMeasurement> {
        private BaseDriver _driver;
        /// <summary>
        /// Initialize runs only after the base constructor returns, so Configuration is still null
        /// while the base constructor executes.
        /// </summary>
        public SF600InInstrument(SelveRaConnection connection) : base(connection, SF600InFactory.Create(SF600InFactory.Range)) {
            Initialize();
        }

        private void Initialize() {
            // LastCalibrated comes from the base class; when it is null the date falls back to
            // DateTime.MinValue, the low default the configuration property describes.
            Configuration = new SF600InConfiguration {LastCalibration = LastCalibrated ?? DateTime.MinValue};
        }
        protected override SpecularComponent SpecularSetting { get { return SpecularComponent.SCI; } }
        public override string Make { get { return "SelveRa"; } }
        /// <summary>
        /// This exact string, trailing space included, also names the trace switch built in
        /// Tracing.
        /// </summary>
        public override string Model { get { return "SF600 "; } }
        protected override string InstrumentName { get { return "Selvera DF100 Ex"; } }
        protected override BaseDriver Driver {
            get {
                // The driver is created on first access and the same instance is returned
                // afterwards.
                return _driver ?? (_driver = new DriverSF600());
            }
        }

        public override ICanMeasureConfiguration Configuration { get; set; }

        /// <summary>
        /// Each access builds a new switch, so its setting is read again under the Model name every
        /// time.
        /// </summary>
        protected override BooleanSwitch Tracing {
            get { return new BooleanSwitch(Model ?? "", "Trace for " + InstrumentName); }
        }

        protected override SF600InMeasurement CreateMeasurement(
                string name, 
                string instrumentID, 
                bool calibrated, 
                double[] curve, 
                Diffuse8.Aperture aperture, 
                GeometriesBase<float> gloss = null,
                InstrumentInfo info = null,
                string creator = null, 
                DateTime? created = null) {
            // The curve is wrapped with the default gloss correction over the SF600 range, and the
            // factory then turns it into measurement data.
            var data = SF600InFactory.Create(new R(R.DefaultGlossCorrection, SF600InFactory.Range, curve));
            return new SF600InMeasurement(name, instrumentID, calibrated, data, aperture, gloss, info, creator, created);
        }

        /// <summary>
        /// Static counterpart of CreateMeasurement with identical steps, for callers that have no
        /// instrument instance.
        /// </summary>
        public static SF600InMeasurement Create(
            string name,
            string instrumentID,
            bool calibrated,
            double[] curve,
            Diffuse8.Aperture aperture,
            GeometriesBase<float> gloss = null,
            InstrumentInfo info = null,
            string creator = null,
            DateTime? created = null) {
            var data = SF600InFactory.Create(new R(R.DefaultGlossCorrection, SF600InFactory.Range, curve));
            return new SF600InMeasurement(name, instrumentID, calibrated, data, aperture, gloss, info, creator, created);
        }

        protected override IMeasurementResult<SF600InMeasurement> CreateMeasurementResult(ICanMeasureConfiguration configuration) {
            return new SF600InMeasurementResult(configuration);
        }
    }
}
