/*
 * Drives a SelveRa spectrophotometer through an abstract driver, with derived classes supplying
 * the driver, configuration, specular mode and measurement factories. Construction attaches the
 * driver to the given connection, and the measurement, calibration, status and version paths run
 * under the inherited pad lock so they do not interleave. Measure checks the connection and
 * calibration age, takes Average readings with optional rotation prompts, averages them and
 * re-measures the largest outlier until none remain or Attempts runs out. All user interaction
 * flows through OnFeedback, whose returned choice decides whether each step continues, and
 * measuring or calibrating ends with an EndSession or Abort notice.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;

    using AN.Drivers.SelveRa;
    using AN.Drivers.SelveRa.Exceptions;
    using AN.Drivers.SelveRa.Info;

    using SELROTEC.GALMEREX.Fractal.Data;
    using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

    using Enums = AN.Drivers.SelveRa.Enums;
    using Range = SELROTEC.GALMEREX.Fractal.Range;

    /// <summary>
    ///     The base instrument for selvera.
    /// </summary>
    /// <typeparam name="T">
    ///     The measurement type to be used
    /// </typeparam>
    public abstract class SelveRaBaseInstrument<T>
        : Spectrophotometer,
          ICanMeasure<T>
          where T : IMeasurement
    {
        /// <summary>
        /// Cached result of the last successful LastCalibrated read. It stays MinValue until a
        /// connected driver reports a calibration measurement, and it is returned whenever no fresh
        /// value is available.
        /// </summary>
        private DateTime _lastCalibrated = DateTime.MinValue;

        /// <summary>
        /// The connection this instrument was built for; Connect attaches it to the driver again.
        /// </summary>
        private SelveRaConnection _connection;

        /// <summary>
        /// Passes null as the second base argument and rejects a null connection before any driver
        /// call.
        /// </summary>
        protected SelveRaBaseInstrument(
            SelveRaConnection connection,
            GeometriesBase<Range> geometries)
            : base(geometries, null)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            Initialize(connection);
        }

        protected abstract string InstrumentName { get; }

        protected abstract BaseDriver Driver { get; }

        public abstract ICanMeasureConfiguration Configuration { get; set; }

        protected abstract SpecularComponent SpecularSetting { get; }

        protected abstract BooleanSwitch Tracing { get; }

        protected abstract T CreateMeasurement(
            string name,
            string instrumentID,
            bool calibrated,
            Double[] curve,
            Aperture aperture,
            GeometriesBase<float> gloss = null,
            InstrumentInfo info = null,
            string creator = null,
            DateTime? created = null);

        protected abstract IMeasurementResult<T> CreateMeasurementResult(ICanMeasureConfiguration configuration);

        ICanCalibrateConfiguration ICanCalibrate.Configuration
        {
            get
            {
                return Configuration;
            }
        }

        /// <summary>
        /// Minutes left until LastCalibrated plus CalibrationInterval, never negative. Example:
        /// calibrated two days ago with a seven-day interval gives five days, 7200 minutes; an
        /// expired or MinValue calibration yields 0. Any exception is traced and 0 returned.
        /// </summary>
        protected virtual double? RemainingCalibrationTime
        {
            get
            {
                var minutes = 0d;
                var now = DateTime.Now;
                try
                {
                    if (LastCalibrated.HasValue)
                    {
                        var duration = (LastCalibrated.Value.AddHours(Configuration.CalibrationInterval.TotalHours) - now).TotalMinutes;
                        if (duration > 0d)
                        {
                            minutes = duration;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteIf(Tracing.Enabled, exception.Message);
                }

                return minutes;
            }
        }

        /// <summary>
        /// SCE mode needs the SE reference measurement and every other mode the SI one; a missing
        /// driver or connection reads as false through the null-conditional chain.
        /// </summary>
        protected virtual bool IsReferenceFileAvailable
        {
            get
            {
                return
                    SpecularSetting != SpecularComponent.SCE
                        ? Driver?.CurrentConnection?.ReferenceMeasurementSI != null
                        : Driver?.CurrentConnection?.ReferenceMeasurementSE != null;
            }
        }

        /// <summary>
        /// Stores the connection first so Connect can reattach it later, then attaches the driver.
        /// SelveRa and other failures are only traced, so construction succeeds even when the
        /// device is unreachable.
        /// </summary>
        private void Initialize(SelveRaConnection connection)
        {
            _connection = connection;
            try
            {
                Driver.Connect(connection);
            }
            catch (SelveRaException selveRaException)
            {
                Trace.WriteLineIf(this.Tracing.Enabled, "Failded detection of instruments due an error: " + selveRaException.Message + ".");
            }
            catch (Exception exception)
            {
                Trace.WriteLineIf(this.Tracing.Enabled, "Connection failed for instrument " + connection.InstrumentSetupInformation.SerialNumber + ", error " + exception.Message + ".");
            }
        }

        /// <summary>
        /// Gets the driver component versions used by the <see cref="Spectrophotometer"/>
        /// </summary>
        /// <value>
        /// <seealso cref="IEnumerable{T}"/> instance with key equal to the component name and the value the com
        /// ponent version.
        /// </value>
        public override IEnumerable<KeyValuePair<string, Version>> DriverVersions
        {
            get
            {
                // The lock is held across the yields while a caller enumerates; Monitor locks are
                // re-entrant, so Measure can enumerate this while already holding pad.
                lock (pad)
                {
                    // One status read per enumeration supplies the firmware string; ToVersion
                    // throws if its parts are not integers.
                    ISelveRaStatus status = Driver.GetInstrumentStatus();
                    yield
                        return new KeyValuePair<string, Version>("FirmwareVersion", ToVersion(status.FirmwareVersion));

                    yield
                        return new KeyValuePair<string, Version>(Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version);

                    // ImageRuntimeVersion begins with 'v', which Version cannot parse, so it is
                    // trimmed first.
                    yield
                        return new KeyValuePair<string, Version>(".NET", new Version(Assembly.GetExecutingAssembly().ImageRuntimeVersion.TrimStart('v')));

                    yield
                        return new KeyValuePair<string, Version>("Fractal", Assembly.GetAssembly(typeof (SpectrophotometerType)).GetName().Version);

                    yield
                        return new KeyValuePair<string, Version>("Driver", Driver.GetType().Assembly.GetName().Version);
                }
            }
        }

        /// <summary>
        /// Returns null on any cancel, refusal or error, and returns a result only after averaging
        /// is accepted. The finally block reports EndSession or Abort in every case and reads
        /// ConfirmFinish from Configuration, not from the local configuration.
        /// </summary>
        public virtual IMeasurementResult<T> Measure(string name)
        {
            var success = false;
            this.OnFeedback(FeedbackStatus.StartSession, "Measurement");
            try
            {
                OnFeedback(FeedbackStatus.Working, "Checking configuration...");
                Trace.WriteLineIf(this.Tracing.Enabled, "Measurement started for '" + name + "' on " + this.InstrumentId);

                var cancel = Environment.NewLine + Environment.NewLine + "Measurement canceled.";
                // Settings are read from the object returned by Configuration.Copy(), and the
                // adjusted Average and Attempts are written to that object. Example: Average 0
                // becomes 1; Average 3 with Attempts 2 raises Attempts to 3, so every slot can be
                // measured at least once.
                var configuration = Configuration.Copy();
                // IgnoreCalibration skips the age check and the out-of-date warning below, leaving
                // calibrated false for the created measurements.
                var forceCalibrateBecauseOfNoInfo = configuration.IgnoreCalibration;
                if (configuration.Average <= 0)
                {
                    configuration.Average = 1;
                }

                if (configuration.Attempts < configuration.Average)
                {
                    configuration.Attempts = configuration.Average;
                }

                var sync = pad;
                lock (sync)
                {
                    try
                    {
                        if (!this.Driver.IsConnected())
                        {
                            OnFeedback(FeedbackStatus.Failed, "A connection to the device could not be established." + cancel, FeedbackOptions.OK);
                            return null;
                        }

                        var started = DateTime.Now;
                        DateTime? nextCalibrationDate = null;
                        var calibrated = false;
                        try
                        {
                            nextCalibrationDate = GetNextInstrumentCalibration();
                            if (!forceCalibrateBecauseOfNoInfo)
                            {
                                // The instrument counts as calibrated when the next due date is
                                // after the session start or minutes remain; both values derive
                                // from LastCalibrated plus the interval.
                                calibrated = (nextCalibrationDate.HasValue && nextCalibrationDate.Value > started)
                                              || (RemainingCalibrationTime.GetValueOrDefault() > 0.0);
                            }
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLineIf(Tracing.Enabled, "Error during calibration check:" + Environment.NewLine + exception.Message);
                            if (OnFeedback(FeedbackStatus.Warning, "Instrument calibration information could not be retrieved." + Environment.NewLine + Environment.NewLine + "Click OK to continue un-calibrated or Cancel to stop the measurement.", FeedbackOptions.OKCancel, FeedbackChoice.Cancel) != FeedbackChoice.OK)
                            {
                                return null;
                            }

                            // After the user accepts, the flag is reused so the following
                            // calibration prompt is skipped.
                            forceCalibrateBecauseOfNoInfo = true;
                        }

                        var status = GetInstrumentInfo();
                        var aperture = SelveRaExtensionMethods.ToFractal(status.Aperture);
                        Trace.WriteLineIf(this.Tracing.Enabled, "Checking surface and device body status...", this.InstrumentId);
                        var cont = forceCalibrateBecauseOfNoInfo || calibrated
                            || (OnFeedback(FeedbackStatus.Warning, "The device calibration is no longer valid and you may encounter an error during measurement process." + Environment.NewLine + Environment.NewLine + "Click OK to continue or Cancel to stop the measurement.", FeedbackOptions.OKCancel, FeedbackChoice.Cancel) == FeedbackChoice.OK);
                        if (!cont)
                        {
                            return null;
                        }

                        // Builds one 'Key Version' string joined by semicolons. The null seed
                        // keeps a separator off the front, so pairs A 1.0 and B 2.0 give 'A 1.0;B
                        // 2.0'. Enumerating takes pad again on this thread.
                        var drivers = DriverVersions.Aggregate((string)null, (current, v) => (current == null ? string.Empty : current + ";") + v.Key + " " + v.Value);

                        // number is the 1-based slot in result.Originals being measured and
                        // measured counts attempts. lift turns true once all Average slots hold
                        // data, rotate turns true after the first reading, and correct marks a
                        // result that may be returned.
                        var number = 1;
                        var measured = 0;
                        var rotate = false;
                        var lift = false;
                        var correct = false;
                        var result = this.CreateMeasurementResult(configuration);
                        try
                        {
                            while (measured++ < configuration.Attempts)
                            {
                                // The interval wait is skipped only before the very first reading;
                                // every later reading, including each re-measurement, waits.
                                if (configuration.Interval.Ticks > 0)
                                {
                                    if (lift || number != 1)
                                    {
                                        Thread.Sleep(configuration.Interval);
                                    }
                                }

                                SelveRaMeasurement measurement;
                                if (!this.PositionAndMeasure(number, lift, configuration, rotate, out measurement))
                                {
                                    return null;
                                }

                                configuration.Beep(true);

                                // With one reading the plain name is used; otherwise
                                // OriginalNaming formats a per-slot name through
                                // GetMeasurementName.
                                var nameCore = configuration.Average == 1 ? name : GetMeasurementName(name, number, configuration.OriginalNaming);
                                var info = new InstrumentInfo(drivers, started, LastCalibrated, nextCalibrationDate);
                                result.Originals[number - 1] = this.CreateMeasurement(nameCore, this.InstrumentId, calibrated, measurement.Data, aperture, info: info, created: measurement.Created);
                                Trace.WriteLineIf(this.Tracing.Enabled, string.Format("Measurement completed for {0} on {1} for rotation {2}", name, this.InstrumentId, number));

                                // The assignment makes lift latch true when the last slot is
                                // filled, and each later pass re-averages. Example with Average 3
                                // and Attempts 5: slots 1, 2 and 3 fill and averaging runs; an
                                // outlier at index 1 sends number to 2, and attempts 4 and 5
                                // re-measure until FindLargestOutlier returns a negative index.
                                if (lift || (lift = number == configuration.Average))
                                {
                                    result.UpdateAverage(name, configuration);
                                    correct = true;
                                    if (configuration.Average == 1 || !configuration.RemoveOutliers)
                                    {
                                        break;
                                    }

                                    var index = result.FindLargestOutlier(configuration);
                                    if (index < 0)
                                    {
                                        break;
                                    }

                                    // The result stays unaccepted until a later average finds no
                                    // outlier, so running out of Attempts here leads to the prompt
                                    // below.
                                    correct = false;
                                    number = index + 1;
                                }
                                else
                                {
                                    number++;
                                }

                                rotate = true;
                            }

                            // Only an unresolved outlier reaches this prompt; any answer but Yes
                            // returns null, and the finally block then disposes the result.
                            if (lift && !correct
                                && this.OnFeedback(FeedbackStatus.Warning, "Ran out of attempts to correct outliers. Accept result?", FeedbackOptions.YesNo, FeedbackChoice.No) != FeedbackChoice.Yes)
                            {
                                return null;
                            }

                            correct = true;
                        }
                        finally
                        {
                            // Any early return or exception leaves correct false, so the partly
                            // filled result is disposed here instead of being handed on.
                            if (!correct)
                            {
                                result.Dispose();
                                result = null;
                            }
                        }

                        // TagOutliers runs on the final set of readings, and with Originals off
                        // the individual readings are cleared from the returned result.
                        result.TagOutliers(configuration);
                        if (!configuration.Originals)
                        {
                            result.ClearOriginals();
                        }

                        Trace.WriteLineIf(this.Tracing.Enabled, "Measurement completed for " + name + " on Selvera " + this.InstrumentId);
                        success = true;
                        return result;
                    }
                    catch (Exception exception)
                    {
                        // Errors inside the lock are reported to the user and fall through to the
                        // null return below.
                        this.OnFeedback(
                            FeedbackStatus.Error,
                            BuildMessageContent(exception, "Measurement canceled due an error: "),
                            FeedbackOptions.OK,
                            exception: exception);
                    }
                }
            }
            finally
            {
                var message = "Measurement " + (success ? "successful." : "canceled.");
                this.OnFeedback(success ? FeedbackStatus.EndSession : FeedbackStatus.Abort, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : (FeedbackOptions?)null);
                Trace.WriteLineIf(this.Tracing.Enabled, message, this.InstrumentId);
            }

            return null;
        }

        /// <summary>
        /// Returns false whenever the user replies with anything but OK, or anything but Retry
        /// after an error, and Measure turns that into a null result. With lift and Rotation set,
        /// it first shows a countdown for LiftTimeout, then measures, retrying until the driver
        /// succeeds or the user gives up.
        /// </summary>
        private bool PositionAndMeasure(int number, bool remeasure, ICanMeasureConfiguration config, bool lift, out SelveRaMeasurement measurement)
        {
            measurement = null;
            var descriptor = " for " + (remeasure ? "re-measuring " : string.Empty) + "measurement #" + number + ".";

            if (lift && config.Rotation)
            {
                var start = DateTime.Now;
                do
                {
                    // Seconds components are subtracted, so with a five-second timeout and 2.3 s
                    // elapsed the prompt shows 3.
                    var duration = config.LiftTimeout.Seconds - (DateTime.Now - start).Seconds;
                    var line = string.Format("Please move and rotate the device or surface {0}: {1}", descriptor, duration);
                    if (this.OnFeedback(FeedbackStatus.Working, line) != FeedbackChoice.OK)
                    {
                        return false;
                    }

                    // Polls every 5 ms until the full LiftTimeout in ticks has elapsed, raising
                    // the prompt again each time so subscribers can cancel.
                    Thread.Sleep(5);
                }
                while ((DateTime.Now.Ticks - start.Ticks) < config.LiftTimeout.Ticks);
            }

            do
            {
                try
                {
                    if (this.OnFeedback(FeedbackStatus.Working, remeasure ? "Re-measuring measurement #" + number + "." : string.Format("Measurement {0} of {1}", number, config.Average)) != FeedbackChoice.OK)
                    {
                        return false;
                    }

                    // Perform the measurement.
                    measurement = Driver.Measure(2, this.SpecularSetting);
                    return true;
                }
                catch (Exception exception)
                {
                    // Retry is the default choice, so without a subscriber the loop keeps calling
                    // the driver until it succeeds.
                    if (this.OnFeedback(FeedbackStatus.Error, BuildMessageContent(exception, "Error during measurement:"), FeedbackOptions.RetryCancel, FeedbackChoice.Retry, exception) != FeedbackChoice.Retry)
                    {
                        return false;
                    }
                }
            }
            while (true);
        }

        /// <summary>
        /// Reads the calibration measurement for the current specular mode, SE for SCE and SI
        /// otherwise, and caches its Created time. When the driver is disconnected or no
        /// calibration exists, the cached value is returned, which is MinValue before any
        /// successful read.
        /// </summary>
        public DateTime? LastCalibrated
        {
            get
            {
                var sync = pad;
                lock (sync)
                {
                    Trace.WriteLineIf(this.Tracing.Enabled, "Getting device last calibration...", this.InstrumentId);
                    if (!this.Driver.IsConnected())
                    {
                        Trace.WriteLineIf(this.Tracing.Enabled, "No last calibration available.", this.InstrumentId);
                        return _lastCalibrated;
                    }

                    var calibrationInfo = SpecularSetting == SpecularComponent.SCE ? Driver.CurrentConnection.CalibrationMeasurementSE : Driver.CurrentConnection.CalibrationMeasurementSI;
                    if (calibrationInfo == null)
                    {
                        Trace.WriteLineIf(this.Tracing.Enabled, "No last calibration available.", this.InstrumentId);
                        return _lastCalibrated;
                    }

                    _lastCalibrated = calibrationInfo.Created;
                    return _lastCalibrated;
                }
            }
        }

        public ISelveRaStatus GetInstrumentInfo()
        {
            var sync = pad;
            lock (sync)
            {
                Trace.WriteLineIf(this.Tracing.Enabled, "Getting device status info...", this.InstrumentId);
                // Null is returned only when the driver is both disconnected and has no current
                // connection; if just one of these holds, the driver is still queried.
                if (!this.Driver.IsConnected() && Driver.CurrentConnection == null)
                {
                    Trace.WriteLineIf(this.Tracing.Enabled, "No instrument connection, retrieving instrument status failed.", this.InstrumentId);
                    return null;
                }

                return Driver.GetInstrumentStatus();
            }
        }

        /// <summary>
        /// Runs black then white calibration for the current specular mode, each after the user
        /// confirms the standard is placed. A cancelled prompt, a failed step or a missing
        /// connection returns false, and the finally block reports EndSession only on full success.
        /// </summary>
        public bool Calibrate()
        {
            var success = false;
            this.OnFeedback(FeedbackStatus.StartSession, "Calibrating");
            try
            {
                var cancel = Environment.NewLine + Environment.NewLine + "Calibration canceled.";
                var sync = pad;
                lock (sync)
                {
                    if (this.Driver.IsConnected())
                    {
                        Trace.WriteLineIf(this.Tracing.Enabled, "Calibration...", this.InstrumentId);
                        if (OnFeedback(FeedbackStatus.Warning, "BLACK calibration standard should be placed according to procedure for COLOR calibration.", FeedbackOptions.OKCancel) == FeedbackChoice.OK)
                        {
                            OnFeedback(FeedbackStatus.Working, "BLACK calibration in progress....");
                            var blackSucess = Driver.CalibrateBlack(SpecularSetting);

                            // Beeps after each calibration step, whatever its outcome.
                            Configuration.Beep(true);

                            if (blackSucess)
                            {
                                if (OnFeedback(FeedbackStatus.Warning, "BLACK calibration successful, WHITE calibration standard should be placed according to procedure for COLOR calibration.", FeedbackOptions.OKCancel) != FeedbackChoice.OK)
                                {
                                    return false;
                                }

                                OnFeedback(FeedbackStatus.Working, "WHITE calibration in progress....");

                                var whiteSuccess = Driver.CalibrateWhite(SpecularSetting);

                                Configuration.Beep(true);

                                if (whiteSuccess)
                                {
                                    success = true;
                                    OnFeedback(FeedbackStatus.Working, "Calibration successful.", FeedbackOptions.OK);
                                }
                                else
                                {
                                    this.OnFeedback(FeedbackStatus.Failed, "WHITE calibration failed." + cancel, FeedbackOptions.OK);
                                }
                            }
                            else
                            {
                                this.OnFeedback(FeedbackStatus.Failed, "BLACK calibration failed." + cancel, FeedbackOptions.OK);
                                return false;
                            }
                        }
                    }

                    return success;
                }
            }
            finally
            {
                var message = "Calibration " + (success ? "successful." : "canceled.");
                this.OnFeedback(success ? FeedbackStatus.EndSession : FeedbackStatus.Abort, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : (FeedbackOptions?)null);
                Trace.WriteLineIf(this.Tracing.Enabled, message, this.InstrumentId);
            }
        }

        /// <summary>
        /// LastCalibrated plus the configured interval; because LastCalibrated falls back to
        /// MinValue, a device with no calibration yields a date far in the past.
        /// </summary>
        public DateTime? NextCalibration
        {
            get
            {
                var manual = LastCalibrated;
                var interval = ((ICanCalibrateConfiguration)Configuration).CalibrationInterval;
                return manual == null ? (DateTime?)null : manual.GetValueOrDefault() + interval;
            }
        }

        /// <summary>
        /// Serial number from the current connection's setup information, or empty with no
        /// connection; trace and feedback lines use it as their category.
        /// </summary>
        public override string InstrumentId
        {
            get
            {
                return this.Driver.CurrentConnection == null ? string.Empty : this.Driver.CurrentConnection.InstrumentSetupInformation.SerialNumber;
            }
        }

        /// <summary>
        /// Only checks that a connection object is attached; the driver's IsConnected is not
        /// consulted.
        /// </summary>
        public override bool Connected
        {
            get
            {
                return this.Driver.CurrentConnection != null;
            }
        }

        public override string Make
        {
            get
            {
                return "SelveRa";
            }
        }

        /// <summary>
        /// Reattaches the connection stored at construction and reports whether the driver then
        /// considers itself connected.
        /// </summary>
        public override bool Connect()
        {
            Driver.Connect(_connection);
            return Driver.IsConnected();
        }

        public override void Disconnect()
        {
            Driver.Disconnect();
        }

        /// <summary>
        /// A blank format falls back to '{NAME}#{ROT}', so name 'Red' and rotation 2 give 'Red#2'.
        /// The rotation number is formatted with invariant culture.
        /// </summary>
        private static string GetMeasurementName(string name, int rotation, string format)
        {
            format = string.IsNullOrWhiteSpace(format) ? "{NAME}#{ROT}" : format.Trim();
            return format.Replace("{NAME}", name).Replace("{ROT}", rotation.ToString(CultureInfo.InvariantCulture)); 
        }

        /// <summary>
        /// Joins the custom messages with a blank line between them and adds a blank line. It then
        /// appends 'Exception:' with the inner exception's message when there is one, otherwise the
        /// exception's own message.
        /// </summary>
        private static string BuildMessageContent(
            Exception exception = null,
            params string[] customMessages)
        {
            var builder = new StringBuilder();
            builder.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, customMessages));
            builder.Append(Environment.NewLine);
            if (exception != null)
            {
                builder.AppendFormat("Exception: {0}", Environment.NewLine);
                builder.AppendLine(exception.InnerException != null ? exception.InnerException.Message : exception.Message);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Raises the <see cref="Spectrophotometer.Feedback"/> event.
        /// </summary>
        /// <param name="status">
        /// The status to report.
        /// </param>
        /// <param name="information">
        /// The information.
        /// </param>
        /// <param name="options">
        /// The options.
        /// </param>
        /// <param name="default">
        /// The default choice, if no feedback event subscribers is present this will be the <see cref="FeedbackChoice"/> returned.
        /// </param>
        /// <param name="exception">
        /// The error as an exception.
        /// </param>
        /// <returns>
        /// <see cref="FeedbackChoice"/>
        /// </returns>
        protected FeedbackChoice OnFeedback(FeedbackStatus status, string information = null, FeedbackOptions? options = null, FeedbackChoice @default = FeedbackChoice.OK, Exception exception = null)
        {
            var args = new FeedbackArgs(status, information, options, @default, exception);
            this.OnFeedback(args);
            if (this.Tracing.Enabled)
            {
                // Traces every feedback except Done, unless Done came back with Abort or Cancel.
                if (status != FeedbackStatus.Done || (args.Response == FeedbackChoice.Abort || args.Response == FeedbackChoice.Cancel))
                {
                    var sync = pad;
                    lock (sync)
                    {
                        var message = information == null ? string.Empty : information.Replace(Environment.NewLine + Environment.NewLine, Environment.NewLine);
                        // Double line breaks in the text are collapsed to single ones. Options and
                        // response are appended when options were given and they are not a plain
                        // OK answered with OK or None. Example: OKCancel answered with Cancel
                        // gives '[Warning] text (OKCancel => Cancel)'.
                        var description = options != null && (options != FeedbackOptions.OK || (args.Response != FeedbackChoice.OK && args.Response != FeedbackChoice.None))
                                              ? string.Format("[{0}] {1} ({2} => {3})", status, message, options != null ? options.ToString() : "-", args.Response)
                                              : string.Format("[{0}] {1}", status, message);

                        Trace.WriteLine(description, this.InstrumentId);
                    }
                }
            }

            return args.Response;
        }

        /// <summary>
        /// Reads LastCalibrated, so a calibration done since construction counts; with MinValue
        /// this gives MinValue plus the interval, which lies in the past.
        /// </summary>
        public DateTime? GetNextInstrumentCalibration(ICanMeasureConfiguration config = null)
        {
            if (config == null)
            {
                config = Configuration;
            }

            // config defaults to Configuration; the lifted nullable addition returns null only if
            // LastCalibrated is null.
            return LastCalibrated + config.CalibrationInterval;
        }

        /// <summary>
        /// Splits on dots and builds a Version from one to four integer parts, so '5' gives 5.0 and
        /// '1.2.3' gives 1.2.3. More than four parts give 0.0, and non-numeric parts make int.Parse
        /// throw.
        /// </summary>
        private static Version ToVersion(string p)
        {
            var a = p.Split('.');
            switch (a.Length)
            {
                case 1:
                    return new Version(int.Parse(a[0]), 0);
                case 2:
                    return new Version(int.Parse(a[0]), int.Parse(a[1]));
                case 3:
                    return new Version(int.Parse(a[0]), int.Parse(a[1]), int.Parse(a[2]));
                case 4:
                    return new Version(int.Parse(a[0]), int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]));
                default:
                    return new Version();
            }
        }

        /// <summary>
        /// Disconnects before disposing the driver.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.Driver.Disconnect();
            this.Driver.Dispose();
        }
    }
}
