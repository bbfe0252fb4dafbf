/*
 * Wraps a SelveRa connection as an instrument that produces DF100InMeasurement values through a
 * DF110 driver. The constructor hands the connection and a factory-built range object to the base
 * class, then installs a fresh DF100InConfiguration whose LastCalibration comes from the base's
 * LastCalibrated value. Raw curves become measurements by wrapping them in an R with the default
 * gloss correction over DF100InFactory.Range before building the measurement. Averaged results are
 * produced by a DF100InMeasurementResult bound to a configuration.
 */
using SELROTEC.GALMEREX.Fractal.Extensions;
using System;
using SELROTEC.GALMEREX.Fractal.Data;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class DF100InInstrument : SelveRaBaseInstrument<DF100InMeasurement>
    {
        private AN.Drivers.SelveRa.BaseDriver _driver = null;

        public DF100InInstrument(AN.Drivers.SelveRa.Info.SelveRaConnection connection)
            : base(connection, DF100InFactory.Create(DF100InFactory.Range))
        {
            // The base constructor has already run at this point, so LastCalibrated can be read
            // while the configuration is built.
            this.Initialize();
        }

        private void Initialize()
        {
            // When the base has no calibration date, DateTime.MinValue is stored, which is the low
            // default the LastCalibration description refers to.
            this.Configuration = new DF100InConfiguration()
            {
                LastCalibration = this.LastCalibrated.HasValue ? this.LastCalibrated.Value : DateTime.MinValue
            };
        }

        protected override AN.Drivers.SelveRa.Info.SpecularComponent SpecularSetting
        {
            get { return AN.Drivers.SelveRa.Info.SpecularComponent.SCI; }
        }

        ///<inheritdoc/>
        public override string Make
        {
            get { return "SelveRa"; }
        }

        ///<inheritdoc/>
        public override string Model
        {
            get { return "DF100 "; }
        }

        ///<inheritdoc/>
        protected override string InstrumentName
        {
            get { return "Selvera DF100 Ex"; }
        }

        /// <inheritdoc/>
        protected override AN.Drivers.SelveRa.BaseDriver Driver
        {
            // The driver is created on first access and the same object is returned on every later
            // read.
            get { return _driver ?? (_driver = new AN.Drivers.SelveRa.DriverDF110()); }
        }

        /// <inheritdoc/>
        public override ICanMeasureConfiguration Configuration { get; set; }

        ///<inheritdoc/>
        protected override BooleanSwitch Tracing
        {
            get
            {
                // A new switch is built on every read, named after Model and described with
                // InstrumentName.
                return new BooleanSwitch(this.Model ?? "", "Trace for " + this.InstrumentName);
            }
        }

        protected override DF100InMeasurement CreateMeasurement(string name, string instrumentID, bool calibrated, double[] curve, Diffuse8.Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
        {
            // The curve values are taken as lying over DF100InFactory.Range with the default gloss
            // correction, and the factory turns that R into measurement data.
            var data = DF100InFactory.Create(new R(R.DefaultGlossCorrection, DF100InFactory.Range, curve));
            
            return new DF100InMeasurement(name, instrumentID, calibrated, data, aperture, gloss, info, creator, created);
        }

        /// <summary>
        /// Static counterpart of CreateMeasurement that builds the same measurement data without an
        /// instrument instance.
        /// </summary>
        public static DF100InMeasurement Create(string name, string instrumentID, bool calibrated, double[] curve, Diffuse8.Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
        {
            var data = DF100InFactory.Create(new R(R.DefaultGlossCorrection, DF100InFactory.Range, curve));

            return new DF100InMeasurement(name, instrumentID, calibrated, data, aperture, gloss, info, creator, created);
        }

        protected override IMeasurementResult<DF100InMeasurement> CreateMeasurementResult(ICanMeasureConfiguration configuration)
        {
            return new DF100InMeasurementResult(configuration);
        }
    }
}
