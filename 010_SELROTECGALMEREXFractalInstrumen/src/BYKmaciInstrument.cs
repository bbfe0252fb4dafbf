/*
 * Wraps a driver for a multi-angle color and texture spectrophotometer as an instrument that can
 * calibrate and measure, reporting each step through feedback events. The constructor connects
 * over the given connection and replaces the connection-based id with the serial number the device
 * reports. Calibrate walks through black, pin, white and, when texture is configured, camera
 * calibration. Measure positions the device, takes and reads measurements for each rotation, and
 * averages them and reruns outliers when configured. Driver calls are made inside `lock (pad)`,
 * and Monitor locks are reentrant for the same thread, so helpers that lock again do not block
 * inside Measure or Calibrate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SELROTEC.GALMEREX.Fractal.Data;
using AN.Drivers.BYK;
using AN.Drivers.BYK.Drivers;
using AN.Drivers.BYK.Enums;
using AN.Drivers.BYK.Exceptions;
using AN.Drivers.BYK.Info;
using AN.Drivers.BYK.Interfaces;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Representation of the on instrument.
	/// </summary>
	/// <seealso cref="BYKmaciMeasurement" />
	public sealed class BYKmaciInstrument : Spectrophotometer, ICanMeasure<BYKmaciMeasurement>, ICanCalibrate
	{
		#region Properties

		/// <summary>
		/// Connection passed to the constructor; Connect reuses it to reconnect to the same device.
		/// </summary>
		private readonly BYKConnection _bykConnection;
		/// <summary>
		/// Starts as the connection's serial number and is replaced by the serial the device
		/// reports once the constructor connects. It labels trace output and names image folders.
		/// </summary>
		private string instrumentId;

		/// <summary>
		/// Tracing switch
		/// </summary>
		private static readonly BooleanSwitch Tracing = new BooleanSwitch("BYKmaci instrument", "BYKmaci instrument representation");

		/// <summary>
		/// Device configuration options
		/// </summary>
		public BYKmaciConfiguration Configuration { get; set; }

		/// <summary>
		/// Gets the configuration used for measuring
		/// </summary>
		ICanMeasureConfiguration ICanMeasure<BYKmaciMeasurement>.Configuration
		{
			// Both interface views share the one Configuration property.
			get { return Configuration; }
			set
			{
				// Only a BYKmaciConfiguration is accepted; any other type, and null too (because
				// `null is T` is false), throws NotSupportedException.
				if (value is BYKmaciConfiguration)
					Configuration = value as BYKmaciConfiguration;
				else
					throw new NotSupportedException("The configuration of the BYKmaciMeasurement must be an BYKmaciConfiguration");
			}
		}

		/// <summary>
		/// Gets the configuration used for calibration
		/// </summary>
		ICanCalibrateConfiguration ICanCalibrate.Configuration { get { return Configuration; } }

		#endregion

		#region Private instance fields
		/// <summary>
		/// Created once here and used for every device call; Dispose disconnects it.
		/// </summary>
		private readonly BYKmacIDriver _driver; // Driver instance

		/// <summary>
		/// Stays -1 when the connection attempt in the constructor fails.
		/// </summary>
		private int serialNumber = -1;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance <see cref="BYKmaciInstrument"/> within a specified port.
		/// </summary>
		/// <param name="connection">The Port associated with the spectrophotometer.</param>
		public BYKmaciInstrument(BYKConnection connection)
			: base(BYKmaciFactory.Create(BYKmaciFactory.Range, BYKmaciFactory.Range, BYKmaciFactory.Range, BYKmaciFactory.Range, BYKmaciFactory.Range, BYKmaciFactory.Range), BykShared.Lock)
		{
			// The base receives six identical ranges from the factory and BykShared.Lock.
			_driver = new BYKmacIDriver();
			_bykConnection = connection;
			// Gives trace output an id before the device itself can be asked for its serial.
			instrumentId = _bykConnection.SerialNumber.ToString(CultureInfo.InvariantCulture);

			// Apply instrument trace have priority
			Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Starting " + GetType().Name, instrumentId);

			// A fresh default configuration; callers replace it through the Configuration
			// property.
			Configuration = new BYKmaciConfiguration();

			// This Write has no newline, so the following "Connection okay." or "Connection
			// failed." ends up on the same trace line.
			Trace.WriteIf(BYKmaciInstrument.Tracing.Enabled, "Connecting to " + InstrumentId + "... ", InstrumentId);

			// Establish connection
			_driver.Connect(_bykConnection);		
			// A failed connect does not throw here: the instance is still built, keeps the
			// connection's serial as its id, and leaves serialNumber at -1.
			if (_driver.IsConnected())
			{
				// Store serial number
				var instrument = _driver.GetInstrumentInfo();
				// This serial replaces the connection-based id for all later trace output and
				// image folder names.
				serialNumber = instrument.SerialNumber;
				instrumentId = serialNumber.ToString(CultureInfo.InvariantCulture);

				// The lines below run only when tracing is on, so turning tracing off saves the
				// extra version and calibration queries when the device is opened.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Connection okay.", InstrumentId);

				// The version and calibration dump is grouped under one check rather than using
				// WriteLineIf on each line.
				if (BYKmaciInstrument.Tracing.Enabled)
				{
					// DriverVersions locks pad itself while it is enumerated; ToList runs the
					// enumeration to its end so that lock is released before the next block.
					Trace.WriteLine("Driver versions", InstrumentId);
					foreach (var version in DriverVersions.ToList())
						Trace.WriteLine(string.Concat("\t", version.Key, " : ", version.Value), InstrumentId);

					// The LED and calibration queries are grouped under one lock so the logged
					// flags come from a single device session.
					lock (pad)
					{
						// Only the boolean result is logged here; the value is not stored.
						bool hasPowerLamp = _driver.HasPowerLEDForAngle75Installed();
						// One calibration info snapshot supplies all of the flags and times logged
						// below.
						var calibration = _driver.GetCalibrationInfo();
						Trace.WriteLine("75 Power LED : " + (hasPowerLamp ? "true" : "false"), InstrumentId);
						Trace.WriteLine("Pins : calibrated = " + (calibration.PinsCalibrated ? "true" : "false"), InstrumentId);
						Trace.WriteLine("Black : calibrated = " + (calibration.BlackCalibrated ? "true" : "false"), InstrumentId);
						Trace.WriteLine("White: calibrated = " + (calibration.WhiteCalibrated ? "true" : "false"), InstrumentId);
						Trace.WriteLine("Camera: calibrated = " + (calibration.CameraCalibrated ? "true" : "false"), InstrumentId);
						Trace.WriteLine("Last color calibration: " + calibration.LastWhiteCalibrationDate, InstrumentId);
						Trace.WriteLine("Last texture calibration: " + calibration.LastCameraCalibrationDate, InstrumentId);
						Trace.WriteLine("Last cyan check: " + calibration.LastCyanCheckDate, InstrumentId);
					}
				}
			}
			else
			{
				// serialNumber stays -1 and InstrumentId keeps the connection's serial.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Connection failed.", InstrumentId);
			}
		}

		#region Temperatures
		/// <summary>
		/// Gets the panel temperature in °C.
		/// </summary>
		private float? GetPanelTemperature()
		{
			// Holding pad keeps this query from interleaving with a measurement or calibration
			// running on another thread.
			lock (pad)
			{
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Getting surface temperature...", InstrumentId);
				// The driver value is cast to float. Because the local is a non-null float, the
				// nullable return is always filled on this path.
				var temperature = (float) _driver.GetSurfaceTemperatureActual();
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Surface temperature " + temperature + "°C", InstrumentId);

				// Callers treat null as a failed check, but this path always returns a value.
				return temperature;
			}
		}
		
		/// <summary>
		/// Gets the device body temperature in °C.
		/// </summary>
		private float? GetBodyTemperature()
		{
			// Same locking pattern as the panel reading.
			lock (pad)
			{
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Getting device body temperature...", InstrumentId);

				// Reads the unit's own temperature rather than the surface under the device.
				var temperature = (float)_driver.GetUnitTemperatureActual();
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Device temperature " + temperature + "°C", InstrumentId);
				// IsBodyTemperatureOkay compares this value with the configured range.
				return temperature;
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Fixed text reported as the instrument make.
		/// </summary>
		public override string Make
		{
			get { return "Byk-Gardner"; }
		}

		/// <summary>
		/// Fixed model text; CreateImageDirectory also uses it as a folder name.
		/// </summary>
		public override string Model
		{
			get { return "BYK-mac i"; }
		}

		/// <summary>
		/// Reflects the device serial after a successful connect, otherwise the connection's
		/// serial.
		/// </summary>
		public override string InstrumentId { get { return instrumentId; } }

		/// <summary>
		/// Measure joins these pairs into the version string stored with each measurement, and the
		/// constructor traces them.
		/// </summary>
		public override IEnumerable<KeyValuePair<string, Version>> DriverVersions
		{
			// Because this is an iterator, the lock is taken at the first MoveNext and held until
			// the enumeration finishes or is disposed, so callers should enumerate it fully.
			get
			{
				// One GetInstrumentInfo call supplies the six device entries.
				lock (pad)
				{
					// A version string that toVersion cannot parse throws from inside the
					// enumeration, which breaks off the rest of the list.
					var info = _driver.GetInstrumentInfo();
					yield return new KeyValuePair<string, Version>("Boot", toVersion(info.BootloaderVersion));
					yield return new KeyValuePair<string, Version>("Camera", toVersion(info.CameraVersion));
					yield return new KeyValuePair<string, Version>("CatalogNr", toVersion(info.CatalogNumber));
					yield return new KeyValuePair<string, Version>("Firmware", toVersion(info.FirmwareVersion));
					yield return new KeyValuePair<string, Version>("FPGA", toVersion(info.FPGAVersion));
					yield return new KeyValuePair<string, Version>("Optics", toVersion(info.OpticsVersion));
					// The OS entry is keyed by the platform name, such as Win32NT.
					yield return new KeyValuePair<string, Version>(Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version);
					// ImageRuntimeVersion has a leading "v", as in "v4.0.30319", which is trimmed
					// so Version can parse it.
					yield return new KeyValuePair<string, Version>(".NET", new Version(Assembly.GetExecutingAssembly().ImageRuntimeVersion.TrimStart('v')));
					yield return new KeyValuePair<string, Version>("Fractal", typeof(SpectrophotometerType).Assembly.GetName().Version);
					yield return new KeyValuePair<string, Version>("Driver", typeof(BYKmaciFactory).Assembly.GetName().Version);
					// The last pair's key comes from the driver itself, not from a fixed label.
					yield return new KeyValuePair<string, Version>(_driver.NativeDriver, _driver.NativeVersion);
				}
			}
		}
		/// <summary>
		/// Converts a dotted string of one to four numeric parts into a Version.
		/// </summary>
		private Version toVersion(string p)
		{
			// For example, "7" becomes 7.0, "2.1.5" becomes 2.1.5, and five or more parts fall
			// through to the default case.
			string[] parts = p.Split('.');
			// An empty string splits into one empty part, and int.Parse throws FormatException on
			// it, as it does on any part that is not numeric.
			switch (parts.Length)
			{
				// Version needs at least a major and a minor number, so a single part gets a minor
				// of 0.
				case 1:
					return new Version(int.Parse(parts[0]), 0);
				case 2:
					return new Version(int.Parse(parts[0]), int.Parse(parts[1]));
				case 3:
					return new Version(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
				case 4:
					return new Version(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
				// Any count above four gives an empty Version, 0.0.
				default:
					return new Version();
			}
		}

		/// <summary>
		/// Each read asks the driver again instead of using a cached value.
		/// </summary>
		public override bool Connected
		{
			get
			{
				// Locked so a status query does not interleave with other commands sent to the
				// device.
				lock (pad)
				{
					var connected = _driver.IsConnected();
					// Each status read is traced when tracing is on.
					Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Getting connection status " + (connected ? "okay." : "failed."), InstrumentId);
					return connected;
				}
			}
		}

		/// <summary>
		/// Connects again over the connection this instance was made for.
		/// </summary>
		public override bool Connect()
		{
			// Reuses the stored connection; the result is the driver's connection state right
			// after the attempt.
			lock (pad)
			{
				_driver.Connect(_bykConnection);
				return _driver.IsConnected();
			}
		}

		/// <summary>
		/// Locked so a disconnect cannot land in the middle of a command sequence.
		/// </summary>
		public override void Disconnect()
		{
			lock (pad)
				_driver.Disconnect();
		}

		/// <summary>
		/// Called when feedback is to be provided.
		/// </summary>
		/// <param name="status">The current status of the process.</param>
		/// <param name="information">Optional additional information.</param>
		/// <param name="options">Optional actions that are possible on this feedback, if null this is determined from the host. <see cref="Choice"/> is added to this.</param>
		/// <param name="default">The default choice to take if the OnFeedback is null.</param>
		/// <param name="exception">The exception that is the cause of this feedback.</param>
		/// <returns>The response as selected in the feedback event.</returns>
		private FeedbackChoice OnFeedback(FeedbackStatus status, string information = null, FeedbackOptions? options = null, FeedbackChoice @default = FeedbackChoice.OK, Exception exception = null)
		{
			// Options left null are determined by the host, as the parameter note says.
			var args = new FeedbackArgs(status, information, options, @default, exception);
			// The base raises the feedback event, and the handler writes its answer into
			// args.Response.
			base.OnFeedback(args);

			// Only Question feedback with a neutral answer goes untraced. This keeps the frequent
			// contact-polling questions out of the trace while still recording when a user aborts
			// or cancels.
			if (Tracing.Enabled &&
				(status != FeedbackStatus.Question ||
				 args.Response == FeedbackChoice.Abort ||
				 args.Response == FeedbackChoice.Cancel))
			{
				lock (pad)
				{
					// Double newlines in the text are halved so the traced message is more
					// compact.
					var text = information == null
						? string.Empty
						: information.Replace(Environment.NewLine + Environment.NewLine, Environment.NewLine);
					// The short form is used when nothing needs choosing. For example, Error with
					// OK answered OK gives "[Error] text", while Information with OKCancel
					// answered Cancel gives "[Information] text (OKCancel => Cancel)".
					var message = options == null || options == FeedbackOptions.OK && (args.Response == FeedbackChoice.OK || args.Response == FeedbackChoice.None)
						? string.Format("[{0}] {1}", status, text)
						: string.Format("[{0}] {1} ({2} => {3})", status, text, options ?? (object)"-", args.Response);
					// The instance id is the trace category, so lines from several instruments can
					// be told apart.
					Trace.WriteLine(message, InstrumentId);
				}
			}

			// The caller receives whatever the handler chose; without a handler this is the
			// default passed in.
			return args.Response;
		}
		#region Calibration

		#region Information
		/// <summary>
		/// Reports the older of the color and camera calibration times when texture is on, because
		/// both calibrations must be valid for a texture measurement.
		/// </summary>
		public DateTime? LastCalibrated
		{
			get
			{
				// Holding pad keeps this query from running during a calibration or measurement.
				lock (pad)
				{
					Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Getting device last calibration...", InstrumentId);
					var info = _driver.GetCalibrationInfo();
					// Starts from the white (color) calibration time.
					var lastCalibrated = info.LastWhiteCalibrationDate;
					// For example, with white calibrated 2 days ago and camera 9 days ago, texture
					// mode reports the camera time, 9 days ago.
					if (Configuration.Texture)
					{
						var cameraCalibratedDate = info.LastCameraCalibrationDate;
						if (cameraCalibratedDate < lastCalibrated)
							lastCalibrated = cameraCalibratedDate;
					}

					Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Device last calibration retrieved.", InstrumentId);
					// This value is recorded as the last calibration with each measurement unless
					// calibration-app settings are in use.
					return lastCalibrated;
				}
			}
		}
		#endregion

		/// <summary>
		/// Calibrates the device.
		/// </summary>
		/// <returns><c>true</c> if the calibration succeeded; otherwise, <c>false</c>.</returns>
		public bool Calibrate()
		{
			// Stays false on every cancel or failure path; only the success branches set it to
			// true.
			var effective = false;

			// Reset starts a new feedback sequence before the first prompt of the calibration.
			OnFeedback(FeedbackStatus.Reset, "Calibrating");

			try
			{
				// Appended to error texts so the user sees that the run stops there.
				var abort =  Environment.NewLine + Environment.NewLine + "Calibration canceled.";
				// Polling interval for the pin-contact loops below.
				TimeSpan jiffy = TimeSpan.FromMilliseconds(200);
				// The lock is held for the whole calibration, so no measurement or status query
				// can interleave with it.
				lock (pad)
				{
					// When the device is not connected nothing is prompted, and the finally block
					// reports "Calibration canceled.".
					if (_driver.IsConnected())
					{
						Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Calibration...", InstrumentId);

						// Filled by the body-temperature check and shown in the error message when
						// the check fails.
						float? temperature;
						// Body temperature
						if (!IsBodyTemperatureOkay(out temperature))
						{
							// The temperature is formatted into the message; the return below
							// still runs the finally block, which reports Abort.
							OnFeedback(FeedbackStatus.Error, String.Format("Body temperature ({0} °C) is not okay." + abort, temperature), FeedbackOptions.OK);
							// Any return inside the try still runs the finally block, which sends
							// the Done or Abort feedback.
							return false;
						}

						// Anything other than OK ends the calibration without an error message;
						// only the final "canceled" feedback follows.
						if (OnFeedback(FeedbackStatus.Information, "BLACK calibration standard should be placed according to procedure for COLOR calibration.", FeedbackOptions.OKCancel) != FeedbackChoice.OK)
							return false;

						// Show black board message & wait 
						OnFeedback(FeedbackStatus.Busy, "BLACK calibration in progress....");
						// Success is not taken from this call; it is checked through the
						// calibration flags afterwards.
						_driver.CalibrateSpectroBlack();
						// Configuration.Beep is called after each calibration step.
						Configuration.Beep(true);

						// Success of the black step is read back from the device's calibration
						// flags.
						if (_driver.GetCalibrationInfo().BlackCalibrated)
						{
							// Pin calibration and the white measurement follow on the same prompt,
							// since both use the white standard.
							if (OnFeedback(FeedbackStatus.Information, "WHITE calibration standard should be placed according to procedure for COLOR calibration.", FeedbackOptions.OKCancel) == FeedbackChoice.OK)
							{
								OnFeedback(FeedbackStatus.Busy, "PIN calibration in progress....");
								// Pin calibration runs before the contact wait and the white
								// measurement.
								_driver.CalibratePins();
								// Beeps once pin calibration has run.
								Configuration.Beep(true);

								// This polls every 200 ms until the pins report surface contact;
								// a Question answered other than OK cancels the calibration.
								while (!IsPanelContactOkay())
								{
									// A Question with no handler returns the default OK, so the
									// loop keeps polling until contact is made.
									if (OnFeedback(FeedbackStatus.Question) != FeedbackChoice.OK)
										return false;
									// The wait between polls keeps the device from being queried
									// constantly.
									Thread.Sleep(jiffy);
								}
								// Starts only once the pins report surface contact.
								OnFeedback(FeedbackStatus.Busy, "WHITE calibration in progress....");
								// As with black, success is read back from the flags afterwards.
								_driver.CalibrateSpectroWhite();
								// Beeps after the white calibration command.
								Configuration.Beep(true);

								// Camera calibration is attempted only after white calibration is
								// confirmed.
								if (_driver.GetCalibrationInfo().WhiteCalibrated)
								{
									// Without texture, success of black and white alone counts as
									// a full calibration.
									if (Configuration.Texture)
									{
										// Show camera wite board message
										if (OnFeedback(FeedbackStatus.Information, "CAMERA calibration standard should be placed according to procedure for CAMERA calibration.", FeedbackOptions.OKCancel) == FeedbackChoice.OK)
										{
											// Show message to lower device and wait for surface contact.
											while (!IsPanelContactOkay())
											{
												// Same cancel rule as the pin contact loop above.
												if (OnFeedback(FeedbackStatus.Question) != FeedbackChoice.OK)
													return false;
												// Same 200 ms pause between contact polls.
												Thread.Sleep(jiffy);
											}

											// Starts only after surface contact is confirmed.
											OnFeedback(FeedbackStatus.Busy, "CAMERA calibration in progress....");
											// The return value is replaced two lines below by the
											// device's flag, which decides success.
											effective = _driver.CalibrateCamera();
											// Beeps after the camera calibration command.
											Configuration.Beep(true);
											// Success of the camera step is taken from the
											// device's calibration flag.
											effective = _driver.GetCalibrationInfo().CameraCalibrated;
										}
									}
									else
										effective = true;

									// Reaching this point with effective false means the camera
									// step failed or was cancelled at its prompt.
									if (effective)
										OnFeedback(FeedbackStatus.Busy, "Calibration successful.", FeedbackOptions.OK);
									else
										OnFeedback(FeedbackStatus.Error, "Camera calibration failed." + abort, FeedbackOptions.OK);

								}
								else
									OnFeedback(FeedbackStatus.Error, "White calibration failed." + abort, FeedbackOptions.OK);

							}
						}
						else
							OnFeedback(FeedbackStatus.Error, "Black calibration failed." + abort, FeedbackOptions.OK);
					}
				}
			}
			finally
			{
				// Runs on every exit, including early returns and exceptions, so the host always
				// gets a final Done or Abort.
				var message = "Calibration " + (effective ? "successful." : "canceled.");
				// When ConfirmFinish is off, options are left null for the host to decide.
				OnFeedback(effective ? FeedbackStatus.Done : FeedbackStatus.Abort, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : (FeedbackOptions?) null);
				// The final result is traced under the instance id.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, message, InstrumentId);
			}

			// Reached only after the finally block has reported the outcome.
			return effective;
		}

		#endregion
		/// <summary>
		/// The device clock, not the PC clock, is the reference; Measure compares the
		/// next-calibration time against this same clock.
		/// </summary>
		public DateTime? InstrumentTime { get { return _driver.GetInstrumentDateTime(); } }


		/// <summary>
		/// Chooses the calibration-app approval times or the instrument's own calibration history
		/// according to the configuration.
		/// </summary>
		public DateTime? NextCalibration
		{
		    get
		    {
                // Null when the chosen source has no time available.
                DateTime? nextCalibrationBefore = null;
                // Both helpers fall back to Configuration when no configuration is passed.
                nextCalibrationBefore = Configuration.UseCalibrationAppSettings ? GetNextQCalCalibration() : GetNextInstrumentCalibration();
                // The result is traced with the instance id as category.
                Trace.WriteLineIf(Tracing.Enabled, "Next calibration before: " + nextCalibrationBefore, instrumentId);
                // Null means no time is available, not that calibration is unrestricted.
                return nextCalibrationBefore;
		    }
		}

        /// <summary>
        /// Gets the next calibration expected from last calibration done locally.
        /// </summary>
        /// <param name="config">Optional external instrument <see cref="BYKmaciConfiguration"/>.</param>
        /// <returns>The calculated next optimized calibration time if available.</returns>
        /// <remarks>If <paramref name="config"/> is null then <see cref="Configuration"/> is used for calculations.</remarks>
        public DateTime? GetNextInstrumentCalibration(BYKmaciConfiguration config = null)
        {
            // Null until a calibration time is read below.
            DateTime? nextCalibrationBefore = null;
            // Measure passes its configuration copy so its own settings are used; other callers
            // fall back to Configuration.
            if (config == null)
                config = Configuration;

            // One snapshot supplies both the times and the calibration flags.
            var info = _driver.GetCalibrationInfo();
            // Starts from the white calibration time, as LastCalibrated does.
            nextCalibrationBefore = info.LastWhiteCalibrationDate;
            // With texture on, the older of the white and camera times is kept.
            if (config.Texture)
            {
                var cameraCalibratedDate = info.LastCameraCalibrationDate;
                // The older of the two times wins, so the next calibration is due from the oldest
                // step.
                if (cameraCalibratedDate < nextCalibrationBefore)
                    nextCalibrationBefore = cameraCalibratedDate;
            }

            // The interval is added only when every required flag is set; otherwise the last
            // calibration time itself is returned, which already lies in the past.
            if (nextCalibrationBefore != null)
            {
                // Order is camera, black, white, pins, so index 0 is the camera flag.
                var calibrated = new[] { info.CameraCalibrated, info.BlackCalibrated, info.WhiteCalibrated, info.PinsCalibrated };
                // For example, black, white and pins set with texture off and a 7-day interval
                // gives the white time plus 7 days; with texture on and the camera flag clear, no
                // interval is added.
                if (calibrated[1] && calibrated[2] && calibrated[3] && (!config.Texture || calibrated[0]))
                    nextCalibrationBefore = nextCalibrationBefore + config.CalibrationInterval;
            }

            // Measure treats a value later than the device clock as a calibration still in date.
            return nextCalibrationBefore;
        }

        /// <summary>
        /// Gets the next calibration expected from last calibration done with QCal.
        /// </summary>
        /// <param name="config">Optional external instrument <see cref="BYKmaciConfiguration"/>.</param>
        /// <returns>The calculated next optimized calibration time if available.</returns>
        /// <remarks>If <paramref name="config"/> is null then <see cref="Configuration"/> is used for calculations.</remarks>
        public DateTime? GetNextQCalCalibration(BYKmaciConfiguration config = null)
        {
            // Null when no approval time is available.
            DateTime? nextCalibrationBefore = null;

            // Uses approval times from the device's flags instead of the calibration history.
            var info = _driver.GetQCalFlags();
            // The spectro approval time is the starting point.
            nextCalibrationBefore = info.SpectroApprovalDate;
            // The configuration passed in wins; otherwise Configuration is used.
            if ((config ?? Configuration).Texture)
            {
                // With texture on, the older of the spectro and camera approval times is kept.
                var cameraCalibratedDate = info.CameraApprovalDate;
                if (cameraCalibratedDate < nextCalibrationBefore)
                    nextCalibrationBefore = cameraCalibratedDate;
            }

            // No interval is added, so the approval times are taken as the next-due times.
            return nextCalibrationBefore;
        }
        #region Dispose pattern

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; 
		/// <c>false</c> to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Only the explicit Dispose path disconnects; the finalizer path leaves the driver
			// alone.
			if (disposing)
			{
				// A driver that is already disconnected is not asked to disconnect again.
				if (_driver.IsConnected())
					_driver.Disconnect(); 
			}
		}
		#endregion

		#region Testing hardware sensors

		public bool IsBodyTemperatureOkay(out float? t)
		{
			// Locked so the reading and the check belong to the same query.
			lock (pad)
			{
				// t is filled on every call, so callers can show the reading even when the check
				// fails.
				t = GetBodyTemperature();
				// The check itself is traced before the comparison.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Body temperature check...", InstrumentId);

				// Both bounds are inclusive: with a range of 15 to 40, a reading of 40.0 passes
				// and 40.1 fails.
				var effective = t != null && Configuration.MinimumBodyTemperature <= t && t <= Configuration.MaximumBodyTemperature;

				// Pass or fail is traced.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Body temperature " + (effective ? "okay." : "failed."), InstrumentId);
				// Measure still proceeds on failure when IgnoreBodyTemperature is set; Calibrate
				// does not.
				return effective;
			}
		}

		public bool IsPanelTemperatureOkay(out float? t)
		{
			// Locked so the reading and the check belong to the same query.
			lock (pad)
			{
				// Measure calls this until it passes, then keeps that reading for later passes.
				t = GetPanelTemperature();
				// The check itself is traced before the comparison.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Surface temperature check...", InstrumentId);

				// Inclusive bounds, as with the body temperature.
				var effective = t != null && Configuration.MinimumPanelTemperature <= t && t <= Configuration.MaximumPanelTemperature;

				// Pass or fail is traced.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Surface temperature " + (effective ? "okay." : "failed."), InstrumentId);
				// Callers decide how to react to a failed check.
				return effective;
			}
		}

		public bool IsPanelContactOkay()
		{
			// Locked so the status query does not interleave with other device commands.
			lock (pad)
			{
				// Each check is traced.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Surface contact check...", InstrumentId);
				// True means the pins report contact with the surface.
				bool contact = _driver.GetPinCheckStatus();
				// The result is traced.
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Surface contact " + (contact ? "okay." : "failed."), InstrumentId);
				// Calibrate polls this in its contact loops.
				return contact;
			}
		}
		#endregion

		#region Measurement
		/// <summary>
		/// Builds a measurement from six curves plus optional texture values, raw camera data,
		/// image names and details; Measure uses it for both the corrected and the uncorrected
		/// originals.
		/// </summary>
		public static BYKmaciMeasurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> curves, BYKmacOEMTexture texture = null, TextureData rawTextureData = null, string imagesPath = null, string imageDiffuse8 = null, string image15 = null, string image45 = null, string image75 = null, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
		{
			// Stays null when no raw texture data was read.
			BYKmacTextureData data;
			// The raw data is copied out for the diffuse, 15°, 45° and 75° camera geometries, so
			// each must be present in TextureCameraData or the indexer lookup is reached with a
			// missing key.
			if (rawTextureData != null)
				data = new BYKmacTextureData
				{
					TextureAlgorithmVersion = rawTextureData.TextureAlgorithmVersion,
					TextureConstants = rawTextureData.TextureConstants,
					TextureCameraData15 = new BYKCameraData
					{
						CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.Angle15].CameraExposure,
						DarkValue = rawTextureData.TextureCameraData[CameraGeometry.Angle15].DarkValue,
						Histogram = rawTextureData.TextureCameraData[CameraGeometry.Angle15].Histogram,
						HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.Angle15].HistogramMin,
						HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.Angle15].HistogramMax,
						ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.Angle15].ViupCorrected,
						ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.Angle15].ViupRaw
					},
					TextureCameraData45 = new BYKCameraData
					{
						CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.Angle45].CameraExposure,
						DarkValue = rawTextureData.TextureCameraData[CameraGeometry.Angle45].DarkValue,
						Histogram = rawTextureData.TextureCameraData[CameraGeometry.Angle45].Histogram,
						HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.Angle45].HistogramMin,
						HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.Angle45].HistogramMax,
						ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.Angle45].ViupCorrected,
						ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.Angle45].ViupRaw
					},
					TextureCameraData75 = new BYKCameraData
					{
						CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.Angle75].CameraExposure,
						DarkValue = rawTextureData.TextureCameraData[CameraGeometry.Angle75].DarkValue,
						Histogram = rawTextureData.TextureCameraData[CameraGeometry.Angle75].Histogram,
						HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.Angle75].HistogramMin,
						HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.Angle75].HistogramMax,
						ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.Angle75].ViupCorrected,
						ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.Angle75].ViupRaw
					},
					TextureCameraDataDiff = new BYKCameraData
					{
						CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.Diffuse].CameraExposure,
						DarkValue = rawTextureData.TextureCameraData[CameraGeometry.Diffuse].DarkValue,
						Histogram = rawTextureData.TextureCameraData[CameraGeometry.Diffuse].Histogram,
						HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.Diffuse].HistogramMin,
						HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.Diffuse].HistogramMax,
						ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.Diffuse].ViupCorrected,
						ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.Diffuse].ViupRaw
					}
				};
			else
				data = null;

			// curves must hold all six factory geometry keys. With texture null every texture
			// value is passed as null; otherwise each value is cast to float.
			return new BYKmaciMeasurement(name, instrumentID, calibrated, BYKmaciFactory.Create(curves[BYKmaciFactory.GeoMin15], curves[BYKmaciFactory.GeoPlus15], curves[BYKmaciFactory.Geo25], curves[BYKmaciFactory.Geo45], curves[BYKmaciFactory.Geo75], curves[BYKmaciFactory.Geo110]), texture == null ? (float?)null : (float)texture.DiffuseCoarseness, texture == null ? (float?)null : (float)texture.Coarseness, texture == null ? (float?)null : (float)texture.Glints25, texture == null ? (float?)null : (float)texture.Glints45, texture == null ? (float?)null : (float)texture.Glints75, texture == null ? (float?)null : (float)texture.Graininess, texture == null ? (float?)null : (float)texture.SparklingGrade15, texture == null ? (float?)null : (float)texture.SparklingIntensity15, texture == null ? (float?)null : (float)texture.SparklingArea15, texture == null ? (float?)null : (float)texture.SparklingGrade45, texture == null ? (float?)null : (float)texture.SparklingIntensity45, texture == null ? (float?)null : (float)texture.SparklingArea45, texture == null ? (float?)null : (float)texture.SparklingGrade75, texture == null ? (float?)null : (float)texture.SparklingIntensity75, texture == null ? (float?)null : (float)texture.SparklingArea75, texture == null ? (float?)null : (float)texture.IntEmission, imagesPath, imageDiffuse8, image15, image45, image75, data, gloss, info, creator, created);
		}

		/// <summary>
		/// Performs measurement
		/// </summary>
		/// <param name="name">Name of the measurement</param>
		/// <returns>Measurement results</returns>
		public IMeasurementResult<BYKmaciMeasurement> Measure(string name)
		{

			// Becomes true only in the inner finally block, once an averaged result is kept; the
			// outer finally reports Done or Abort from it.
			var effective = false;
			// Reset starts a new feedback sequence for this measurement.
			OnFeedback(FeedbackStatus.Reset, "Measurement");
			try
			{
				// The configuration copy and its corrections follow.
				OnFeedback(FeedbackStatus.Busy, "Checking configuration...");
				// Apply instrument trace have priority
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, String.Format("Measurement started for '{0}' on {1}", name, instrumentId));

				// Appended to error texts so the user sees that the run stops there.
				var abort =  Environment.NewLine + Environment.NewLine + "Measurement canceled.";
				// Works on a copy so the adjustments below, and turning Pictures off later, do not
				// change Configuration.
				var configCopy = (BYKmaciConfiguration) Configuration.Copy();
				// Kept apart from the copy so a failed calibration lookup can switch off only the
				// calibration warning.
				var originalIgnoreCalibration = configCopy.IgnoreCalibration;
				// For example, an Average of 0 or less becomes 1.
				if (configCopy.Average <= 0)
					configCopy.Average = 1;

				// With Average 3 and Attempts 2, Attempts is raised to 3 so every rotation gets at
				// least one pass.
				if (configCopy.Attempts < configCopy.Average)
					configCopy.Attempts = configCopy.Average;

				// Held for the whole measurement so no other command reaches the device meanwhile.
				lock (pad)
				{
					try
					{
						// All time comparisons and image file names use the device clock read once
						// here.
						var now = _driver.GetInstrumentDateTime();
						DateTime? nextCalibrationBefore = null;
						// True when the next-due calibration time lies after the device clock; it
						// is stored as the calibrated flag of each measurement and stamped into
						// images.
						var recalibrationRequested = false;
						try
						{
							// The copy is passed so the choice between the two sources follows
							// this run's settings.
							nextCalibrationBefore = configCopy.UseCalibrationAppSettings ? GetNextQCalCalibration(configCopy) : GetNextInstrumentCalibration(configCopy);
							// A null next time compares false, so the flag stays false in that
							// case too.
							if (!originalIgnoreCalibration)
								recalibrationRequested = nextCalibrationBefore > now;
						}
						catch (Exception error)
						{
							// The error text is traced before the user is asked.
							Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Error during calibration check:" + Environment.NewLine + error.Message);
							// Cancel is the default, so without a handler the measurement stops.
							// OK sets the ignore flag so the later "no longer valid" prompt is
							// skipped.
							if (OnFeedback(FeedbackStatus.Information, (configCopy.UseCalibrationAppSettings ? "Calibration App" : "Instrument") + " calibration information could not be retrieved." + Environment.NewLine + Environment.NewLine + "Click OK to continue un-calibrated or Cancel to stop the measurement.", FeedbackOptions.OKCancel, FeedbackChoice.Cancel) != FeedbackChoice.OK)
								return null;
							else
								originalIgnoreCalibration = true;
						}

						// ensure pincontrol is on querying
						var pinControlEnabled = _driver.GetInstrumentSettings().PincontrolEnabled;
						// Each OK reads the setting again, so the user can enable pin control on
						// the device and continue; Cancel, or no handler, stops.
						while (!pinControlEnabled)
						{
							if (OnFeedback(FeedbackStatus.Information, "PinCheck on device was not enabled, it should be enabled to continue.\nPlease change this setting on the device and press OK to continue and Cancel to go back.", FeedbackOptions.OKCancel, FeedbackChoice.Cancel) == FeedbackChoice.OK)
								pinControlEnabled = _driver.GetInstrumentSettings().PincontrolEnabled;
							else
								return null;
						}

						Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Checking surface and device body status...", InstrumentId);

						// Runs when calibration is not ignored and the next-due time is not after
						// the device clock, including when no time is known.
						if (!originalIgnoreCalibration && !recalibrationRequested)
							if (OnFeedback(FeedbackStatus.Information, BuildMessageContent(null, "The device calibration is no longer valid.", "Click OK to continue or Cancel to stop the measurement."), FeedbackOptions.OKCancel, FeedbackChoice.Cancel) == FeedbackChoice.Cancel)
								return null;

						// Used as it stands when Pictures is off; otherwise replaced by the dated
						// folder created below.
						var imageVault = configCopy.ImageVault;
						// CreateImageDirectory returns null when the user aborts the storage
						// prompt, and may also switch Pictures off on Ignore.
						if (configCopy.Pictures)
							imageVault = CreateImageDirectory(configCopy, Model, instrumentId);
						// Abort at the image storage prompt leaves Pictures on without a vault.
						if (configCopy.Pictures && imageVault == null)
							return null;

						// Joins the version pairs as "Boot 1.2;Camera 3.0;..."; the null seed
						// keeps a leading separator off the first item.
						string version = DriverVersions.Aggregate(default(string), (current, v) => (current == null ? string.Empty : current + ";") + v.Key + " " + v.Value);
						// cycle is the rotation slot (1-based) being measured, count is the number
						// of passes used, and lift asks PotitionAndMeasure to have the device
						// lifted and rotated first.
						var cycle = 1;
						int count = 0;
						bool lift = false;
						// Set once cycle reaches Average; afterwards each pass recomputes the
						// average and passes are reruns of outlier slots.
						bool pictureTaken = false;
						// Tells the finally block to keep the result; any path that leaves it
						// false disposes the result.
						bool isMeasurementCommitted = false;
						// Prime results list
						BYKmaciMeasurementResult result = new BYKmaciMeasurementResult(configCopy);
						try
						{
							// Checked once before the loop; a failure stops the measurement unless
							// IgnoreBodyTemperature is set.
							float? instrumentBodyTemperature;
							if (!IsBodyTemperatureOkay(out instrumentBodyTemperature) && !configCopy.IgnoreBodyTemperature)
							{
								OnFeedback(FeedbackStatus.Error, String.Format("The device body temperature ({0} °C) is not okay." + abort, instrumentBodyTemperature), FeedbackOptions.OK);
								return null;
							}

							// The panel reading is cached across passes once it passes.
							float? panelTemperature = null;
							// Keeps the last panel reading for messages and the measurement
							// details; NaN when no reading exists.
							var errorPanelTemperature = float.NaN;
							// Once true, the panel is not read again for the rest of the run.
							var isPanelTemperatureOkay = false;
							// count starts at 0 and is incremented before the comparison, so the
							// loop runs at most Attempts times. For example, with Attempts = 3
							// there are three passes. Attempts was raised to at least Average above.
							// Every pass uses one attempt, including retries after a temperature
							// failure, reruns of outliers and passes skipped because of an
							// uncorrected-spectrum error.
							while (count++ < configCopy.Attempts)
							{
								// No interval is waited before the first rotation; reruns and
								// later rotations wait the configured Interval.
								if (configCopy.Interval.Ticks > 0)
									if (pictureTaken || cycle != 1)
										Thread.Sleep(configCopy.Interval);

								// False means the user cancelled positioning or a measurement
								// error was not retried.
								if (!PotitionAndMeasure(cycle, pictureTaken, configCopy, lift))
									return null;

								// Reports the data readout step to the host.
								OnFeedback(FeedbackStatus.Busy, "Retrieving measurement color data...");
								Geometries<R> uncorrectedSpectro;
								// The uncorrected curves are read before the corrected ones.
								if (configCopy.UncorrectedSpectro)
								{
									// Holds the six uncorrected curves for this pass.
									uncorrectedSpectro = new Geometries<R>(6);
									try
									{
										var curves = _driver.GetMeasurementUncorrectedSpectro();
										uncorrectedSpectro.Add(BYKmaciFactory.GeoMin15, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, curves[GeometryCode.Min15]));
										uncorrectedSpectro.Add(BYKmaciFactory.GeoPlus15, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, curves[GeometryCode.Plus15]));
										uncorrectedSpectro.Add(BYKmaciFactory.Geo25, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, curves[GeometryCode.Angle25]));
										uncorrectedSpectro.Add(BYKmaciFactory.Geo45, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, curves[GeometryCode.Angle45]));
										uncorrectedSpectro.Add(BYKmaciFactory.Geo75, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, curves[GeometryCode.Angle75]));
										uncorrectedSpectro.Add(BYKmaciFactory.Geo110, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, curves[GeometryCode.Angle110]));
										// With Average 1 the plain name is used; otherwise the
										// cycle number is added, as in "Panel Uncorrected#2".
										result.UncorrectedOriginals[cycle - 1] = CreateMeasurement(configCopy.Average == 1 ? name : GetMeasurementName(name + " Uncorrected", cycle, configCopy.OriginalNaming), InstrumentId, recalibrationRequested, uncorrectedSpectro);
									}
									catch (BYKmacCommandResultException error)
									{
										// Retry is the default; Cancel stops the whole
										// measurement.
										if (OnFeedback(FeedbackStatus.Warning, BuildMessageContent(error, "Error on retrieving uncorrected spectrum due to an error:"), FeedbackOptions.RetryCancel, FeedbackChoice.Retry, error) == FeedbackChoice.Cancel)
											return null;
										// Retry starts a new pass for the same slot and uses up an
										// attempt.
										isMeasurementCommitted = false;
										effective = false;
										continue;
									}
								}

								// Capture result data
								var color = _driver.GetMeasurementSpectro();
								// The six corrected curves are keyed by the factory's geometry
								// constants.
								var results = new Geometries<R>(6);
								results.Add(BYKmaciFactory.GeoMin15, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, color[GeometryCode.Min15]));
								results.Add(BYKmaciFactory.GeoPlus15, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, color[GeometryCode.Plus15]));
								results.Add(BYKmaciFactory.Geo25, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, color[GeometryCode.Angle25]));
								results.Add(BYKmaciFactory.Geo45, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, color[GeometryCode.Angle45]));
								results.Add(BYKmaciFactory.Geo75, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, color[GeometryCode.Angle75]));
								results.Add(BYKmaciFactory.Geo110, new R(R.DefaultGlossCorrection, BYKmaciFactory.Range, color[GeometryCode.Angle110]));

								// Check for configuration option on texture
								if (configCopy.Texture)
									OnFeedback(FeedbackStatus.Busy, "Retrieving measurement texture data...");
								// OEM texture values are read only in texture mode; otherwise
								// texture stays null.
								var texture = configCopy.Texture ? _driver.GetOEMTextureValues() : null;
								TextureData textureData = null;
								// Raw texture data is read only when both Texture and
								// RawTextureData are set.
								if (configCopy.Texture && configCopy.RawTextureData)
								{
									OnFeedback(FeedbackStatus.Busy, "Retrieving raw texture data...");
									textureData = _driver.GetTextureData();
									OnFeedback(FeedbackStatus.Busy, "Retrieving raw texture data...OK!");
								}

								// Check for instrument output window temperature
								if (!isPanelTemperatureOkay || !panelTemperature.HasValue)
								{
									// IgnorePanelTemperature makes a failed reading count as
									// passed, while the reading is still recorded.
									isPanelTemperatureOkay = IsPanelTemperatureOkay(out panelTemperature) || configCopy.IgnorePanelTemperature;
									errorPanelTemperature = (float)(panelTemperature ?? float.NaN);
								}

								// Seek resolution while test bench is not okay
								if (!isPanelTemperatureOkay)
								{
									// After the post-increment, count is the number of passes used,
									// so the OK/Cancel "no attempts left" prompt comes on the last
									// pass.
									var response = count < configCopy.Attempts
										? OnFeedback(FeedbackStatus.Information, String.Format("Surface temperature ({0} °C) is not okay!", errorPanelTemperature), FeedbackOptions.AbortRetryIgnore, FeedbackChoice.Retry)
										: OnFeedback(FeedbackStatus.Information, String.Format("Surface temperature ({0} °C) is not okay!" + Environment.NewLine + Environment.NewLine + "No attempts left so press OK to ignore or Cancel to abort the measurement.", errorPanelTemperature), FeedbackOptions.OKCancel);
									// The default choices are Retry and, on the last pass, the
									// OKCancel prompt's own default.
									switch (response)
									{
										case FeedbackChoice.OK:
										case FeedbackChoice.Ignore:
											break;
										// The same slot is measured again without first asking to
										// lift the device; this uses up an attempt.
										case FeedbackChoice.Retry:
											lift = false;
											continue;
										default:
											return null;
									}
								}

								string imageDiffuse8 = null, image15 = null, image45 = null, image75 = null;
								// Runs until all four images are taken, Ignore turns Pictures off,
								// or an abort ends the measurement.
								while (configCopy.Pictures)
								{
									imageDiffuse8 = GetImageFileName(name, now, cycle, "Dif", configCopy.ImageDiffFormat);
									image15 = GetImageFileName(name, now, cycle, "A15", configCopy.ImageA15Format);
									image45 = GetImageFileName(name, now, cycle, "A45", configCopy.ImageA45Format);
									image75 = GetImageFileName(name, now, cycle, "A75", configCopy.ImageA75Format);

									Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Obtaining images from the device...", InstrumentId);

									// Each slot has its own picture set, so an outlier rerun
									// replaces the images of that slot only.
									var pictures = result.Pictures[cycle - 1];

									// Clean existing pictures for this index (rotation only, normally happen with outlier reruns)
									PictureSupport.Dispose(pictures);

									try
									{
										// For the first three angles, any answer other than OK
										// skips that image silently.
										if (OnFeedback(FeedbackStatus.Busy, String.Format("Taking picture for measurement {0} angle diffuse.", cycle), null, FeedbackChoice.OK) == FeedbackChoice.OK)
											pictures.Add(imageDiffuse8, TakePicture(CameraGeometry.Diffuse, recalibrationRequested));

										if (OnFeedback(FeedbackStatus.Busy, String.Format("Taking picture for measurement {0} angle 15°.", cycle), null, FeedbackChoice.OK) == FeedbackChoice.OK)
											pictures.Add(image15, TakePicture(CameraGeometry.Angle15, recalibrationRequested));

										if (OnFeedback(FeedbackStatus.Busy, String.Format("Taking picture for measurement {0} angle 45°.", cycle), null, FeedbackChoice.OK) == FeedbackChoice.OK)
											pictures.Add(image45, TakePicture(CameraGeometry.Angle45, recalibrationRequested));

										// Unlike the other angles, any answer other than OK at the
										// 75° step stops the measurement.
										if (OnFeedback(FeedbackStatus.Busy, String.Format("Taking picture for measurement {0} angle 75°.", cycle), null, FeedbackChoice.OK) == FeedbackChoice.OK)
											pictures.Add(image75, TakePicture(CameraGeometry.Angle75, recalibrationRequested));
										else
											return null;
										// Leaves the picture loop once all four steps have run.
										break;
									}
									catch (Exception error)
									{
										var message = BuildMessageContent(error, "Images could not be obtained from the device.", "Ignore to skip storage of the images.");
										var response = OnFeedback(FeedbackStatus.Information, message, FeedbackOptions.AbortRetryIgnore, FeedbackChoice.Retry);
										// Retry stays in the loop; Ignore stops taking pictures
										// for the rest of the run; Abort, or anything else, stops
										// the measurement.
										if (response != FeedbackChoice.Retry)
											if (response == FeedbackChoice.Ignore)
												configCopy.Pictures = false;
											else
												return null;
									}
								}

								// Get measurement details
								var info = new InstrumentInfo(version, now, configCopy.UseCalibrationAppSettings ? (DateTime?)null : LastCalibrated, nextCalibrationBefore, instrumentBodyTemperature, errorPanelTemperature, true);

								// The slot cycle - 1 is overwritten on an outlier rerun. The
								// details get no last calibration time under calibration-app
								// settings.
								result.Originals[cycle - 1] = CreateMeasurement(configCopy.Average == 1 ? name : GetMeasurementName(name, cycle, configCopy.OriginalNaming), InstrumentId, recalibrationRequested, results, texture, textureData, imageVault, imageDiffuse8, image15, image45, image75, null, info);
								Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, String.Format("Measurement completed for {0} on AM6i {1} for rotation {2}", name, instrumentId, cycle));

								// Update average for completed measurements
								if (pictureTaken || (pictureTaken = cycle == configCopy.Average))
								{
									// Reached first when cycle equals Average and on every later
									// rerun pass; for example, with Average 3 the average is first
									// built on the third pass.
									result.UpdateAverage(name, configCopy);
									if (configCopy.UncorrectedSpectro)
										result.UpdateUncorrectedAverage(name, configCopy);
									isMeasurementCommitted = true;
									if (configCopy.Average == 1 || !configCopy.RemoveOutliers)
										break;
									// A negative index means no outlier is left and the result
									// stands.
									var index = result.FindLargestOutlier(configCopy);
									if (index < 0)
										break;

									isMeasurementCommitted = false;
									// Reruns the outlier's slot; for example, index 1 sets cycle
									// to 2, so the next pass replaces the second measurement.
									cycle = index + 1;
								}
								else
									++cycle;

								// The beep and lift request come after each completed pass.
								configCopy.Beep(true);
								// The next pass asks the user to lift and rotate the device when
								// Rotation is on.
								lift = true;
							}

							// An outlier rerun was left unresolved when the attempts ran out; No
							// is the default, and anything other than Yes discards the result.
							if (pictureTaken && !isMeasurementCommitted && OnFeedback(FeedbackStatus.Information, "Ran out of attempts to correct outliers. Accept result?", FeedbackOptions.YesNo, FeedbackChoice.No) != FeedbackChoice.Yes)
								return null;
							
							// Images are written only once the result is accepted.
							if (configCopy.Pictures)
							{
								OnFeedback(FeedbackStatus.Busy, String.Format("Saving images to {0}", imageVault));
								PictureSupport.Commit(result.Average.PictureStorage, result.Pictures);
							}
							// Tells the finally block to keep the result.
							isMeasurementCommitted = true;
						}
						finally
						{
							// If error occurs, destroy measurement
							if (!isMeasurementCommitted)
							{
								// Reached after an early return or an exception, so the partial
								// measurement and its pictures are disposed.
								result.Dispose();
								result = null;
							}
							else if (result != null && result.Average != null)
							{
								// Outliers are tagged using this run's configuration.
								result.TagOutliers(configCopy);
								// Keeps only the averaged result unless Originals is set.
								if (!configCopy.Originals)
									result.ClearOriginals();

								string message = String.Format("Measurement completed for {0} on BYK-mac i {1}" , name, instrumentId);
								Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, message);
								OnFeedback(FeedbackStatus.Busy, message);

								// Marks the run as successful for the outer finally block.
								effective = true;
							}
						}
						// Null when the finally block disposed the result.
						return result;
					}
					catch (Exception error)
					{
						// Exceptions from device calls, including CreateImageDirectory's
						// ArgumentNullException for an empty storage path, end up here and are
						// reported as a warning.
						OnFeedback(FeedbackStatus.Warning, BuildMessageContent(error, "Measurement canceled due to an error:"), FeedbackOptions.OK, FeedbackChoice.OK, error);
					}
				}

				// Reached only after the error in the catch block above.
				return null;
			}
			finally
			{
				// Runs on every exit; the outcome comes from effective.
				var message = "Measurement " + (effective ? "successful." : "canceled.");
				// Reads ConfirmFinish from Configuration, not from the copy.
				OnFeedback(effective ? FeedbackStatus.Done : FeedbackStatus.Abort, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : (FeedbackOptions?)null);
				Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, message, InstrumentId);
			}
		}

		#region Image Vault

		/// <summary>
		/// Throws for a blank path. Otherwise, while Pictures is on and the path has no root or
		/// does not exist, it asks the user: Retry creates the directory, Ignore turns Pictures
		/// off, and any other answer returns false.
		/// </summary>
		bool IsImageVaultDirectoryValid(BYKmaciConfiguration config, string imageVault)
		{
			// Stays true when the path already exists.
			var effective = true;
			// The message is built once because the path does not change inside the loop.
			var message = BuildMessageContent(null, "Image storage location does not exist, it is empty or invalid.", imageVault, "Retry to create directory, Ignore to skip saving images or Abort to Cancel.");

			// A blank path is rejected before any prompt.
			if (string.IsNullOrWhiteSpace(imageVault))
				throw new ArgumentNullException("ImageVault", "ImageVault is invalid or empty so saving the pictures is not possible. Enter a valid path for ImageVault and try again or set the Pictures to False to skip taking pictures.");

			// Checked again after every answer, so a Retry that fails to make the path usable asks
			// again.
			while (config.Pictures && (string.IsNullOrWhiteSpace(Path.GetPathRoot(imageVault)) || !Directory.Exists(imageVault.TrimEnd(Path.DirectorySeparatorChar))))
			{
				// Retry is the default answer.
				switch (OnFeedback(FeedbackStatus.Information, message, FeedbackOptions.AbortRetryIgnore, FeedbackChoice.Retry))
				{
					// After Retry the loop checks the path again.
					case FeedbackChoice.Retry:
						try
						{
							// Exceptions from directory creation propagate to the caller.
							Directory.CreateDirectory(imageVault);
							effective = true;
						}
						catch
						{
							// The exception is rethrown unchanged.
							throw;
						}
						break;
					// Ignore turns Pictures off in the given configuration, which ends the loop.
					case FeedbackChoice.Ignore:
						// Measure then runs without pictures.
						config.Pictures = false;
						effective = false;
						break;
					// Abort, or any other answer, ends the check with false.
					default:
						effective = false;
						// CreateImageDirectory then returns null, and Measure stops.
						return effective;
				}
			}

			// False also after Ignore, so CreateImageDirectory returns null in both cases.
			return effective;
		}

		/// <summary>
		/// Replaces every character that is invalid in a file name with validChar; for example,
		/// "A/B:C" with '_' gives "A_B_C".
		/// </summary>
		static string ValidateFilename(string filename, char validChar)
		{
			// Only characters present in the name are replaced.
			foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars().Where(invalidFileNameChar => filename.Contains(invalidFileNameChar)))
				filename = filename.Replace(invalidFileNameChar, validChar);

			// Also used on the name format, so separators in it are replaced too.
			return filename;
		}

		/// <summary>
		/// The path check runs on ImageVault as configured, before the placeholders are filled in.
		/// </summary>
		string CreateImageDirectory(BYKmaciConfiguration config, string instrumentName, string instrumentSerialNr)
		{
			// Null tells Measure to stop when Pictures is still on.
			if (!IsImageVaultDirectoryValid(config, config.ImageVault))
				return null;
			// For example, with Batch "B7", "D:\Images\{BATCH}" becomes "D:\Images\B7"; {DATE}
			// uses the current culture's short date.
			var seed = config.ImageVault.Replace("{BATCH}", config.Batch).Replace("{INSTRUMENTID}", instrumentId).Replace("{DATE}", DateTime.Today.ToShortDateString());
			// The resulting path is seed\<model>\<serial>\<yyyyMMdd of the PC clock>, giving one
			// folder per instrument per day.
			var directory = Path.Combine(seed, instrumentName, instrumentSerialNr, DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
			// Creates the dated folder when needed.
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			// Measure stores this path with each measurement and reports it when saving images.
			return directory;
		}
		#endregion


		/// <summary>
		/// Joins the messages with blank lines between them and then appends a blank line; for
		/// example, ("A", "B") gives "A", a blank line, "B" and a blank line.
		/// </summary>
		static string BuildMessageContent(Exception exception = null, params string[] customMessages)
		{
			// Gathers the messages and the optional exception text.
			var messageBuilder = new StringBuilder();
			// The messages are joined first.
			messageBuilder.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, customMessages));
			// A blank line follows before any exception text.
			messageBuilder.Append(Environment.NewLine);

			// With an exception, "Exception:" and the message follow on their own lines.
			if (exception != null)
			{
				messageBuilder.AppendFormat("Exception: {0}", Environment.NewLine);
				// The inner exception's message is preferred when there is one.
				messageBuilder.AppendLine(exception.InnerException == null ? exception.Message : exception.InnerException.Message);
			}
			// The result goes into feedback prompts.
			return messageBuilder.ToString();
		}

		/// <summary>
		/// Takes and retrieves image.
		/// </summary>
		/// <param name="geometry">The geometry.</param>
		/// <param name="configuredCalibration">if set to <c>true</c> calibration is configured].</param>
		/// <returns>A Image</returns>
		private Bitmap TakePicture(CameraGeometry geometry, bool configuredCalibration)
		{
			// Captures the image for the given geometry, then stamps it with property items.
			var bitmap = _driver.TakeImageForGeometry(geometry);
			// The entry assembly is preferred; the executing assembly is used when there is none.
			var driverName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
			// The first item carries the application name and version.
			var property = ExifPropertyEditor.CreatePropertyItem(305, driverName.Name + " " + driverName.Version);
			bitmap.SetPropertyItem(property);

			// The same invariant-culture time string is written into two of the items.
			var now = DateTime.Now.ToString(CultureInfo.InvariantCulture);
			property = ExifPropertyEditor.CreatePropertyItem(306, now);
			bitmap.SetPropertyItem(property);

			// A fixed text is written into one item.
			property = ExifPropertyEditor.CreatePropertyItem(33432, "Color Research");
			bitmap.SetPropertyItem(property);

			// Tabs in the firmware string are turned into dots for the identifier.
			var identifier = _driver.CurrentConnection.SerialNumber + " " + _driver.CurrentConnection.FirmwareVersion.Replace("\t", ".");
			property = ExifPropertyEditor.CreatePropertyItem(272, identifier);
			bitmap.SetPropertyItem(property);

			// The current user name is written into one item.
			property = ExifPropertyEditor.CreatePropertyItem(315, Environment.UserName);
			bitmap.SetPropertyItem(property);

			// A fresh calibration snapshot is read for the tag.
			var cal = _driver.GetCalibrationInfo();
			var calCamera = cal.CameraCalibrated;
			// Color counts as calibrated only when both black and white are.
			var calColor = cal.BlackCalibrated && cal.WhiteCalibrated;
			// For example, camera calibrated, color not, configured true gives "Calibration:
			// camera1, b&w0, configured 1".
			var tag = "Calibration: camera" + Convert.ToByte(calCamera) + ", b&w" + Convert.ToByte(calColor) + ", configured " + Convert.ToByte(configuredCalibration);
			// The calibration tag is written into its own item.
			property = ExifPropertyEditor.CreatePropertyItem(37510, tag);
			bitmap.SetPropertyItem(property);

			// The second use of the same time string.
			property = ExifPropertyEditor.CreatePropertyItem(36867, now);
			bitmap.SetPropertyItem(property);

			// The bitmap is returned to Measure, which adds it to the slot's picture set.
			return bitmap;
		}

		/// <summary>
		/// Brings the device into position for one pass and triggers the measurement: an optional
		/// lift-and-rotate phase, then a contact phase, then the measurement itself. False means
		/// the user cancelled or declined a retry.
		/// </summary>
		private bool PotitionAndMeasure(int number, bool remeasure, BYKmaciConfiguration config, bool lift)
		{
			// jiffy is the poll interval, initial is how long contact must hold, delay is how long
			// a lift must hold, and forever is a wait with no practical limit.
			TimeSpan jiffy = TimeSpan.FromMilliseconds(10), initial = TimeSpan.FromMilliseconds(750), delay = TimeSpan.FromMilliseconds(20), forever = TimeSpan.FromDays(10000);
			// Wait for device to be lifted from surface
			var timeout = config.LiftTimeout.Ticks > 0;
			// Used as the lift-wait limit when positive.
			var timeoutValue = config.LiftTimeout;

			// For example, " for re-measuring measurement #2.".
			var plead = " for " + (remeasure ? "re-measuring " : "") + "measurement #" + number + ".";

			// Runs only for passes after the first, and only in rotation mode.
			if (lift && config.Rotation)
			{
				// Show message to lift device from surface and wait for lifted
				if (OnFeedback(FeedbackStatus.Busy, "Please move and rotate the device or surface" + plead) != FeedbackChoice.OK)
					return false;

				// Null means cancelled, false means the wait ended without a lift, and true means
				// lifted.
				bool? contact;
				do
				{
					// Waits for the pins to report no contact for 20 ms.
					contact = WaitForContact(delay, jiffy, timeout ? timeoutValue : forever, false);
					if (contact == null)
						return false;
				} while (!contact.Value && !timeout);
			}

			// Repeats after a measurement error the user chose to retry.
			while (true)
			{
				try
				{
					// A quick check: contact must hold for 750 ms within 760 ms, so it succeeds
					// only if the device is already in steady contact.
					bool? contact = WaitForContact(initial, jiffy, initial + jiffy, true);
					// Null means cancelled.
					if (contact == null)
						return false;

					// Show message and wait for contact with surface.
					if (!contact.Value)
					{
						// The text asks to touch the surface again after a rotation, or to press
						// the pins fully otherwise.
						if (OnFeedback(FeedbackStatus.Busy, lift && config.Rotation ? "Please bring the device in contact with the surface again" + plead : BuildMessageContent(null, "The device is not in good contact with the surface being measured" + plead, "Please ensure the pins are fully pressed.")) != FeedbackChoice.OK)
							return false;

						// Later retries use the pin-pressing text.
						lift = false;
						do
						{
							// Waits without limit until contact holds for 750 ms.
							contact = WaitForContact(initial, jiffy, forever, true);
							if (contact == null)
								return false;
						} while (!contact.Value);
					}


					// For example, "Measurement 2 of 3", or "Re-measuring measurement #2." on
					// reruns.
					if (OnFeedback(FeedbackStatus.Busy, remeasure ? "Re-measuring measurement #" + number + "." : String.Format("Measurement {0} of {1}", number, config.Average)) != FeedbackChoice.OK)
						return false;

					// Texture mode triggers color and texture capture together.
					if (config.Texture)
						_driver.TakeMeasurementColorAndTexture();
					else
						_driver.TakeMeasurementColor();
					// The results are read by Measure afterwards.
					return true;
				}
				catch (BYKmacCommandExecutionException error)
				{
					// Retry, the default, goes back to the contact check; any other answer ends
					// the pass.
					if (OnFeedback(FeedbackStatus.Warning, BuildMessageContent(error, "Error during measurement:"), FeedbackOptions.RetryCancel, FeedbackChoice.Retry, error) != FeedbackChoice.Retry)
						return false;
				}
				catch (IOException error)
				{
					// I/O errors get the same Retry or Cancel prompt as command errors.
					if (OnFeedback(FeedbackStatus.Warning, BuildMessageContent(error, "Error during measurement:"), FeedbackOptions.RetryCancel, FeedbackChoice.Retry, error) != FeedbackChoice.Retry)
						return false;
				}
			}
		}

		/// <summary>
		/// Waits for device to be moved either in contact with a probe or not
		/// </summary>
		/// <param name="minimum">The minimum.</param>
		/// <param name="jiffy">The jiffy.</param>
		/// <param name="maximum">The maximum.</param>
		/// <param name="contact">if set to <c>true</c> [contact].</param>
		/// <returns>Boolean</returns>
		private bool? WaitForContact(TimeSpan minimum, TimeSpan jiffy, TimeSpan maximum, bool contact)
		{
			// The trace says whether contact or a lift is awaited.
			Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Waiting for " + (contact ? "surface contact" : "lift") + "...", InstrumentId);

			// Holds the latest pin reading, which decides the result.
			bool check;
			// read actual surface contact
			var timeout = Stopwatch.StartNew();
			// Restarted whenever a reading does not match the wanted state.
			var period = Stopwatch.StartNew();
			do
			{
				// Asked on every poll so the user can cancel; a null result tells callers to stop.
				if (OnFeedback(FeedbackStatus.Question) != FeedbackChoice.OK)
					return null;

				// Locked for each reading only, so other threads can still use the device between
				// polls.
				lock (pad)
					check = _driver.GetPinCheckStatus();

				// Any mismatched reading starts the stable-time count over.
				if (check != contact)
					period.Restart();

				// Pauses between polls.
				Thread.Sleep(jiffy);
			} while (period.Elapsed < minimum && timeout.Elapsed < maximum);

			// The result of the last reading is traced.
			Trace.WriteLineIf(BYKmaciInstrument.Tracing.Enabled, "Surface contact check " + (check == contact ? "okay." : "not met."), InstrumentId);
			// Only the last reading decides, so a wait that ran out with the wanted state just
			// reached still returns true.
			return (check == contact);
		}
		#endregion

		#region Sundry methods

		#region File utilities

		/// <summary>
		/// The default format is "{NAME}#{ROT}", so "Panel" with rotation 2 gives "Panel#2"; a
		/// custom format is trimmed and filled in the same way.
		/// </summary>
		private static string GetMeasurementName(string name, int rotation, string format)
		{
			// A blank or whitespace format falls back to the default.
			format = string.IsNullOrWhiteSpace(format) ? "{NAME}#{ROT}" : format.Trim();
			return format.Replace("{NAME}", name).Replace("{ROT}", rotation.ToString(CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// type appears only in the default format; a custom format without its own marker for the
		/// angle gives the same file name for all four angles of a rotation.
		/// </summary>
		private static string GetImageFileName(string name, DateTime time, int rotation, string type, string format)
		{
			// The format is cleaned before the placeholders are filled, so its braces survive. Any
			// extension of the format is replaced with .png before the name goes in, so a dot in the
			// name stays, as in "Sample#2_20240131093000_A15.png".
			format = string.IsNullOrWhiteSpace(format) ? "{NAME}#{ROT}_{DATE}{TIME}_" + type : format.Trim();
			// Cleaning happens on the format, as noted above.
			format = ValidateFilename(format, '_');
			// Invalid characters in the name become '_'.
			var filename = ValidateFilename(name, '_');
			// The date and time come from the device clock read in Measure.
			return Path.ChangeExtension(format, "png")
				.Replace("{NAME}", filename)
				.Replace("{DATE}", time.ToString("yyyyMMdd"))
				.Replace("{TIME}", time.ToString("HHmmss"))
				.Replace("{ROT}", rotation.ToString(CultureInfo.InvariantCulture));
		}

		#endregion
		/// <summary>
		/// For example, "BYKmac i (12345)".
		/// </summary>
		public override string ToString()
		{
			return String.Format("BYKmac i ({0})", InstrumentId);
		}

		#endregion

	}
}
