using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AN.Drivers.SelveRa;
using AN.Drivers.SelveRa.Info;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Represents the additional internal only configuration for a <see cref="Selvera200InInstrument"/>.
    /// </summary>
    public class Selvera200InConfiguration : MeasureConfiguration
    {
        /// <summary>
        /// Initializes a new instance of a <see cref="Selvera200InConfiguration"/>
        /// </summary>
        public Selvera200InConfiguration()
        {
            // Constructor defaults: each measurement averages two readings.
            LiftTimeout = TimeSpan.FromSeconds( 5.0 );
            Average = 2;
        }

        /// <summary>Indication if the device is calibrated.</summary>
        [Description( "Indication if the device is calibrated." )]
        [Category( "Info" )]
        public bool Calibrated { get; internal set; }

        /// <summary>Indication if the required reference file is stored on the system, if not contact the instrument specialist.</summary>
        [Description( "Indication if the required reference file is stored on the system, if not contact the instrument specialist." )]
        [Category( "Info" )]
        public bool ReferenceAvailable { get; internal set; }

        /// <summary>The last calibration date, if no calibration was performed on this system the date is set to a low default.</summary>
        [Description( "The last calibration date, if no calibration was performed on this system the date is set to a low default." )]
        [Category( "Requirements" )]
        public DateTime LastCalibration { get; internal set; }

        /// <summary>Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.</summary>
        [Description( "Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing." )]
        [Category( "Feedback" )]
        [DefaultValue( false )]
        public override bool ConfirmFinish
        {
            get; set;
        }

        /// <summary>Gets the outlier thresholds.</summary>
        [Browsable( false )]
        public Selvera200InOutlierThresholds OutlierThresholds { get { return Selvera200InOutlierThresholds.Default; } }

        /// <summary>When calibration is not valid you can ignore the state by setting this flag to true.</summary>
        [Description( "When calibration is not valid you can ignore the state by setting this flag to true." )]
        [Category( "Calibration" )]
        [DefaultValue( false )]
        public override bool IgnoreCalibration
        {
            get;set;
        }
        
        /// <summary>The calibration interval specified in days</summary>
        [Description( "The calibration interval specified in days" )]
        [Category( "Calibration" )]
        public override TimeSpan CalibrationInterval
        {
            // Fixed at seven days; there is no setter, so the interval cannot be configured.
            get { return TimeSpan.FromDays( 7 ); }
        }

        /// <summary>
        /// This instrument does not support texture capture.
        /// </summary>
        public override bool TextureSupported
        {
            get { return false; }
        }

        /// <summary>
        /// This instrument does not support picture capture.
        /// </summary>
        public override bool PicturesSupported
        {
            get { return false; }
        }

        /// <summary>
        /// This instrument does not support texture capture.
        /// </summary>
        [Browsable( false )]
        public override bool Texture
        {
            get { return false; }
        }

        /// <summary>
        /// This instrument does not support picture capture.
        /// </summary>
        [Browsable( false )]
        public override bool Pictures
        {
            get { return false; }
        }
    }

    /// <summary>Represents the Selvera 200 In instrument.</summary>
    public class Selvera200InInstrument : SelveRaBaseInstrument<Selvera200InMeasurement>
    {
        /// <summary>Initializes a new instance of the <see cref="Selvera200InInstrument"/> class.</summary>
        /// <param name="connection">The <see cref="SelveRaConnection"/> information.</param>
        public Selvera200InInstrument( SelveRaConnection connection )
            : base( connection,Selvera200InFactory.Create<Range>( Selvera200InFactory.Range ) )
        {
            Initialize();
        }

        private void Initialize()
        {
            // Without a stored calibration date, MinValue stands in so the date always has a value
            // and compares as older than any real calibration.
            Configuration = new Selvera200InConfiguration() { LastCalibration = LastCalibrated ?? DateTime.MinValue };
        }

        /// <summary>
        /// The specular component is included.
        /// </summary>
        protected override SpecularComponent SpecularSetting
        {
            get { return SpecularComponent.SCI; }
        }

        /// <summary>
        /// Returns the manufacturer of this instrument, this value is NULL if this instrument is not supported.
        /// </summary>
        public override string Make
        {
            get { return "SelveRa"; }
        }

        /// <summary>
        /// Returns the model of this instrument, this value is NULL if this instrument is not supported.
        /// </summary>
        public override string Model
        {
            // The model string ends in a space and is also used as the trace switch name.
            get { return "DC200 "; }
        }
        /// <summary>
        /// Returns the instrument name.
        /// </summary>
        protected override string InstrumentName
        {
            get { return "Selvera 200 In"; }
        }

        /// <summary>
        /// Returns the driver for instrument.
        /// </summary>
        protected override BaseDriver Driver
        {
            // The driver is created lazily once per instance with a null argument, unlike
            // detection, which passes the data folder.
            get { return _driver ?? ( _driver = new DriverDC200( null ) ); }
        }
        private BaseDriver _driver;

        /// <summary>
        /// Provides configuration that can be used with a <see cref="MeasurementFactory"/> ot define how a measurement is performed.
        /// </summary>
        public override ICanMeasureConfiguration Configuration
        {
            get;set;
        }

        /// <summary>
        /// Provides the switch used for tracing many points in processes.
        /// </summary>
        protected override BooleanSwitch Tracing
        {
            get
            {
                // A new switch is built on each access; the null fallback keeps the constructor
                // from getting a null name.
                return new BooleanSwitch( Model ?? "","Trace for " + InstrumentName );
            }
        }

        /// <summary>
        /// Creates a new <see cref="Selvera200InMeasurement"/>.
        /// </summary>
        /// <param name="name">The name of the measurement.</param>
        /// <param name="instrumentID">The instrument ID.</param>
        /// <param name="calibrated">Indicates if the measurement is calibrated.</param>
        /// <param name="curve">The measurement curve data.</param>
        /// <param name="aperture">The aperture.</param>
        /// <param name="gloss">The (optional) gloss curve.</param>		  
        /// <param name="created">The created date.</param>
        /// <param name="creator">The creator.</param>
        /// <param name="info">The instrument info.</param>
        /// <returns></returns>
        protected override Selvera200InMeasurement CreateMeasurement(
            string name,
            string instrumentID,
            bool calibrated,
            double[] curve,
            Aperture aperture,
            GeometriesBase<Single> gloss = null,
            InstrumentInfo info = null,
            string creator = null,
            DateTime? created = default( System.DateTime? ) )
        {
            // The curve is wrapped with the default gloss correction over the factory's range
            // before building the measurement; Create below does the same so both paths give equal
            // results.
            var dc65 = Selvera200InFactory.Create<R>(
                new R( R.DefaultGlossCorrection,
                Selvera200InFactory.Range,curve ) );
            return new Selvera200InMeasurement(
                name,
                instrumentID,
                calibrated,
                dc65,
                aperture,
                gloss,
                info,
                creator,
                created );
        }

        /// <summary>
        /// Creates a new <see cref="Selvera200InMeasurement"/>.
        /// </summary>
        /// <param name="name">The name of the measurement.</param>
        /// <param name="instrumentID">The instrument ID.</param>
        /// <param name="calibrated">Indicates if the measurement is calibrated.</param>
        /// <param name="curve">The measurement curve data.</param>
        /// <param name="aperture">The aperture.</param>
        /// <param name="gloss">The (optional) gloss curve.</param>		  
        /// <param name="created">The created date.</param>
        /// <param name="creator">The creator.</param>
        /// <param name="info">The instrument info.</param>
        /// <returns></returns>
        public static Selvera200InMeasurement Create(
           string name,
           string instrumentID,
           bool calibrated,
           double[] curve,
           Aperture aperture,
           GeometriesBase<Single> gloss = null,
           InstrumentInfo info = null,
           string creator = null,
           DateTime? created = default( System.DateTime? ) )
        {
            var dc65 = Selvera200InFactory.Create<R>(
                new R( R.DefaultGlossCorrection,
                Selvera200InFactory.Range,curve ) );

            return new Selvera200InMeasurement(
                name,
                instrumentID,
                calibrated,
                dc65,
                aperture,
                gloss,
                info,
                creator,
                created );
        }

        /// <summary>
        /// Internal method that returns the <see cref="IMeasurementResult{TMeasurement}"/> for instrument.
        /// </summary>
        /// <param name="configuration">The <see cref="ICanMeasureConfiguration"/>.</param>
        /// <returns>A <see cref="IMeasurementResult{TMeasurement}"/>.</returns>
        protected override IMeasurementResult<Selvera200InMeasurement> CreateMeasurementResult( ICanMeasureConfiguration configuration )
        {
            return new Selvera200InMeasurementResult( configuration );
        }
    }

    /// <summary>The Selvera200InManager interface.</summary>
    [Export( typeof( IInstrumentManager ) )]
    public class Selvera200InManager : IInstrumentManager
    {
        /// <summary>Detects the specified rescan.</summary>
        /// <param name="rescan">if set to <c>true</c> [rescan].</param>
        /// <returns>Returns a <see cref="IEnumerable{IInstrument}"/>.</returns>
        public static IEnumerable<Selvera200InInstrument> Detect( bool rescan )
        {
            // The detection driver is disposed only when enumeration finishes or is abandoned,
            // since this is a lazy iterator.
            using( var drvInst = new DriverDC200( SelveRa.EnsureDataFolder() ) )
                foreach( var conn in drvInst.GetInstruments( rescan ) )
                {
                    Selvera200InInstrument item;
                    try
                    {
                        // An instrument whose construction throws is skipped so one failing
                        // connection does not stop detection of the rest.
                        item = new Selvera200InInstrument( conn );
                    }
                    catch
                    {
                        continue;
                    }

                    yield return item;
                }
        }

        /// <summary>Returns the instrument name.</summary>
        public string InstrumentName { get { return "Selvera 200 In"; } }

        /// <summary>Detects the devices.</summary>
        /// <param name="rescan">if set to <c>true</c> [rescan].</param>
        /// <returns></returns>
        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices( bool rescan )
        {
            // Works because IEnumerable is covariant, assuming the instrument type implements
            // ICanMeasure<IMeasurement>; detection itself runs only when the result is enumerated.
            return Detect( rescan );
        }
    }
}
