/*
 * Drives one instrument through its driver object. It connects, runs a two-step black/white
 * calibration, takes several readings that are averaged with optional outlier re-measurement, and
 * reads and edits the instrument's worklist. Every public member that calls the driver takes lock
 * (pad) itself; C# locks are re-entrant, so Measure can call NextCalibration, DriverVersions and
 * IsPanelTemperatureOkay while it already holds the lock. User interaction goes through
 * OnFeedback, and the choice it returns decides whether calibration or measurement goes on. Both
 * operations end with a Done or Abort feedback from their finally blocks. Measure works on a copy
 * of Configuration but reads ConfirmFinish from the live one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using SELROTEC.GALMEREX.Fractal.Data;
using ColorResearch.Drivers.AutomatchicVision;
using AVisionBase = ColorResearch.Drivers.AutomatchicVision.AutomatchicVision;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Representation of the AutomatchicVision instrument (25°, 45° and 110°), modelled on the
	/// BYK-mac i instrument: black/white calibration, averaged measurements with outlier removal,
	/// and the instrument's worklist. It has no texture, no pictures and no body temperature.
	/// </summary>
	public sealed class AutomatchicVisionInstrument : Spectrophotometer, ICanMeasure<AutomatchicVisionMeasurement>, ICanCalibrate, ICanWorkList
	{
		/// <summary>
		/// Trace output of this class is written only while this switch is enabled, with the
		/// instrument's serial number as the category.
		/// </summary>
		private static readonly BooleanSwitch Tracing = new BooleanSwitch("AutomatchicVision instrument", "AutomatchicVision instrument representation");

		private readonly AutomatchicVisionConnection _connection;
		private readonly AVisionBase _driver;

		public AutomatchicVisionInstrument(AutomatchicVisionConnection connection)
			: base(AutomatchicVisionFactory.Create(AutomatchicVisionFactory.Range, AutomatchicVisionFactory.Range, AutomatchicVisionFactory.Range))
		{
			_connection = connection;
			_driver = new AVisionBase(connection.Type, false);
			Configuration = new AutomatchicVisionConfiguration();
			Trace.WriteLineIf(Tracing.Enabled, "Connecting to " + InstrumentId + "... ", InstrumentId);
			// A failed connection is only traced, not thrown, so a caller must check Connected
			// before relying on the instance.
			_driver.Connect(connection);
			Trace.WriteLineIf(Tracing.Enabled, _driver.IsConnected ? "Connection okay." : "Connection failed.", InstrumentId);
		}

		public AutomatchicVisionConfiguration Configuration { get; set; }

		ICanMeasureConfiguration ICanMeasure<AutomatchicVisionMeasurement>.Configuration
		{
			get { return Configuration; }
			set
			{
				// A null value fails the is test just like a foreign configuration type, so both
				// are rejected with NotSupportedException rather than ignored.
				if (value is AutomatchicVisionConfiguration)
					Configuration = value as AutomatchicVisionConfiguration;
				else
					throw new NotSupportedException("The configuration of the AutomatchicVisionMeasurement must be an AutomatchicVisionConfiguration");
			}
		}

		ICanCalibrateConfiguration ICanCalibrate.Configuration { get { return Configuration; } }

		public override string Make { get { return "Color Research"; } }

		public override string Model { get { return "AutomatchicVision"; } }

		public override string InstrumentId { get { return _connection.SerialNumber; } }

		public override IEnumerable<KeyValuePair<string, Version>> DriverVersions
		{
			get
			{
				// In an iterator the lock is taken at the first MoveNext and held until
				// enumeration finishes or the enumerator is disposed, so the sequence must be
				// enumerated on one thread.
				lock (pad)
				{
					// The firmware entry is yielded only while connected, so the sequence has four
					// or five entries.
					if (_driver.IsConnected)
						yield return new KeyValuePair<string, Version>("Firmware", new Version(_driver.FirmwareVersion));
					yield return new KeyValuePair<string, Version>(Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version);
					// The leading 'v' of the runtime version string is removed so that the Version
					// constructor can parse the rest.
					yield return new KeyValuePair<string, Version>(".NET", new Version(Assembly.GetExecutingAssembly().ImageRuntimeVersion.TrimStart('v')));
					yield return new KeyValuePair<string, Version>("Fractal", typeof(SpectrophotometerType).Assembly.GetName().Version);
					yield return new KeyValuePair<string, Version>("Driver", typeof(AVisionBase).Assembly.GetName().Version);
				}
			}
		}

		public override bool Connected
		{
			get { lock (pad) return _driver.IsConnected; }
		}

		public override bool Connect()
		{
			lock (pad)
				return _driver.Connect(_connection);
		}

		public override void Disconnect()
		{
			lock (pad)
				_driver.DisConnect();
		}

		private FeedbackChoice OnFeedback(FeedbackStatus status, string information = null, FeedbackOptions? options = null, FeedbackChoice @default = FeedbackChoice.OK, Exception exception = null)
		{
			var args = new FeedbackArgs(status, information, options, @default, exception);
			base.OnFeedback(args);
			Trace.WriteLineIf(Tracing.Enabled, string.Format("[{0}] {1} ({2} => {3})", status, information, options, args.Response), InstrumentId);
			return args.Response;
		}

		#region Calibration
		public DateTime? LastCalibrated
		{
			// This is null while disconnected, even if the driver still holds a calibration date.
			get { lock (pad) return _driver.IsConnected ? _driver.LastCalibration : null; }
		}

		/// <summary>
		/// The last calibration plus the calibration interval; the last calibration itself, already
		/// past, while the instrument is not calibrated; null when never calibrated or not connected.
		/// </summary>
		public DateTime? NextCalibration
		{
			get
			{
				lock (pad)
				{
					if (!_driver.IsConnected)
						return null;
					DateTime? last = _driver.LastCalibration;
					// Lifted addition keeps a null last calibration null, so the callers'
					// comparisons with it come out false.
					return _driver.IsCalibrated ? last + Configuration.CalibrationInterval : last;
				}
			}
		}

		public bool Calibrate()
		{
			// effective stays false on every early return, so the finally block then reports Abort
			// and "Calibration canceled.".
			var effective = false;
			OnFeedback(FeedbackStatus.Reset, "Calibrating");
			try
			{
				var abort = Environment.NewLine + Environment.NewLine + "Calibration canceled.";
				lock (pad)
				{
					// While disconnected no step runs, and the method returns false with only the
					// Reset and Abort feedbacks.
					if (_driver.IsConnected)
					{
						float? temperature;
						// A null temperature (disconnected) also counts as not okay, and
						// IgnorePanelTemperature skips this check entirely.
						if (!IsPanelTemperatureOkay(out temperature) && !Configuration.IgnorePanelTemperature)
						{
							OnFeedback(FeedbackStatus.Error, string.Format("Panel temperature ({0} °C) is not okay." + abort, temperature), FeedbackOptions.OK);
							return false;
						}

						if (OnFeedback(FeedbackStatus.Information, "BLACK calibration standard should be placed.", FeedbackOptions.OKCancel) != FeedbackChoice.OK)
							return false;
						OnFeedback(FeedbackStatus.Busy, "BLACK calibration in progress....");
						// White is calibrated only after black succeeds and the user confirms the
						// white standard, and Cancel at either prompt ends the calibration as
						// failed.
						if (!_driver.CalibrateBlack())
							OnFeedback(FeedbackStatus.Error, "Black calibration failed." + abort, FeedbackOptions.OK);
						else if (OnFeedback(FeedbackStatus.Information, "WHITE calibration standard should be placed.", FeedbackOptions.OKCancel) == FeedbackChoice.OK)
						{
							OnFeedback(FeedbackStatus.Busy, "WHITE calibration in progress....");
							effective = _driver.CalibrateWhite();
							// The beep sounds after the white attempt whether it succeeded or not.
							Configuration.Beep(true);
							if (effective)
								OnFeedback(FeedbackStatus.Busy, "Calibration successful.", FeedbackOptions.OK);
							else
								OnFeedback(FeedbackStatus.Error, "White calibration failed." + abort, FeedbackOptions.OK);
						}
					}
				}
			}
			finally
			{
				var message = "Calibration " + (effective ? "successful." : "canceled.");
				// With ConfirmFinish the final message asks for OK; without it, options are null
				// and it is only informative.
				OnFeedback(effective ? FeedbackStatus.Done : FeedbackStatus.Abort, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : (FeedbackOptions?)null);
			}
			return effective;
		}
		#endregion

		public bool IsPanelTemperatureOkay(out float? t)
		{
			lock (pad)
			{
				t = _driver.IsConnected ? (float)_driver.GetPanelTemperature() : (float?)null;
				// The range is inclusive: with a minimum of 15 and a maximum of 35, a reading of
				// 35 passes and 35.5 fails.
				return t != null && Configuration.MinimumPanelTemperature <= t && t <= Configuration.MaximumPanelTemperature;
			}
		}

		#region Measurement
		public static AutomatchicVisionMeasurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> curves, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
		{
			// The measurement is built from the curves taken in the fixed 25°, 45°, 110° order of
			// the factory's geometry keys.
			return new AutomatchicVisionMeasurement(name, instrumentID, calibrated,
				AutomatchicVisionFactory.Create(curves[AutomatchicVisionFactory.Geo25], curves[AutomatchicVisionFactory.Geo45], curves[AutomatchicVisionFactory.Geo110]),
				gloss, info, creator, created);
		}

		private static GeometriesBase<R> ToGeometries(Dictionary<int, double[]> reflections)
		{
			// The driver's dictionary must contain keys 25, 45 and 110, otherwise the indexer
			// throws KeyNotFoundException; each curve gets the default gloss correction and the
			// factory range.
			return new Geometries<R>(3)
			{
				{ AutomatchicVisionFactory.Geo25, new R(R.DefaultGlossCorrection, AutomatchicVisionFactory.Range, reflections[25]) },
				{ AutomatchicVisionFactory.Geo45, new R(R.DefaultGlossCorrection, AutomatchicVisionFactory.Range, reflections[45]) },
				{ AutomatchicVisionFactory.Geo110, new R(R.DefaultGlossCorrection, AutomatchicVisionFactory.Range, reflections[110]) }
			};
		}

		public IMeasurementResult<AutomatchicVisionMeasurement> Measure(string name)
		{
			var effective = false;
			OnFeedback(FeedbackStatus.Reset, "Measurement");
			try
			{
				var abort = Environment.NewLine + Environment.NewLine + "Measurement canceled.";
				// The copy lets Average and Attempts be normalized below without changing the
				// shared Configuration.
				var config = (AutomatchicVisionConfiguration)Configuration.Copy();
				// Normalization guarantees at least one reading and at least one attempt per
				// reading slot: Average 0 with Attempts 0 becomes 1 and 1, and Average 3 with
				// Attempts 2 becomes 3 and 3.
				if (config.Average <= 0)
					config.Average = 1;
				if (config.Attempts < config.Average)
					config.Attempts = config.Average;

				lock (pad)
				{
					try
					{
						var now = _driver.GetDateTime();
						var nextCalibrationBefore = NextCalibration;
						// A null NextCalibration makes the lifted comparison false, so a
						// disconnected or never-calibrated instrument counts as uncalibrated;
						// IgnoreCalibration forces false without asking.
						var calibrated = !config.IgnoreCalibration && nextCalibrationBefore > now;
						// Cancel is the default choice, so the measurement stops unless a handler
						// explicitly answers OK.
						if (!config.IgnoreCalibration && !calibrated
							&& OnFeedback(FeedbackStatus.Information, BuildMessageContent(null, "The device calibration is no longer valid.", "Click OK to continue or Cancel to stop the measurement."), FeedbackOptions.OKCancel, FeedbackChoice.Cancel) == FeedbackChoice.Cancel)
							return null;

						// Joins the "Key Value" pairs with ';'; the null seed keeps a separator
						// from being placed before the first pair.
						string version = DriverVersions.Aggregate(default(string), (current, v) => (current == null ? string.Empty : current + ";") + v.Key + " " + v.Value);
						// cycle is the 1-based slot in result.Originals being filled or
						// re-measured; count counts attempts.
						var cycle = 1;
						var count = 0;
						var averaged = false;
						var committed = false;
						var result = new AutomatchicVisionMeasurementResult(config);
						try
						{
							// Every pass uses one attempt, including temperature retries and
							// re-measurements, so Attempts bounds the total number of driver
							// readings.
							while (count++ < config.Attempts)
							{
								// The pause and the rotate prompt are skipped only before the very
								// first reading, when averaged is false and cycle is 1.
								if (config.Interval.Ticks > 0 && (averaged || cycle != 1))
									Thread.Sleep(config.Interval);

								if (config.Rotation && (averaged || cycle != 1)
									&& OnFeedback(FeedbackStatus.Busy, "Please move and rotate the device or surface for measurement #" + cycle + ".") != FeedbackChoice.OK)
									return null;
								if (OnFeedback(FeedbackStatus.Busy, averaged ? "Re-measuring measurement #" + cycle + "." : string.Format("Measurement {0} of {1}", cycle, config.Average)) != FeedbackChoice.OK)
									return null;

								var curves = ToGeometries(_driver.Measure());

								float? panelTemperature;
								if (!IsPanelTemperatureOkay(out panelTemperature) && !config.IgnorePanelTemperature)
								{
									switch (OnFeedback(FeedbackStatus.Information, string.Format("Surface temperature ({0} °C) is not okay!", panelTemperature), FeedbackOptions.AbortRetryIgnore, FeedbackChoice.Retry))
									{
										case FeedbackChoice.Ignore:
											break;
										case FeedbackChoice.Retry:
											// Retry discards the reading just taken, keeps cycle
											// unchanged and still uses up an attempt.
											continue;
										default:
											return null;
									}
								}

								var info = new InstrumentInfo(version, now, LastCalibrated, nextCalibrationBefore, null, panelTemperature, true);
								// With one reading the measurement keeps the plain name; otherwise
								// each slot gets a numbered name built from OriginalNaming.
								result.Originals[cycle - 1] = CreateMeasurement(config.Average == 1 ? name : GetMeasurementName(name, cycle, config.OriginalNaming), InstrumentId, calibrated, curves, null, info);
								config.Beep(true);

								// The assignment inside the condition switches to averaging mode
								// when slot Average is filled. For example, with Average 3 and
								// Attempts 5, slots 1 to 3 are averaged; if slot 2 is an outlier,
								// cycle becomes 2 and the fourth attempt re-measures it.
								if (averaged || (averaged = cycle == config.Average))
								{
									result.UpdateAverage(name, config);
									committed = true;
									if (config.Average == 1 || !config.RemoveOutliers)
										break;
									var index = result.FindLargestOutlier(config);
									if (index < 0)
										break;
									// The pending outlier keeps the result uncommitted until a
									// re-measurement is averaged again.
									committed = false;
									cycle = index + 1;
								}
								else
									++cycle;
							}

							// Reached when the attempts run out with an outlier still pending;
							// only an explicit Yes keeps the result.
							if (averaged && !committed && OnFeedback(FeedbackStatus.Information, "Ran out of attempts to correct outliers. Accept result?", FeedbackOptions.YesNo, FeedbackChoice.No) != FeedbackChoice.Yes)
								return null;
							// If the attempts ran out before all Average slots were filled,
							// averaged is false and nothing is committed.
							committed = averaged;
						}
						finally
						{
							// This block also runs on every early return above, so any uncommitted
							// result is disposed and the method returns null.
							if (!committed)
							{
								result.Dispose();
								result = null;
							}
							else
							{
								// Originals are kept only when config.Originals asks for them;
								// they are cleared after the outliers are tagged.
								result.TagOutliers(config);
								if (!config.Originals)
									result.ClearOriginals();
								OnFeedback(FeedbackStatus.Busy, string.Format("Measurement completed for {0} on AutomatchicVision {1}", name, InstrumentId));
								effective = true;
							}
						}
						return result;
					}
					catch (Exception error)
					{
						// Any exception, including one from the driver, becomes a warning that
						// shows the message text; execution then falls through to return null.
						OnFeedback(FeedbackStatus.Warning, BuildMessageContent(error, "Measurement canceled due to an error:") + abort, FeedbackOptions.OK, FeedbackChoice.OK, error);
					}
				}
				return null;
			}
			finally
			{
				var message = "Measurement " + (effective ? "successful." : "canceled.");
				OnFeedback(effective ? FeedbackStatus.Done : FeedbackStatus.Abort, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : (FeedbackOptions?)null);
			}
		}

		private static string GetMeasurementName(string name, int rotation, string format)
		{
			// With no format the default gives, for example, "Panel#2" for name "Panel" and
			// rotation 2.
			format = string.IsNullOrWhiteSpace(format) ? "{NAME}#{ROT}" : format.Trim();
			return format.Replace("{NAME}", name).Replace("{ROT}", rotation.ToString(CultureInfo.InvariantCulture));
		}

		private static string BuildMessageContent(Exception exception = null, params string[] customMessages)
		{
			var builder = new StringBuilder();
			// Messages are separated by a blank line; with none, only an empty line is written.
			builder.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, customMessages));
			if (exception != null)
				builder.AppendLine().AppendLine("Exception: ").AppendLine(exception.InnerException == null ? exception.Message : exception.InnerException.Message);
			return builder.ToString();
		}
		#endregion

		#region Worklist
		public bool SetWorkList(IWorkList worklist)
		{
			lock (pad)
			{
				if (!_driver.IsConnected)
					return false;
				// Only the item names are sent to the instrument.
				_driver.SendWorklist(worklist.Select(item => item.Name).ToArray());
				return true;
			}
		}

		public IWorkList GetWorkList()
		{
			var result = new AutomatchicVisionWorkList();
			lock (pad)
			{
				if (_driver.IsConnected)
					for (int i = 0; i < _driver.GetWorklistCount(); i++)
						result.Add(GetWorkListItem(i));
			}
			return result;
		}

		/// <summary>
		/// The item with the measurement taken for it on the instrument, or without one while it is
		/// not measured yet.
		/// </summary>
		public IWorkListItem GetWorkListItem(int index)
		{
			lock (pad)
			{
				var record = _driver.GetWorklistRecord(index);
				AutomatchicVisionMeasurement measurement = null;
				if (record.Reflections != null)
				{
					var info = new InstrumentInfo(string.Join(";", DriverVersions.Select(v => v.Key + " " + v.Value)), record.Timestamp, null, null, null, (float)record.PanelTemperature, true);
					// A stored reading counts as calibrated when NextCalibration lies after its
					// timestamp, which is false while disconnected or never calibrated.
					measurement = CreateMeasurement(record.Name, InstrumentId, NextCalibration > record.Timestamp, ToGeometries(record.Reflections), null, info, null, record.Timestamp);
				}
				return new AutomatchicVisionWorkListItem(record.Name, record.Identifier, measurement);
			}
		}

		public void ClearWorkList()
		{
			lock (pad)
				if (_driver.IsConnected)
					_driver.DeleteWorklist();
		}

		public void DeleteWorkListItem(IWorkListItem item)
		{
			// The arguments are checked before the lock, so a wrong item throws even while
			// disconnected.
			var avItem = item as AutomatchicVisionWorkListItem;
			if (avItem == null)
				throw new ArgumentException("Not of type AutomatchicVisionWorkListItem", "item");
			if (!avItem.Identifier.HasValue)
				throw new ArgumentException("WorkList Identifier is NULL", "item");
			lock (pad)
				if (_driver.IsConnected)
					_driver.DeleteWorklistRecord(avItem.Identifier.Value);
		}

		public int GetWorkListCount()
		{
			lock (pad)
				return _driver.IsConnected ? _driver.GetWorklistCount() : -1;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			// The driver is disconnected only on an explicit dispose and only if it is still
			// connected.
			if (disposing && _driver.IsConnected)
				_driver.DisConnect();
		}

		public override string ToString()
		{
			return string.Format("AutomatchicVision ({0})", InstrumentId);
		}
	}
}
