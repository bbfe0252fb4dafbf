/*
 * Represents one Selvera 800 In device on top of SelveRaBaseInstrument, supplying the DC800
 * driver, the SCI specular setting and Selvera800InMeasurement as its measurement type. Both
 * constructors give the base a factory-built range and then run Initialize, which fills a new
 * Selvera800InConfiguration from the optional extended status read during detection. Measurements
 * are built from a reflectance curve through CreateMeasurement or the static Create, which the
 * averaging code also uses, and readings are collected in a Selvera800InMeasurementResult.
 */
using AN.Drivers.SelveRa;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;
using System;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class Selvera800InInstrument : SelveRaBaseInstrument<Selvera800InMeasurement>
	{
		/// <summary>
		/// Without a status, Initialize gets a null interval and a false Calibrated, and
		/// RemainingCalibrationTime uses the base value.
		/// </summary>
		public Selvera800InInstrument(SelveRaConnection connection) : base(connection, Selvera800InFactory.Create<Range>(Selvera800InFactory.Range)) { Initialize(); }
		/// <summary>
		/// _status is assigned before Initialize because Initialize and RemainingCalibrationTime
		/// both read it.
		/// </summary>
		public Selvera800InInstrument(SelveRaConnection connection, ISelveRaStatusExtended status) : base(connection, Selvera800InFactory.Create<Range>(Selvera800InFactory.Range)) { _status = status; Initialize(); }

		void Initialize()
		{
			// A non-numeric interval string makes Convert.ToInt32 throw; during detection that
			// skips the device. Calibrated needs reflection or transmission calibration and more
			// than zero remaining minutes; a null remaining time compares false.
			Configuration = new Selvera800InConfiguration
			{
				LastCalibration = LastCalibrated ?? DateTime.MinValue,
				RemainingCalibration = RemainingCalibrationTime,
				ReferenceAvailable = IsReferenceFileAvailable,
				InstrumentCalibrationInterval = string.IsNullOrWhiteSpace(_status?.CalibrationTimeInterval) ? (TimeSpan?)null : new TimeSpan(Convert.ToInt32(_status?.CalibrationTimeInterval), 0, 0),
				Calibrated = _status?.SelveraStatus.Calibration is CalibrationSetting.Reflection or CalibrationSetting.Transmission && RemainingCalibrationTime > 0,
			};
		}

		protected override double? RemainingCalibrationTime => string.IsNullOrWhiteSpace(_status?.RemainingCalibrationTime?.Trim()) ? base.RemainingCalibrationTime : Convert.ToDouble(_status?.RemainingCalibrationTime?.Trim());
		protected override SpecularComponent SpecularSetting => SpecularComponent.SCI;

		public override string Make => "Selvera";
		public override string Model => "DC800";
		protected override string InstrumentName => "Selvera 800 In";

		private BaseDriver _driver;
		readonly ISelveRaStatusExtended _status;
		/// <summary>
		/// Created on first access and then reused by every later call.
		/// </summary>
		protected override BaseDriver Driver => _driver ?? (_driver = new DriverDC800());

		public override Fractal.ICanMeasureConfiguration Configuration { get; set; }
		/// <summary>
		/// A new switch is built on each access, named after Model.
		/// </summary>
		protected override BooleanSwitch Tracing => new BooleanSwitch(Model ?? "", $"Trace for {InstrumentName}");

		/// <summary>
		/// Wraps the curve in an R with the default gloss correction and the factory range, then in
		/// the factory's geometry set.
		/// </summary>
		protected override Selvera800InMeasurement CreateMeasurement(string name
													 , string instrumentID
													 , bool calibrated
													 , double[] curve
													 , Instruments.Diffuse8.Aperture aperture
													 , GeometriesBase<float> gloss = null
													 , Data.InstrumentInfo info = null
													 , string creator = null
													 , DateTime? created = null)
		{
			var geometries = Selvera800InFactory.Create<R>(new R(R.DefaultGlossCorrection, Selvera800InFactory.Range, curve));
			return new Selvera800InMeasurement(name, instrumentID, calibrated, geometries, aperture, gloss, info, creator, created);
		}

		/// <summary>
		/// Same construction as CreateMeasurement, but static so the averaging code can build a
		/// measurement without an instrument.
		/// </summary>
		public static Selvera800InMeasurement Create(string name
													 , string instrumentID
													 , bool calibrated
													 , double[] curve
													 , Instruments.Diffuse8.Aperture aperture
													 , GeometriesBase<float> gloss = null
													 , Data.InstrumentInfo info = null
													 , string creator = null
													 , DateTime? created = null)
		{
			var geometries = Selvera800InFactory.Create<R>(new R(R.DefaultGlossCorrection, Selvera800InFactory.Range, curve));
			return new Selvera800InMeasurement(name, instrumentID, calibrated, geometries, aperture, gloss, info, creator, created);
		}

	    /// <summary>
	    /// The result sizes its Originals array from configuration.Average.
	    /// </summary>
	    protected override IMeasurementResult<Selvera800InMeasurement> CreateMeasurementResult(ICanMeasureConfiguration configuration)
	    {
	        return new Selvera800InMeasurementResult(configuration);
	    }
	}
}
