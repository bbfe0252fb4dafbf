/*
 * Wraps one DF100 connection for the SelveRa base class, passing it the DF100 range at
 * construction and then installing a fresh DF100ExConfiguration. Curves reported through
 * CreateMeasurement are turned by the static Create into an R value over that same range, so the
 * instrument and its measurements share one range.
 */
using System;
using System.Diagnostics;
using AN.Drivers.SelveRa.Info;
using SELROTEC.GALMEREX.Fractal.Data;
using AN.Drivers.SelveRa;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using Range = SELROTEC.GALMEREX.Fractal.Range;
using Spectrum = SELROTEC.GALMEREX.Fractal.Spectrum;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Instrument for the DF100 model that plugs its driver, range, configuration and measurement
	/// types into the shared SelveRa base.
	/// </summary>
	public class DF100ExInstrument
		: SelveRaBaseInstrument<DF100ExMeasurement>
	{
		/// <summary>
		/// Created on the first Driver access and reused afterwards.
		/// </summary>
		private BaseDriver _driver;

		public DF100ExInstrument(SelveRaConnection connection)
			: base(connection, DF100ExFactory.Create<Range>( DF100ExFactory.Range ))
		{
			this.Initialize();
		}

		private void Initialize()
		{
			// Runs after the base constructor, so LastCalibrated can already be read; a missing
			// date becomes DateTime.MinValue, the low default the configuration describes.
			this.Configuration = new DF100ExConfiguration()
			{
				LastCalibration = this.LastCalibrated ?? DateTime.MinValue,
			};
		}


		protected override SpecularComponent SpecularSetting
		{
			get
			{
				return SpecularComponent.SCE;
			}
		}

		public override string Make
		{
			get
			{
				return "SelveRa";
			}
		}

		public override string Model
		{
			get
			{
				return "DF100";
			}
		}

		protected override string InstrumentName
		{
			get
			{
				return "Selvera DF100 Ex";
			}
		}

		protected override BaseDriver Driver
		{
			get
			{
				// Built with both arguments null, unlike the driver in DF100ExManager, which is
				// given the SelveRa data folder.
				return _driver ?? ( _driver= new DriverDF110( null, null ) );
			}
		}

		public override ICanMeasureConfiguration Configuration
		{
			get;
			set;
		}

		protected override BooleanSwitch Tracing
		{
			get
			{
				// A new switch is built on every read, named after Model.
				return new BooleanSwitch(
					displayName: this.Model ?? "",
					description: $"Trace for {this.InstrumentName}"
				);
			}
		}

		protected override DF100ExMeasurement CreateMeasurement( string name
																, string instrumentID
																, bool calibrated
																, double[] curve
																, Aperture aperture
																, GeometriesBase<float> gloss = null
																, InstrumentInfo info = null
																, string creator = null
																, DateTime? created = null )
		{
			// Forwards to the static Create so measurements can also be built without an instance.
			return Create( name, instrumentID, calibrated, curve, aperture, gloss, info, creator, created );
		}

		public static DF100ExMeasurement Create( string name
																, string instrumentID
																, bool calibrated
																, double[] curve
																, Aperture aperture
																, GeometriesBase<float> gloss = null
																, InstrumentInfo info = null
																, string creator = null
																, DateTime? created = null )
		{
			// Wraps the curve with the default gloss correction and the DF100 range; the gloss
			// argument goes to the measurement unchanged.
			var value= DF100ExFactory.Create<R>( new R( R.DefaultGlossCorrection, DF100ExFactory.Range, curve ) );
			return new DF100ExMeasurement( name, instrumentID, calibrated, value, aperture, gloss, info, creator, created );
		}

		protected override IMeasurementResult<DF100ExMeasurement> CreateMeasurementResult(ICanMeasureConfiguration configuration)
		{
			return new DF100ExMeasurementResult( configuration );
		}
	}
}
