/*
 * Drives one colour measuring device through a driver object and exposes it through the
 * Spectrophotometer base class and the measure, calibrate and work-list interfaces. The
 * constructor connects at once and takes the device serial number as the instrument id; most later
 * driver calls first check IsConnected and run inside lock (pad). Calibrate and Measure are
 * interactive: each step raises OnFeedback, and the answer (usually whether it is Right) decides
 * whether to go on, retry or stop. Measure fills the nested AM6iMeasurementResult slot by slot,
 * averages it, and can retake the largest outlier while attempts remain. The work-list methods
 * turn device records into AM6iMeasurement objects and trace driver exceptions instead of passing
 * them on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Instruments;

using AN.Drivers.BYK;
using AN.Drivers.BYK.Enums;
using AN.Drivers.BYK.Info;
using AN.Drivers.BYK.Interfaces;
using AN.Drivers.BYK.Exceptions;
using AN.Drivers.BYK.Drivers;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Implements the AM6i specifc details.
    /// </summary>
    public sealed class AM6iInstrument
        : Spectrophotometer, ICanMeasure<AM6iMeasurement>, ICanCalibrate, ICanWorkList
    {
        /// <summary>
        /// All trace output in this class is gated on this switch, so turning it on in the
        /// application configuration also makes the constructor query and dump the device's
        /// calibration and work-list status.
        /// </summary>
        private static readonly BooleanSwitch Tracing = new BooleanSwitch("AM6i instrument", "AM6i instrument representation");

        /// <summary>
        /// Created once for each instance and never replaced; every device command in the class
        /// goes through it, and most run inside lock (pad).
        /// </summary>
        private readonly AM6iDriver _driver;
        private readonly BYKConnection _connection;
        /// <summary>
        /// Stays -1 when the constructor cannot connect, so InstrumentId is then the text "-1"; on
        /// success the serial reported by the device overwrites it.
        /// </summary>
        private readonly int _serialNumber = -1;
        /// <summary>
        /// Fixed during construction. A later Connect() does not read the serial again, so an
        /// instance that could not connect at first keeps the "-1" id.
        /// </summary>
        private readonly string _instrumentId;

        /// <summary>
        /// Creates an instance for a specific connection.
        /// </summary>
        /// <param name="connection">The target connection.</param>
        /// <exception cref="System.ArgumentNullException">The connection is null.</exception>
        /// <exception cref="System.ArgumentException">The connection is invalid.</exception>
        public AM6iInstrument(BYKConnection connection)
            : base(AM6iFactory.Create(AM6iFactory.Range, AM6iFactory.Range,
                AM6iFactory.Range, AM6iFactory.Range, AM6iFactory.Range, AM6iFactory.Range), BykShared.Lock)
        {
            _driver = new AM6iDriver(true);
            _connection = connection;
            // Set before connecting so that the trace lines written during the connection attempt
            // already carry an id, namely "-1".
            _instrumentId = _serialNumber.ToString(CultureInfo.InvariantCulture);

            Trace.WriteLineIf(Tracing.Enabled, string.Concat("Starting ", GetType().Name), _instrumentId);
            // A default configuration is installed before anything reads Configuration; callers
            // can replace it later through the property.
            Configuration = new AM6iConfiguration();

            Trace.WriteIf(Tracing.Enabled, "Connecting to " + InstrumentId + "... ", InstrumentId);
            // Not wrapped in try: an exception from the driver leaves the constructor, while a
            // quiet failure only leads to the "Connection failed." branch.
            _driver.Connect(connection);
            if (_driver.IsConnected())
            {
                BYKmacInstrument info = _driver.GetInstrumentInfo();
                // Readonly fields may still be assigned inside a constructor, so the placeholder
                // -1 and its text are replaced here with the real serial number.
                _serialNumber = info.SerialNumber;
                _instrumentId = _serialNumber.ToString(CultureInfo.InvariantCulture);
                Trace.WriteLineIf(Tracing.Enabled, "Connection okay.", InstrumentId);

                if (Tracing.Enabled)
                {
                    Trace.WriteLine("Driver versions", InstrumentId);
                    // DriverVersions is a lazy iterator that takes pad and queries the device;
                    // ToList runs it to the end here, before the block below takes pad for its own
                    // queries.
                    foreach (KeyValuePair<string, Version> item in DriverVersions.ToList())
                        Trace.WriteLine("\t" + item.Key + " : " + item.Value, InstrumentId);
                    // These queries run only when tracing is on, so enabling the switch adds
                    // several device round trips to construction.
                    lock (pad)
                    {
                        bool pled = _driver.HasPowerLEDForAngle75Installed();
                        BYKmacCalibrationInfo cal = _driver.GetCalibrationInfo();
                        int work = _driver.GetWorkListRecordsCount();
                        Trace.WriteLine("Worklist contains " + work + " items", InstrumentId);
                        Trace.WriteLine("75 Power LED : " + (pled ? "true" : "false"), InstrumentId);
                        Trace.WriteLine("Pins : calibrated = " + (cal.PinsCalibrated ? "true" : "false"), InstrumentId);
                        Trace.WriteLine("Black : calibrated = " + (cal.BlackCalibrated ? "true" : "false"), InstrumentId);
                        Trace.WriteLine("White: calibrated = " + (cal.WhiteCalibrated ? "true" : "false"), InstrumentId);
                        Trace.WriteLine("Camera: calibrated = " + (cal.CameraCalibrated ? "true" : "false"), InstrumentId);
                        Trace.WriteLine("Last color calibration: " + cal.LastWhiteCalibrationDate, InstrumentId);
                        Trace.WriteLine("Last texture calibration: " + cal.LastCameraCalibrationDate, InstrumentId);
                        Trace.WriteLine("Last cyan check: " + cal.LastCyanCheckDate, InstrumentId);
                    }
                }
            }
            else
            {
                Trace.WriteLineIf(Tracing.Enabled, "Connection failed.", InstrumentId);
            }
        }

        #region Information
        /// <summary>
        /// Returns null without touching the driver when disconnected; otherwise the driver's
        /// surface reading, narrowed to float. IsPanelTemperatureOkay treats null as a failed
        /// check.
        /// </summary>
        private float? GetPanelTemperature()
        {
            lock (pad)
            {
                Trace.WriteLineIf(Tracing.Enabled, "Getting surface temperature...", InstrumentId);

                float? result = null;
                if (_driver.IsConnected())
                {
                    result = (float)_driver.GetSurfaceTemperatureActual();
                    Trace.WriteLineIf(Tracing.Enabled, result.HasValue ? "Surface temperature " + result + "°C" : "Surface temperature failed.", InstrumentId);
                }

                return result;
            }
        }

        /// <summary>
        /// Same pattern as the surface reading, for the unit temperature; null when disconnected,
        /// which IsBodyTemperatureOkay counts as not okay.
        /// </summary>
        private float? GetBodyTemperature()
        {
            lock (pad)
            {
                Trace.WriteLineIf(Tracing.Enabled, "Getting device body temperature...", InstrumentId);

                float? result = null;
                if (_driver.IsConnected())
                {
                    result = (float)_driver.GetUnitTemperatureActual();
                    Trace.WriteLineIf(Tracing.Enabled, result.HasValue ? "Device temperature " + result + "°C" : "Device temperature failed.", InstrumentId);
                }

                return result;
            }
        }
        #endregion Information

        #region Spectrophotometer
        /// <summary>
        /// Gets the make of the instrument.
        /// </summary>
        /// <value>
        /// The make of the instrument.
        /// </value>
        public override string Make
        {
            get { return "Byk-Gardner"; }
        }

        /// <summary>
        /// Gets the specific model of instrument.
        /// </summary>
        /// <value>
        /// The model of the instrument.
        /// </value>
        public override string Model
        {
            get { return "AM6i"; }
        }

        /// <summary>
        /// Gets the instrument id.
        /// </summary>
        /// <value>
        /// The instrument id.
        /// </value>
        public override string InstrumentId
        {
            // The text fixed in the constructor: the device serial in invariant form, or "-1" if
            // the first connection failed.
            get { return _instrumentId; }
        }

        /// <summary>
        /// Gets the driver versions.
        /// </summary>
        /// <returns>The driver versions.</returns>
        public override IEnumerable<KeyValuePair<string, Version>> DriverVersions
        {
            // Iterator body: nothing runs until the sequence is enumerated, and pad stays held
            // while the consumer handles the device entries, because the lock is only released
            // once the enumerator moves past the locked block.
            get
            {
                lock (pad)
                {
                    // Connected, seven device entries come first and five host entries follow,
                    // twelve pairs in all; disconnected, only the five host entries are produced.
                    if (_driver.IsConnected())
                    {
                        BYKmacInstrument info = _driver.GetInstrumentInfo();
                        // toVersion parses each of these strings, so a device version text with a
                        // non-numeric part throws FormatException from int.Parse and ends the
                        // enumeration at that point.
                        yield return new KeyValuePair<string, Version>("Firmware(a)", toVersion(info.FirmwareVersion));
                        yield return new KeyValuePair<string, Version>("Boot", toVersion(info.BootloaderVersion));
                        yield return new KeyValuePair<string, Version>("Camera", toVersion(info.CameraVersion));
                        yield return new KeyValuePair<string, Version>("CatalogNr", toVersion(info.CatalogNumber));
                        yield return new KeyValuePair<string, Version>("Firmware", toVersion(info.FirmwareVersion));
                        yield return new KeyValuePair<string, Version>("FPGA", toVersion(info.FPGAVersion));
                        yield return new KeyValuePair<string, Version>("Optics", toVersion(info.OpticsVersion));
                    }
                    else
                    {
                        Trace.WriteLineIf(Tracing.Enabled, "Getting version information failed.", InstrumentId);
                    }
                }

                // The key is the name of the platform enum value, for example Win32NT, paired with
                // the OS version.
                yield return new KeyValuePair<string, Version>(System.Environment.OSVersion.Platform.ToString(), System.Environment.OSVersion.Version);
                // ImageRuntimeVersion has the form "v4.0.30319"; trimming the leading 'v' leaves
                // text that Version can parse, here 4.0.30319.
                yield return new KeyValuePair<string, Version>(".NET", new Version(Assembly.GetExecutingAssembly().ImageRuntimeVersion.TrimStart('v')));
                yield return new KeyValuePair<string, Version>("Fractal", typeof(SpectrophotometerType).Assembly.GetName().Version);
                yield return new KeyValuePair<string, Version>("Driver", typeof(AM6iFactory).Assembly.GetName().Version);
                // The driver reports its native component name and version itself, so the key of
                // this last pair is not fixed.
                yield return new KeyValuePair<string, Version>(_driver.NativeDriver, _driver.NativeVersion);
            }
        }

        /// <summary>
        /// Splits on '.' and maps one to four parts onto Version: "5" becomes 5.0, "1.2.3" becomes
        /// 1.2.3, and five or more parts give the empty Version 0.0. Each part goes through
        /// int.Parse with the current culture.
        /// </summary>
        private Version toVersion(string p)
        {
            string[] strs = p.Split('.');
            switch (strs.Length)
            {
                case 1:
                    return new Version(int.Parse(strs[0]), 0);
                case 2:
                    return new Version(int.Parse(strs[0]), int.Parse(strs[1]));
                case 3:
                    return new Version(int.Parse(strs[0]), int.Parse(strs[1]), int.Parse(strs[2]));
                case 4:
                    return new Version(int.Parse(strs[0]), int.Parse(strs[1]), int.Parse(strs[2]), int.Parse(strs[3]));
                default:
                    return new Version();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instrument is connected.
        /// </summary>
        public override bool Connected
        {
            // The driver is asked twice, once for the trace text and once for the value returned,
            // both while holding pad.
            get
            {
                lock (pad)
                {
                    Trace.WriteLineIf(Tracing.Enabled, "Getting connection status " + (_driver.IsConnected() ? "okay." : "failed."), InstrumentId);
                    return _driver.IsConnected();
                }
            }
        }

        /// <summary>
        /// Connects again over the connection this instance was made for.
        /// </summary>
        public override bool Connect()
        {
            // Reuses the connection captured by the constructor; InstrumentId and the serial
            // number are not refreshed by a successful reconnect.
            lock (pad)
            {
                _driver.Connect(_connection);
                return _driver.IsConnected();
            }
        }

        public override void Disconnect()
        {
            lock (pad)
                _driver.Disconnect();
        }

        /// <summary>
        /// Raises the base feedback event with a FeedbackArgs built from the arguments and returns
        /// the Response the args carry afterwards. Callers in this class mostly compare it with
        /// Right to decide whether to continue.
        /// </summary>
        private FeedbackChoice OnFeedback(FeedbackStatus status, string information = null, FeedbackOptions? options = null,
            FeedbackChoice @default = FeedbackChoice.Right, Exception exception = null)
        {
            FeedbackArgs fbargs = new FeedbackArgs(status, information, options, @default, exception);

            base.OnFeedback(fbargs);
            // Waiting events are raised inside tight polling loops, so they are traced only when
            // answered with Abort or Cancel; every other status is traced whenever tracing is on.
            if (Tracing.Enabled
                && (status != FeedbackStatus.Waiting ||
                fbargs.Response == FeedbackChoice.Abort || fbargs.Response == FeedbackChoice.Cancel))
            {
                lock (pad)
                {
                    // Blank lines in prompt texts are collapsed to single line breaks to keep each
                    // trace entry compact.
                    string message = information == null ? string.Empty : information.Replace(Environment.NewLine + Environment.NewLine, Environment.NewLine);
                    // The long form is used when options were given and they are not plain OK or
                    // the answer was neither Right nor None. A CancelContinue prompt answered
                    // Right logs "[Prompt] text (CancelContinue => Right)"; an OK message answered
                    // Right logs "[Information] text".
                    Trace.WriteLine(options != null && (options != FeedbackOptions.OK
                        || (fbargs.Response != FeedbackChoice.Right && fbargs.Response != FeedbackChoice.None)) ?
                        string.Format("[{0}] {1} ({2} => {3})", status, message, options == null ? "-" : options.ToString(), fbargs.Response) :
                        string.Format("[{0}] {1}", status, message),
                        InstrumentId);
                }
            }

            return fbargs.Response;
        }

        /// <summary>
        /// Gets the date and time of last calibration or null if the colour calibration is not valid or (if configured) the texture is invalid.
        /// </summary>
        public DateTime? LastCalibrated
        {
            // Returns null only when disconnected. With Texture configured the earlier of the
            // white and camera dates is returned, so white on day 10 and camera on day 3 give day
            // 3.
            get
            {
                lock (pad)
                {
                    Trace.WriteLineIf(Tracing.Enabled, "Getting device last calibration...", InstrumentId);
                    if (!_driver.IsConnected())
                    {
                        Trace.WriteLineIf(Tracing.Enabled, "Device last calibration failed.", InstrumentId);
                        return null;
                    }
                    else
                    {
                        BYKmacCalibrationInfo driverinfo = _driver.GetCalibrationInfo();
                        DateTime result = driverinfo.LastWhiteCalibrationDate;
                        if (Configuration.Texture)
                        {
                            DateTime lastCameraCalibrationDate = driverinfo.LastCameraCalibrationDate;
                            if (lastCameraCalibrationDate < result)
                                result = lastCameraCalibrationDate;
                        }
                        Trace.WriteLineIf(Tracing.Enabled, "Device last calibration retrieved.", InstrumentId);
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Calibrates the instrument
        /// </summary>
        /// <returns><code>true</code> if the calibration was carried out or <code>false</code> if the calibration was aborted by the user.</returns>
        public bool Calibrate()
        {
            // Stays false on every early return, so the finally block reports Canceled; it becomes
            // true only when white succeeds without texture, or when the device then reports the
            // camera as calibrated.
            bool cal = false;
            // Raised before the try, so every path that enters the try is closed by the Succeeded
            // or Canceled event in the finally block.
            OnFeedback(FeedbackStatus.Started, "Calibrating");
            try
            {
                // Appended to every failure message so the operator sees on a separate paragraph
                // that the calibration stopped.
                string abrt = Environment.NewLine + Environment.NewLine + "Calibration canceled.";
                // Poll period used while waiting for the pins to report surface contact.
                TimeSpan jiffy = TimeSpan.FromMilliseconds(200);
                // pad is held for the whole interactive sequence, prompts and polling included, so
                // other calls on this instance that lock pad wait until calibration ends.
                lock (pad)
                {
                    // When disconnected nothing happens and cal stays false, so the caller sees
                    // Canceled rather than an error.
                    if (_driver.IsConnected())
                    {
                        Trace.WriteLineIf(Tracing.Enabled, "Calibration...", InstrumentId);
                        float? bTemp;
                        // A body temperature outside the configured limits, or no reading at all,
                        // stops calibration before any standard is requested.
                        if (!IsBodyTemperatureOkay(out bTemp))
                        {
                            OnFeedback(FeedbackStatus.Failure, string.Format("Body temperature ({0} °C) is not okay." + abrt, bTemp),
                                FeedbackOptions.OK, FeedbackChoice.Right);
                            return cal;
                        }
                        
                        // Only Right continues; Cancel or any other answer skips straight to the
                        // finally block with cal still false.
                        if (OnFeedback(FeedbackStatus.Prompt, "BLACK calibration standard should be placed according to procedure for COLOR calibration.",
                            FeedbackOptions.CancelContinue, FeedbackChoice.Right)==FeedbackChoice.Right)
                        {
                            OnFeedback(FeedbackStatus.Information, "BLACK calibration in progress....");
                            _driver.CalibrateSpectroBlack();
                            Configuration.Beep(true);

                            // Success is read back from the device's calibration info rather than
                            // taken from the call above.
                            if (_driver.GetCalibrationInfo().BlackCalibrated)
                            {
                                if (OnFeedback(FeedbackStatus.Prompt, "WHITE calibration standard should be placed according to procedure for COLOR calibration.",
                                    FeedbackOptions.CancelContinue, FeedbackChoice.Right)!=FeedbackChoice.Right)
                                {
                                    return cal;
                                }
                                // Pin calibration runs once the white standard is in place and
                                // before contact is confirmed, so the pins are calibrated on that
                                // standard.
                                OnFeedback(FeedbackStatus.Information, "PIN calibration in progress....");
                                _driver.CalibratePins();
                                Configuration.Beep(true);

                                // This polls every 200 ms while holding pad until the pins report
                                // contact; a Waiting answered other than Right cancels it.
                                while (!IsPanelContactOkay())
                                {
                                    if (OnFeedback(FeedbackStatus.Waiting) != FeedbackChoice.Right)
                                        return cal;
                                    Thread.Sleep(jiffy);
                                }

                                OnFeedback(FeedbackStatus.Information, "WHITE calibration in progress....");
                                _driver.CalibrateSpectroWhite();
                                Configuration.Beep(true);
                                // Failure here reports "White calibration failed" and leaves cal
                                // false.
                                if (_driver.GetCalibrationInfo().WhiteCalibrated)
                                {
                                    // Without Texture a good white calibration completes the job;
                                    // with it, a camera standard step must follow.
                                    if (Configuration.Texture)
                                    {
                                        // If the operator declines the camera step, cal stays
                                        // false and the camera failure message below is shown.
                                        if (OnFeedback(FeedbackStatus.Prompt, "CAMERA calibration standard should be placed according to procedure for CAMERA calibration.",
                                            FeedbackOptions.CancelContinue, FeedbackChoice.Right)==FeedbackChoice.Right)
                                        {
                                            while (!IsPanelContactOkay())
                                            {
                                                if (OnFeedback(FeedbackStatus.Waiting) != FeedbackChoice.Right)
                                                    return cal;
                                                Thread.Sleep(jiffy);
                                            }

                                            OnFeedback(FeedbackStatus.Information, "CAMERA calibration in progress....");
                                            cal = _driver.CalibrateCamera();
                                            Configuration.Beep(true);
                                            // The device's CameraCalibrated flag decides the
                                            // outcome of the camera step.
                                            cal = _driver.GetCalibrationInfo().CameraCalibrated;
                                        }
                                    }
                                    else
                                    {
                                        cal = true;
                                    }
                                    if (cal)
                                        OnFeedback(FeedbackStatus.Information, "Calibration successful.",
                                            FeedbackOptions.OK, FeedbackChoice.Right);
                                    else
                                        OnFeedback(FeedbackStatus.Failure, "Camera calibration failed." + abrt,
                                            FeedbackOptions.OK, FeedbackChoice.Right);
                                }
                                else
                                {
                                    OnFeedback(FeedbackStatus.Failure, "White calibration failed." + abrt,
                                        FeedbackOptions.OK, FeedbackChoice.Right);
                                }
                            }
                            else
                            {
                                OnFeedback(FeedbackStatus.Failure, "Black calibration failed." + abrt,
                                    FeedbackOptions.OK, FeedbackChoice.Right);
                            }
                        }
                    }
                }
            }
            finally
            {
                string message = "Calibration " + (cal ? "successful." : "canceled.");
                // With ConfirmFinish the closing event asks for OK; otherwise options are null and
                // OnFeedback traces it in the short form.
                OnFeedback(cal ? FeedbackStatus.Succeeded :
                    FeedbackStatus.Canceled, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : new FeedbackOptions?());
                Trace.WriteLineIf(Tracing.Enabled, message, InstrumentId);
            }

            return cal;
        }

        /// <summary>
        /// Gets the date and time of the instrument or null if the instrument is not connected.
        /// </summary>
        public DateTime? InstrumentTime
        {
            // Gives the device's own clock, not the host time, or null when disconnected; Measure
            // uses the device clock in the same way for its expiry check.
            get
            {
                DateTime? result = null;
                if (_driver.IsConnected())
                    result = _driver.GetInstrumentDateTime();
                return result;
            }
        }

        /// <summary>
        /// Gets the date and time before which the instrument must be calibrated again.
        /// </summary>
        public DateTime? NextCalibration
        {
            get
            {
                DateTime? result = null;
                if (_driver.IsConnected())
                {
                    // UseCalibrationAppSettings chooses between the calibration app's approval
                    // dates and the device calibration dates plus the configured interval.
                    result = Configuration.UseCalibrationAppSettings ? GetNextQCalCalibration() : GetNextInstrumentCalibration();
                    Trace.WriteLineIf(Tracing.Enabled, "Next calibration before: " + result, _instrumentId);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the date and time before which the instrument must be calibrated again according to the instrument calibration information.
        /// </summary>
        /// <param name="config">The configuration or null to use the current configuration.</param>
        /// <returns>The date and time or null if the instrument is not connected.</returns>
        public DateTime? GetNextInstrumentCalibration(AM6iConfiguration config = null)
        {
            // Example: white on day 10, camera on day 3, Texture on, interval 7 days: the earlier
            // date, day 3, plus 7 gives day 10. If any required flag is missing the bare date is
            // returned without the interval.
            DateTime? result = null;
            if (config == null)
                config = Configuration;

            if (_driver.IsConnected())
            {
                BYKmacCalibrationInfo info = _driver.GetCalibrationInfo();
                result = info.LastWhiteCalibrationDate;
                if (config.Texture && info.LastCameraCalibrationDate < result)
                    result = info.LastCameraCalibrationDate;

                // Black, white and pin calibration are always required; camera calibration only
                // when the configuration asks for Texture.
                if (result.HasValue && info.BlackCalibrated && info.WhiteCalibrated && info.PinsCalibrated
                    && (!config.Texture || info.CameraCalibrated))
                {
                    result = result + config.CalibrationInterval;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the date and time before which the instrument must be calibrated again according to the calibration app.
        /// </summary>
        /// <param name="config">The configuration or null to use the current configuration.</param>
        /// <returns>The date and time.</returns>
        public DateTime? GetNextQCalCalibration(AM6iConfiguration config = null)
        {
            // Measure calls this inside a try, so a driver failure here turns into its "could not
            // be retrieved" prompt. With Texture, the earlier of the spectro and camera approval
            // dates wins; a null spectro date stays null because a lifted comparison with null is
            // false.
            IQCalFlags flags = _driver.GetQCalFlags();
            DateTime? result = flags.SpectroApprovalDate;
            if ((config ?? Configuration).Texture && flags.CameraApprovalDate < result)
                result = flags.CameraApprovalDate;

            return result;
        }
        #endregion Spectrophotometer

        #region Instruments
        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public AM6iConfiguration Configuration { get; set; }
        /// <summary>
        /// The explicit interface setter accepts only an AM6iConfiguration; any other type, and
        /// null as well, throws NotSupportedException.
        /// </summary>
        ICanMeasureConfiguration ICanMeasure<AM6iMeasurement>.Configuration { get { return Configuration; } set { if (value is AM6iConfiguration) Configuration = value as AM6iConfiguration; else throw new NotSupportedException("The configuration of the AM6iMeasurement must be an AM6iConfiguration"); } }
        /// <summary>
        /// Read-only view of the same Configuration for the calibration interface.
        /// </summary>
        ICanCalibrateConfiguration ICanCalibrate.Configuration { get { return Configuration; } }

        /// <summary>
        /// Gets the device body temperature.
        /// </summary>
        /// <param name="t">The device body temperature.</param>
        /// <returns><code>true</code> if the device body temperature is within limits specified in the configuration</returns>
        public bool IsBodyTemperatureOkay(out float? t)
        {
            // A null reading, for example when disconnected, fails. Both limits are inclusive:
            // with limits 15 and 35, a reading of 35.0 passes and 35.1 fails.
            lock (pad)
            {
                t = GetBodyTemperature();
                Trace.WriteLineIf(Tracing.Enabled, "Body temperature check...", InstrumentId);

                bool okay = t.HasValue && Configuration.MinimumBodyTemperature <= t &&
                    t <= Configuration.MaximumBodyTemperature;
                Trace.WriteLineIf(Tracing.Enabled, "Body temperature " + (okay ? "okay." : "failed."), InstrumentId);

                return okay;
            }
        }

        /// <summary>
        /// Gets the surface temperature.
        /// </summary>
        /// <param name="t">The surface temperature.</param>
        /// <returns><code>true</code> if the surface temperature is within limits specified in the configuration</returns>
        public bool IsPanelTemperatureOkay(out float? t)
        {
            // Same rule as the body check, using the surface reading and the panel limits from the
            // configuration.
            lock (pad)
            {
                t = GetPanelTemperature();
                Trace.WriteLineIf(Tracing.Enabled, "Surface temperature check...", InstrumentId);
                
                bool okay = t.HasValue && Configuration.MinimumPanelTemperature <= t &&
                    t <= Configuration.MaximumPanelTemperature;
                Trace.WriteLineIf(Tracing.Enabled, "Surface temperature " + (okay ? "okay." : "failed."), InstrumentId);
                
                return okay;
            }
        }

        /// <summary>
        /// Gets a value indicating whether pins are all pressed in and there is good contact with the surface?
        /// </summary>
        /// <returns><code>true</code> if the check was a succes..</returns>
        public bool IsPanelContactOkay()
        {
            // A single read of the pin status with no timing; WaitForContact repeats this read to
            // require a steady state.
            lock (pad)
            {
                Trace.WriteLineIf(Tracing.Enabled, "Surface contact check...", InstrumentId);
                bool okay = _driver.GetPinCheckStatus();
                Trace.WriteLineIf(Tracing.Enabled, "Surface contact " + (okay ? "okay." : "failed."), InstrumentId);
                return okay;
            }
        }
        #endregion Instruments

        #region Measurement
        /// <summary>
        /// Creates an AM6i Measurement from values
        /// </summary>
        /// <param name="name">The measurement name.</param>
        /// <param name="instrumentID">The instrument identifier.</param>
        /// <param name="calibrated">Did the instrument provide the measurement while calibrated?</param>
        /// <param name="curves">The geometries.</param>
        /// <param name="texture">The texture.</param>
        /// <param name="rawTextureData">The raw texture data</param>
        /// <param name="imagesPath">The images storage path</param>
        /// <param name="imageDiffuse8">The diffuse 8 image filename.</param>
        /// <param name="image15">The 15° image filename.</param>
        /// <param name="image45">The 45° image filename.</param>
        /// <param name="image75">The 75° image filename.</param>
        /// <param name="gloss">The gloss.</param>
        /// <param name="info">The instrument info.</param>
        /// <param name="creator">The creator on the machine on which this was created.</param>
        /// <param name="created">The date and time this was created.</param>
        /// <returns>A measurement object.</returns>
        public static AM6iMeasurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> curves, 
            BYKmacTexture texture, TextureData rawTextureData = null, string imagesPath = null, string imageDiffuse8 = null,
            string image15 = null, string image45 = null, string image75 = null, GeometriesBase<float> gloss = null,
            InstrumentInfo info = null, string creator = null, DateTime? created = null)
        {
            // Copies the four camera geometries of the TextureData into the driver's flat
            // BYKmacTextureData field by field, looking each up by its CameraGeometry key. Without
            // raw data the measurement gets null instead.
            BYKmacTextureData rawTextureData2 = null;
            if (rawTextureData != null)
            {
                rawTextureData2 = new BYKmacTextureData()
                {
                    TextureAlgorithmVersion = rawTextureData.TextureAlgorithmVersion,
                    TextureConstants = rawTextureData.TextureConstants,
                    TextureCameraData15 = new BYKCameraData()
                    {
                        CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo15].CameraExposure,
                        DarkValue = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo15].DarkValue,
                        Histogram = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo15].Histogram,
                        HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo15].HistogramMin,
                        HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo15].HistogramMax,
                        ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo15].ViupCorrected,
                        ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo15].ViupRaw
                    },
                    TextureCameraData45 = new BYKCameraData()
                    {
                        CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo45].CameraExposure,
                        DarkValue = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo45].DarkValue,
                        Histogram = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo45].Histogram,
                        HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo45].HistogramMin,
                        HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo45].HistogramMax,
                        ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo45].ViupCorrected,
                        ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo45].ViupRaw
                    },
                    TextureCameraData75 = new BYKCameraData()
                    {
                        CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo75].CameraExposure,
                        DarkValue = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo75].DarkValue,
                        Histogram = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo75].Histogram,
                        HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo75].HistogramMin,
                        HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo75].HistogramMax,
                        ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo75].ViupCorrected,
                        ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.CameraGeo75].ViupRaw
                    },
                    TextureCameraDataDiff = new BYKCameraData()
                    {
                        CameraExposure = rawTextureData.TextureCameraData[CameraGeometry.CameraGeoDiff].CameraExposure,
                        DarkValue = rawTextureData.TextureCameraData[CameraGeometry.CameraGeoDiff].DarkValue,
                        Histogram = rawTextureData.TextureCameraData[CameraGeometry.CameraGeoDiff].Histogram,
                        HistogramMin = rawTextureData.TextureCameraData[CameraGeometry.CameraGeoDiff].HistogramMin,
                        HistogramMax = rawTextureData.TextureCameraData[CameraGeometry.CameraGeoDiff].HistogramMax,
                        ViupCorrected = rawTextureData.TextureCameraData[CameraGeometry.CameraGeoDiff].ViupCorrected,
                        ViupRaw = rawTextureData.TextureCameraData[CameraGeometry.CameraGeoDiff].ViupRaw
                    }
                };
            }
            // curves must hold all six AM6iFactory geometry keys, which are repacked in fixed
            // order. Each texture value is cast to float, or is null when texture is null; gloss,
            // info, creator and created pass through unchanged.
            return new AM6iMeasurement(name, instrumentID, calibrated, AM6iFactory.Create(curves[AM6iFactory.GeoMin15], curves[AM6iFactory.GeoPlus15],
                    curves[AM6iFactory.Geo25], curves[AM6iFactory.Geo45], curves[AM6iFactory.Geo75], curves[AM6iFactory.Geo110]),
                    texture == null ? new float?() : (float)texture.DiffuseCoarseness,
                    texture == null ? new float?() : (float)texture.Coarseness,
                    texture == null ? new float?() : (float)texture.Glints25,
                    texture == null ? new float?() : (float)texture.Glints45,
                    texture == null ? new float?() : (float)texture.Glints75,
                    imagesPath, imageDiffuse8, image15, image45, image75, rawTextureData2, gloss, info, creator, created);
        }

        /// <summary>
        /// Measures using the instrument.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// The measurement
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        /// <exception cref="System.NullReferenceException">The device driver object is null.</exception>
        public IMeasurementResult<AM6iMeasurement> Measure(string name)
        {
            // Set only in the inner finally once a completed result exists; the outer finally
            // turns it into the Succeeded or Canceled event.
            bool measured = false;

            OnFeedback(FeedbackStatus.Started, "Measurement");
            try
            {
                OnFeedback(FeedbackStatus.Information, "Checking configuration...");
                Trace.WriteLineIf(Tracing.Enabled, string.Format("Measurement started for '{0}' on {1}", name, _instrumentId));

                string abrt = Environment.NewLine + Environment.NewLine + "Measurement canceled.";
                // Defaults follow: an Average below 1 becomes 1 and Attempts is raised to at least
                // Average, so Average 3 with Attempts 2 still allows three passes.
                AM6iConfiguration c = (AM6iConfiguration)Configuration.Copy();
                // IgnoreCalibration lets the measurement run without the expiry check; it is also
                // set later if the calibration data cannot be read and the operator chooses to go
                // on.
                bool forceMeasurement = c.IgnoreCalibration;
                if (c.Average <= 0) // apply defaults
                    c.Average = 1;
                if (c.Attempts < c.Average) // apply defaults
                    c.Attempts = c.Average;

                lock (pad)
                {
                    try
                    {
                        // -- determine calibration requirements
                        DateTime now = _driver.GetInstrumentDateTime();
                        DateTime? mustCalibrateBefore = null;
                        bool calibrated = false;
                        try
                        {
                            // calibrated is true only when the expiry lies after the device time;
                            // a forced run leaves it false, so those readings are stored as
                            // uncalibrated.
                            mustCalibrateBefore = c.UseCalibrationAppSettings ? GetNextQCalCalibration(c) : GetNextInstrumentCalibration(c);
                            if (!forceMeasurement)
                                calibrated = mustCalibrateBefore.HasValue && mustCalibrateBefore.Value > now;
                        }
                        catch (Exception cex)
                        {
                            Trace.WriteLineIf(Tracing.Enabled, "Error during calibration check:" + Environment.NewLine + cex.Message);
                            // The default answer is Cancel; anything but Right returns null, while
                            // Right forces the run uncalibrated.
                            if (OnFeedback(FeedbackStatus.Prompt,
                                (c.UseCalibrationAppSettings ? "Calibration App" : "Instrument") + " calibration information could not be retrieved." +
                                    Environment.NewLine + Environment.NewLine + "Click OK to continue un-calibrated or Cancel to stop the measurement.",
                                FeedbackOptions.CancelContinue, FeedbackChoice.Cancel) != FeedbackChoice.Right)
                            {
                                return null;
                            }
                            forceMeasurement = true;
                        }

                        // The prompt repeats until the device reports pin control enabled; any
                        // answer other than Right cancels the measurement.
                        bool pinCheckIsActive = _driver.GetInstrumentSettings().PincontrolEnabled;

                        while (!pinCheckIsActive)
                        {
                            if (OnFeedback(FeedbackStatus.Prompt, "PinCheck on device was not enabled, it should be enabled to continue.\nPlease change this setting on the device and press OK to continue and Cancel to go back.",
                                FeedbackOptions.CancelContinue, FeedbackChoice.Cancel) == FeedbackChoice.Right)
                            {
                                pinCheckIsActive = _driver.GetInstrumentSettings().PincontrolEnabled;
                            }
                            else
                            {
                                return null;
                            }
                        }

                        Trace.WriteLineIf(Tracing.Enabled, "Checking surface and device body status...", InstrumentId);

                        // Skipped when forced or calibrated; otherwise only an explicit Cancel
                        // stops, so any other answer carries on with readings marked uncalibrated.
                        if (!(forceMeasurement || calibrated) && OnFeedback(FeedbackStatus.Prompt,
                            BuildMessageContent(null, "The device calibration is no longer valid.", "Click OK to continue or Cancel to stop the measurement."),
                            FeedbackOptions.CancelContinue, FeedbackChoice.Cancel) == FeedbackChoice.Cancel)
                            return null;

                        // Without Pictures the configured ImageVault text is kept unchanged and
                        // passed to every measurement as its images path.
                        string imageVault = c.ImageVault;
                        // CreateImageDirectory can throw for an empty ImageVault, which the outer
                        // catch reports as an error. When the operator chooses Ignore it returns
                        // null and turns c.Pictures off; on Abort it returns null and the
                        // measurement is canceled.
                        if (c.Pictures)
                            imageVault = CreateImageDirectory(c, Model, InstrumentId);
                        if (c.Pictures && imageVault == null)
                            return null;

                        // Joins every DriverVersions pair as "key version" separated by ';', for
                        // example "Boot 1.2;FPGA 3.0"; the null seed keeps a separator off the
                        // front.
                        string provider = DriverVersions.Aggregate<KeyValuePair<string, Version>, string>(null, (string current, KeyValuePair<string, Version> v) => 
                            (current == null ? string.Empty : current + ";") + v.Key + " " + v.Value); 

                        // -- perform measurements
                        int c1 = 1;
                        // c2 counts passes against Attempts while c1 is the 1-based slot in
                        // Originals being filled; a temperature retry uses up a pass without
                        // moving c1.
                        int c2 = 0;
                        // False for the first reading and after a temperature Retry, so
                        // PotitionAndMeasure asks the operator to move the device only between
                        // distinct readings.
                        bool lift = false;
                        // Becomes true once the last slot has been filled and then stays true,
                        // marking every later pass as the re-measurement of an outlier.
                        bool average = false;
                        // Tells the inner finally whether to keep the result: true after an
                        // accepted average, false while an outlier retake is still pending.
                        bool reset = false;
                        // Sized by c.Average, so Originals and, with Pictures, the picture slots
                        // match the number of readings to average.
                        AM6iMeasurementResult result = new AM6iMeasurementResult(c);
                        try
                        {
                            // -- perform body temperature check if requested
                            float? bTemp;
                            // Read once before the loop; with IgnoreBodyTemperature the value is
                            // still recorded in every InstrumentInfo but never stops the run.
                            if (!IsBodyTemperatureOkay(out bTemp) && !c.IgnoreBodyTemperature)
                            {
                                OnFeedback(FeedbackStatus.Failure, string.Format("The device body temperature ({0} °C) is not okay." + abrt, bTemp),
                                    FeedbackOptions.OK, FeedbackChoice.Right);

                                return null;
                            }

                            // The surface temperature is read again only until one check passes;
                            // after that the cached value is reused for all later readings of the
                            // run.
                            float? pTemp = null;
                            float pTempValue = float.NaN;
                            bool pTempOkay = false;
                            // Example: Average 3, Attempts 5, no outliers: passes fill slots 1 to
                            // 3 and the loop breaks after the average, leaving two passes unused.
                            // With outlier removal each extra pass retakes one slot, so at most
                            // Attempts minus Average retakes fit.
                            while (c2++ < c.Attempts)
                            {
                                // The Interval pause is skipped only while slot 1 is taken for the
                                // first time, a temperature retry of it included; every later pass
                                // and every outlier retake waits.
                                if (c.Interval.Ticks > 0 && (average || c1 != 1)) // wait interval before taking next measurement
                                    Thread.Sleep(c.Interval);

                                // -- position the device and measure
                                if (!PotitionAndMeasure(c1, average, c, lift))
                                    return null;

                                // -- take measurement and retrieve measurement data
                                OnFeedback(FeedbackStatus.Information, "Retrieving measurement color data...");
                                // The driver returns reflectance arrays keyed by GeometryCode;
                                // each of the six is wrapped with the default gloss correction and
                                // the factory range. A missing key throws and ends in the error
                                // report of the outer catch.
                                Dictionary<GeometryCode, double[]> geosVTS0 = _driver.GetMeasurementSpectro();
                                GeometriesBase<R> geometries = new Geometries<R>(6)
                                {
                                    {AM6iFactory.GeoMin15, new R(R.DefaultGlossCorrection, AM6iFactory.Range, geosVTS0[GeometryCode.CalibrationGeoMin15])},
                                    {AM6iFactory.GeoPlus15, new R(R.DefaultGlossCorrection, AM6iFactory.Range, geosVTS0[GeometryCode.CalibrationGeoPlus15])},
                                    {AM6iFactory.Geo25, new R(R.DefaultGlossCorrection, AM6iFactory.Range, geosVTS0[GeometryCode.CalibrationGeo25])},
                                    {AM6iFactory.Geo45, new R(R.DefaultGlossCorrection, AM6iFactory.Range, geosVTS0[GeometryCode.CalibrationGeo45])},
                                    {AM6iFactory.Geo75, new R(R.DefaultGlossCorrection, AM6iFactory.Range, geosVTS0[GeometryCode.CalibrationGeo75])},
                                    {AM6iFactory.Geo110, new R(R.DefaultGlossCorrection, AM6iFactory.Range, geosVTS0[GeometryCode.CalibrationGeo110])}
                                };

                                // Texture values are read only when configured; raw texture data
                                // below needs both Texture and RawTextureData.
                                BYKmacTexture textureData = c.Texture ? _driver.GetAKZOTextureValues() : null;
                                TextureData rawTexture = null;

                                if (c.Texture && c.RawTextureData)
                                {
                                    OnFeedback(FeedbackStatus.Information, "Retrieving raw texture data...");
                                    rawTexture = _driver.GetTextureData();
                                    OnFeedback(FeedbackStatus.Information, "Retrieving raw texture data...OK!");
                                }
                                if(!pTempOkay || !pTemp.HasValue)
                                {
                                    pTempOkay = IsPanelTemperatureOkay(out pTemp) || c.IgnorePanelTemperature;
                                    pTempValue = pTemp.GetValueOrDefault(float.NaN);
                                }
                                if (!pTempOkay)
                                {   // panel temperature not okay
                                    // Before the last pass the prompt offers Abort, Retry and
                                    // Ignore with Retry as default; on the last pass only Cancel
                                    // or Continue, since c2 has reached Attempts and a retry would
                                    // have no pass left.
                                    FeedbackChoice response = c2 < c.Attempts ? OnFeedback(FeedbackStatus.Prompt,
                                        string.Format("Surface temperature ({0} °C) is not okay!", pTempValue), FeedbackOptions.AbortRetryIgnore, FeedbackChoice.Retry) :
                                        OnFeedback(FeedbackStatus.Prompt, string.Format("Surface temperature ({0} °C) is not okay!" + Environment.NewLine + Environment.NewLine +
                                            "No attempts left so press OK to ignore or Cancel to abort the measurement.", pTempValue), FeedbackOptions.CancelContinue, FeedbackChoice.Right);
                                    // Retry discards this reading without storing it and loops
                                    // with lift false; pTempOkay is still false, so the
                                    // temperature is read again next pass. Right or Ignore keep
                                    // the reading.
                                    switch (response)
                                    {
                                        case FeedbackChoice.Right:
                                        case FeedbackChoice.Ignore: // continue with result
                                            break;
                                        case FeedbackChoice.Retry: // continue and force measurement again
                                            lift = false;
                                            continue;
                                        default: // cancel all measurements
                                            return null;
                                    }
                                }
                                string imageDiffuse8 = null;
                                string image15 = null;
                                string image45 = null;
                                string image75 = null;

                                // Used as a retry loop: break after the four pictures, another
                                // round after an exception answered with Retry, and exit after
                                // Ignore because c.Pictures then becomes false.
                                while (c.Pictures)
                                {
                                    // Names depend on the device time now and the slot c1, so a
                                    // retaken slot gets the same four names as before.
                                    imageDiffuse8 = GetImageFileName(name, now, c1, "Dif", c.ImageDiffFormat);
                                    image15 = GetImageFileName(name, now, c1, "A15", c.ImageA15Format);
                                    image45 = GetImageFileName(name, now, c1, "A45", c.ImageA45Format);
                                    image75 = GetImageFileName(name, now, c1, "A75", c.ImageA75Format);

                                    Trace.WriteLineIf(Tracing.Enabled, "Obtaining images from the device...", InstrumentId);
                                    // Any bitmaps already held for this slot, from an earlier pass
                                    // or an outlier retake, go to PictureSupport.Dispose before
                                    // new ones are added.
                                    Dictionary<string, Bitmap> storedImages = result.Pictures[c1 - 1];
                                    PictureSupport.Dispose(storedImages);
                                    try
                                    {
                                        // Each picture is taken only when its information event is
                                        // answered Right; any other answer on the 75° step cancels
                                        // the whole measurement, while on the first three steps it
                                        // just skips that picture.
                                        if (OnFeedback(FeedbackStatus.Information, string.Format("Taking picture for measurement {0} angle diffuse.", c1)) == FeedbackChoice.Right)
                                            storedImages.Add(imageDiffuse8, TakePicture(CameraGeometry.CameraGeoDiff, calibrated));
                                        if (OnFeedback(FeedbackStatus.Information, string.Format("Taking picture for measurement {0} angle 15°.", c1)) == FeedbackChoice.Right)
                                            storedImages.Add(image15, TakePicture(CameraGeometry.CameraGeo15, calibrated));
                                        if (OnFeedback(FeedbackStatus.Information, string.Format("Taking picture for measurement {0} angle 45°.", c1)) == FeedbackChoice.Right)
                                            storedImages.Add(image45, TakePicture(CameraGeometry.CameraGeo45, calibrated));
                                        if (OnFeedback(FeedbackStatus.Information, string.Format("Taking picture for measurement {0} angle 75°.", c1)) == FeedbackChoice.Right)
                                            storedImages.Add(image75, TakePicture(CameraGeometry.CameraGeo75, calibrated));
                                        else
                                            return null;

                                        break;
                                    }
                                    catch (Exception iex)
                                    {
                                        // Reached for exceptions from TakePicture and from Add,
                                        // which throws for a file name key already present in the
                                        // dictionary.
                                        string message = BuildMessageContent(iex, "Images could not be obtained from the device.", "Ignore to skip storage of the images.");
                                        FeedbackChoice response = OnFeedback(FeedbackStatus.Prompt, message, FeedbackOptions.AbortRetryIgnore, FeedbackChoice.Retry);
                                        if (response != FeedbackChoice.Retry)
                                        {
                                            if (response == FeedbackChoice.Ignore)
                                                c.Pictures = false; // do not attempt to take picture again but continue with other data
                                            else
                                                return null;
                                        }
                                    }
                                }
                                // One beep per stored reading, on the working copy of the
                                // configuration.
                                c.Beep(true);

                                // -- convert measurement data and create the measurements
                                InstrumentInfo info = new InstrumentInfo(provider, now, 
                                    c.UseCalibrationAppSettings ? null : LastCalibrated,
                                    mustCalibrateBefore, bTemp, pTempValue, true);

                                // With a single reading the plain name is kept; otherwise
                                // GetMeasurementName applies OriginalNaming, for example "Panel#2"
                                // with the default pattern.
                                result.Originals[c1 - 1] = CreateMeasurement(c.Average == 1 ? name : GetMeasurementName(name, c1, c.OriginalNaming), InstrumentId, calibrated,
                                    geometries, textureData, rawTexture, imageVault, imageDiffuse8, image15, image45, image75, null, info);
                                Trace.WriteLineIf(Tracing.Enabled, string.Format("Measurement completed for {0} on AM6i {1} for rotation {2}", name, _instrumentId, c1));
                                // The assignment inside the condition latches average when slot
                                // Average is filled; from then on every pass recomputes the
                                // average.
                                if (average || (average = c1 == c.Average))
                                {
                                    result.UpdateAverage(name, c);
                                    reset = true;
                                    // With one reading, or outlier removal switched off, the first
                                    // average ends the loop.
                                    if (c.Average == 1 || !c.RemoveOutliers)
                                        break;
                                    
                                    // Returns a 0-based index, or -1 when no reading is an
                                    // outlier, which accepts the result.
                                    int iOut = result.FindLargestOutlier(c);
                                    if (iOut < 0)
                                        break;

                                    reset = false; 
                                    // The next pass retakes that slot: index 1 means slot 2. reset
                                    // goes false so the result is only kept if a later average
                                    // finds no outlier or the operator accepts it.
                                    c1 = iOut + 1; 
                                }
                                else
                                {
                                    c1++;
                                }
                                // Every reading after the first asks the operator to move the
                                // device before measuring again.
                                lift = true;
                            }

                            // Reached when attempts ran out while an outlier retake was pending;
                            // only Yes keeps the result, and the default answer is No.
                            if (average && !reset && OnFeedback(FeedbackStatus.Prompt, "Ran out of attempts to correct outliers. Accept result?",
                                FeedbackOptions.YesNo, FeedbackChoice.No) != FeedbackChoice.Yes)
                            {
                                return null;
                            }

                            if (c.Pictures)
                            {
                                OnFeedback(FeedbackStatus.Information, string.Format("Saving images to {0}", imageVault));
                                // Hands all slot pictures to PictureSupport.Commit with the
                                // picture storage of the average.
                                PictureSupport.Commit(result.Average.PictureStorage, result.Pictures);
                            }

                            // Reaching this point marks the result to be kept by the finally
                            // block.
                            reset = true;
                        }
                        finally
                        {
                            // Early returns inside the loop leave reset false, so their bitmaps
                            // and originals are released here and the result becomes null.
                            if (!reset)
                            {
                                result.Dispose(); result = null;
                            }
                            else
                            {   // measurement completed successfully
                                if (result != null && result.Average != null)
                                {
                                    // Tags the average and, when originals are kept, each outlying
                                    // original with one shared "Outlier" tag.
                                    result.TagOutliers(c);

                                    // Without Originals only the average survives in the returned
                                    // result.
                                    if (!c.Originals)
                                        result.ClearOriginals();

                                    string message = string.Format("Measurement completed for {0} on AM6i {1}", name, _instrumentId);
                                    OnFeedback(FeedbackStatus.Information, message);
                                    Trace.WriteLineIf(Tracing.Enabled, message);
                                    measured = true;
                                }
                            }
                        }

                        // The finally block has already run, so this returns null when the result
                        // was discarded.
                        return result;
                    }
                    catch (Exception mex)
                    {
                        // Any exception, including the ArgumentNullException for a blank
                        // ImageVault, becomes an Error event carrying the exception, and the
                        // method then returns null.
                        OnFeedback(FeedbackStatus.Error, BuildMessageContent(mex, "Measurement canceled due an error: "),
                            FeedbackOptions.OK, FeedbackChoice.Right, mex);
                    }
                }
                return null;
            }
            finally
            {
                string message = "Measurement " + (measured ? "successful." : "canceled.");
                OnFeedback(measured ? FeedbackStatus.Succeeded :
                    FeedbackStatus.Canceled, message, Configuration.ConfirmFinish ? FeedbackOptions.OK : new FeedbackOptions?());
                Trace.WriteLineIf(Tracing.Enabled, message, InstrumentId);
            }
        }

        /// <summary>
        /// Fills {BATCH}, {INSTRUMENTID} and {DATE} in ImageVault, then appends the model, the
        /// serial and a yyyyMMdd folder for today. With ImageVault "D:\img\{BATCH}", batch B7 and
        /// serial 123 the result is D:\img\B7, then the model folder, 123 and the date folder.
        /// </summary>
        private string CreateImageDirectory(AM6iConfiguration config, string instrumentName, string instrumentSerialNr)
        {
            if (!IsImageVaultDirectoryValid(config, config.ImageVault))
                return null;

            // {DATE} uses the current culture's short date, while the folder appended next uses
            // invariant yyyyMMdd.
            string to = config.ImageVault.Replace("{BATCH}", config.Batch).Replace("{INSTRUMENTID}", instrumentSerialNr).Replace("{DATE}", DateTime.Today.ToShortDateString());
            string tof = Path.Combine(to, instrumentName, instrumentSerialNr, DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            // CreateDirectory also creates every missing parent folder.
            if (!Directory.Exists(tof))
                Directory.CreateDirectory(tof);
            return tof;
        }

        /// <summary>
        /// Replaces each character listed by Path.GetInvalidFileNameChars, path separators
        /// included, with validChar, so "A/B" becomes "A_B"; braces and '#' stay, which keeps the
        /// placeholders intact.
        /// </summary>
        private static string ValidateFilename(string filename, char validChar)
        {
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                if (filename.Contains(invalidChar))
                    filename = filename.Replace(invalidChar, validChar);
            }

            return filename;
        }

        /// <summary>
        /// Joins the custom messages with blank lines and ends them with two line breaks; with an
        /// exception it adds "Exception:" and the inner exception's message when there is one, else
        /// the exception's own. ("A", "B") gives A, a blank line, B, a blank line.
        /// </summary>
        private static string BuildMessageContent(Exception exception = null, params string[] customMessages)
        {
            StringBuilder content = new StringBuilder();
            content.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, customMessages));
            content.Append(Environment.NewLine);

            if (exception != null)
            {
                content.AppendFormat("Exception: {0}", Environment.NewLine);
                content.AppendLine(exception.InnerException != null ? exception.InnerException.Message : exception.Message);
            }
            return content.ToString();
        }

        private bool IsImageVaultDirectoryValid(AM6iConfiguration config, string imageVault)
        {
            bool retVal = true;
            // Built once and shown unchanged on every retry; the path appears as its own paragraph
            // between the two sentences.
            string message = BuildMessageContent(null, "Image storage location does not exist, it is empty or invalid.",
                imageVault, "Retry to create directory, Ignore to skip saving images or Abort to Cancel.");

            // A blank path throws instead of prompting; Measure's outer catch reports it as an
            // error and the measurement returns null.
            if (string.IsNullOrWhiteSpace(imageVault))
                throw new ArgumentNullException("ImageVault", "ImageVault is invalid or empty so saving the pictures is not possible. Enter a valid path for ImageVault and try again or set the Pictures" +
                                                                                " to False to skip taking pictures.");

            // Ignore ends the loop by turning Pictures off on the given configuration, any other
            // answer but Retry ends it with false. A failure of CreateDirectory on Retry
            // propagates to the caller.
            while (config.Pictures && (string.IsNullOrWhiteSpace(Path.GetPathRoot(imageVault)) ||
                                       !Directory.Exists(imageVault.TrimEnd(Path.DirectorySeparatorChar))))
            {
                switch (OnFeedback(FeedbackStatus.Prompt, message, FeedbackOptions.AbortRetryIgnore, FeedbackChoice.Retry))
                {
                    case FeedbackChoice.Retry:
                        try
                        {
                            Directory.CreateDirectory(imageVault);
                            retVal = true;
                        }
                        catch
                        {
                            throw;
                        }
                        break;
                    case FeedbackChoice.Ignore:
                        config.Pictures = false;
                        retVal = false;
                        break;
                    default:
                        return false;
                }
            }

            // True when the folder existed from the start or was created on Retry; false after
            // Ignore.
            return retVal;
        }

        /// <summary>
        /// Stamps the driver's bitmap with EXIF text tags: program name and version, the host time,
        /// the connection serial with version info, Environment.UserName and a calibration note.
        /// One timestamp string serves both date tags, so they always match.
        /// </summary>
        private Bitmap TakePicture(CameraGeometry geometry, bool configuredCalibration)
        {
            Bitmap bmp = _driver.TakeImageForGeometry(geometry);
            // GetEntryAssembly can be null when the code is hosted from unmanaged code, so the
            // executing assembly is the fallback.
            AssemblyName me = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            PropertyItem pi = ExifPropertyEditor.CreatePropertyItem(0x131, me.Name + " " + me.Version); // 'Software'
            bmp.SetPropertyItem(pi);

            // Invariant culture formats as "MM/dd/yyyy HH:mm:ss".
            string now = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            pi = ExifPropertyEditor.CreatePropertyItem(0x0132, now); //  'Date Time'
            bmp.SetPropertyItem(pi);

            pi = ExifPropertyEditor.CreatePropertyItem(0x8298, "Color Research"); // Copyright
            bmp.SetPropertyItem(pi);

            BYKmacVersionInfo vinfo = _driver.GetVersionInfo();
            string serial = _driver.CurrentConnection.SerialNumber + " " + vinfo.ToFormattedString();
            pi = ExifPropertyEditor.CreatePropertyItem(0x0110, serial); // model
            bmp.SetPropertyItem(pi);

            pi = ExifPropertyEditor.CreatePropertyItem(0x013B, Environment.UserName); // Artist
            bmp.SetPropertyItem(pi);

            BYKmacCalibrationInfo cal = _driver.GetCalibrationInfo();
            bool cams = cal.CameraCalibrated;
            bool spectro = cal.WhiteCalibrated && cal.BlackCalibrated;
            // Convert.ToByte turns each flag into 1 or 0, so a device calibrated for both camera
            // and black/white in a run not counted as calibrated gives "Calibration: camera1,
            // b&w1, configured 0".
            string calibration = "Calibration: camera" + Convert.ToByte(cams) + ", b&w" + Convert.ToByte(spectro) + ", configured " + Convert.ToByte(configuredCalibration);
            pi = ExifPropertyEditor.CreatePropertyItem(0x9286, calibration); // UserComment
            bmp.SetPropertyItem(pi);

            pi = ExifPropertyEditor.CreatePropertyItem(0x9003, now); // DateTimeOriginal
            bmp.SetPropertyItem(pi);
            return bmp;
        }

        /// <summary>
        /// Guides the operator into position, then triggers the reading. Returns false whenever a
        /// prompt is answered other than Right, an error is answered other than Retry, or a wait is
        /// cancelled.
        /// </summary>
        private bool PotitionAndMeasure(int number, bool remeasure, AM6iConfiguration config, bool lift)
        {
            // jiffy is the poll step, minimum how long pin contact must hold, tolerance how long a
            // release must hold to count as a lift, and forever an effectively unbounded wait.
            TimeSpan jiffy = TimeSpan.FromMilliseconds(10);
            TimeSpan minimum = TimeSpan.FromMilliseconds(750);
            TimeSpan tolerance = TimeSpan.FromMilliseconds(20);
            TimeSpan forever = TimeSpan.FromDays(10000);
            // A zero or negative LiftTimeout means waiting for the lift until it happens or the
            // operator cancels.
            bool bounded = config.LiftTimeout.Ticks > 0;
            TimeSpan liftTimeout = config.LiftTimeout;
            string suffix = " for " + (remeasure ? "re-measuring " : "") + "measurement #" + number + ".";

            // The device is asked to move only when the caller asks for it, that is after the
            // first reading, and Rotation is configured.
            lift = lift && config.Rotation;
            if (lift)
            {   // -- request the user to lift the positioner
                string message = "Please move and rotate the device or surface" + suffix;
                if (OnFeedback(FeedbackStatus.Information, message) != FeedbackChoice.Right)
                    return false;

                bool? contact;
                // Unbounded, this repeats until the pins stay released for 20 ms; bounded, one
                // wait of up to LiftTimeout is made and the code moves on even if no lift was
                // seen.
                do
                {
                    contact = WaitForContact(tolerance, jiffy, bounded ? liftTimeout : forever, false);
                    if (!contact.HasValue)
                        return false;
                } while (!contact.Value && !bounded);
            }

            // Repeats only after a driver command or IO error answered with Retry; every other
            // path returns.
            while (true)
            {
                try
                {
                    // Lasts about 750 ms when contact holds from the start and about 760 ms at
                    // most; the answer is the pin state of the last poll.
                    bool? contact = WaitForContact(minimum, jiffy, minimum + jiffy, true);
                    if (!contact.HasValue)
                        return false;

                    if (!contact.Value)
                    {   // -- request the user to make contact again

                        if (OnFeedback(FeedbackStatus.Information, lift ? "Please bring the device in contact with the surface again" + suffix :
                            BuildMessageContent(null, "The device is not in good contact with the surface being measured" + suffix, "Please ensure the pins are fully pressed.")) != FeedbackChoice.Right)
                        {
                            return false;
                        }
                        // Cleared so that a later failed contact shows the pins message instead of
                        // the lift message.
                        lift = false;

                        do
                        {
                            // Waits without limit until contact has held for 750 ms, or the
                            // operator cancels.
                            contact = WaitForContact(minimum, jiffy, forever, true);
                            if (!contact.HasValue)
                                return false;
                        } while (!contact.Value);
                    }

                    // Example: the second of three readings shows "Measurement 2 of 3"; a retake
                    // shows "Re-measuring measurement #2.".
                    if (OnFeedback(FeedbackStatus.Information, remeasure ? "Re-measuring measurement #" + number + "." : string.Format("Measurement {0} of {1}", number, config.Average)) != FeedbackChoice.Right)
                        return false;

                    // Texture switches between the combined colour and texture reading and the
                    // colour-only reading.
                    if(config.Texture)
                        _driver.TakeMeasurementColorAndTexture();
                    else
                        _driver.TakeMeasurementColor();
                    
                    return true; // done
                }
                catch (BYKmacCommandExecutionException cex)
                {
                    if (OnFeedback(FeedbackStatus.Error, BuildMessageContent(cex, "Error during measurement:"),
                            FeedbackOptions.RetryCancel, FeedbackChoice.Retry, cex) != FeedbackChoice.Retry)
                        return false;
                }
                catch (IOException ioex)
                {
                    if (OnFeedback(FeedbackStatus.Error, BuildMessageContent(ioex, "Error during measurement:"),
                            FeedbackOptions.RetryCancel, FeedbackChoice.Retry, ioex) != FeedbackChoice.Retry)
                        return false;
                }
            }
        }

        /// <summary>
        /// Polls the pin status every jiffy until it has matched contact for minimum without a
        /// break, or maximum has passed overall. Returns null when a Waiting event is not answered
        /// Right, else whether the last poll matched.
        /// </summary>
        private bool? WaitForContact(TimeSpan minimum, TimeSpan jiffy, TimeSpan maximum, bool contact)
        {
            Trace.WriteLineIf(Tracing.Enabled, "Waiting for " + (contact ? "surface contact" : "lift") + "...", InstrumentId);

            bool spot;
            Stopwatch swSpot = Stopwatch.StartNew();
            // Restarted on every poll that disagrees, so it measures how long the wanted state has
            // held; with minimum 20 ms and jiffy 10 ms a lift needs about two or three matching
            // polls in a row.
            Stopwatch swWipError = Stopwatch.StartNew();
            do
            {   // -- check for cancel
                // A Waiting event goes out on every poll, letting the handler cancel the wait.
                if (OnFeedback(FeedbackStatus.Waiting) != FeedbackChoice.Right)
                    return null;

                // -- check the spot for validity
                lock (pad)
                {
                    // The lock covers only the status read; callers that already hold pad, as
                    // Measure does, keep it across the sleep.
                    spot = _driver.GetPinCheckStatus();
                }
                if (spot != contact)
                    swWipError.Restart();
                
                Thread.Sleep(jiffy);
            }
            while (swWipError.Elapsed < minimum && swSpot.Elapsed < maximum);

            Trace.WriteLineIf(Tracing.Enabled, "Surface contact check " + (spot == contact ? "okay." : "not met."), InstrumentId);
            return spot == contact;
        }

        /// <summary>
        /// The default pattern is "{NAME}#{ROT}", so name "P1" and rotation 2 give "P1#2"; a custom
        /// pattern is trimmed and may leave either token out.
        /// </summary>
        private static string GetMeasurementName(string name, int rotation, string format)
        {
            format = string.IsNullOrWhiteSpace(format) ? "{NAME}#{ROT}" : format.Trim();
            return format.Replace("{NAME}", name).Replace("{ROT}", rotation.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// With the default pattern, name "P1", slot 2 and type "A15" the result is "P1#2_" plus
        /// yyyyMMdd and HHmmss of time plus "_A15.png".
        /// </summary>
        private static string GetImageFileName(string name, DateTime time, int rotation, string type, string format)
        {
            format = string.IsNullOrWhiteSpace(format) ? "{NAME}#{ROT}_{DATE}{TIME}_" + type : format.Trim();
            // Pattern and name are cleaned separately before substitution, so the braces of the
            // tokens survive and invalid characters in the name become '_'.
            format = ValidateFilename(format, '_');
            name = ValidateFilename(name, '_');

            // ChangeExtension replaces anything after the last dot of the pattern, before the
            // name goes in. A name "a.b" with the pattern "{NAME}" becomes "a.b.png".
            return Path.ChangeExtension(format, "png")
                    .Replace("{NAME}", name).Replace("{DATE}", time.ToString("yyyyMMdd")).Replace("{TIME}", time.ToString("HHmmss")).Replace("{ROT}", rotation.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        /// <param name="disposing"><code>true</code> if dispose is called from within the <see cref="System.IDisposable.Dispose" /> method.</param>
        protected override void Dispose(bool disposing)
        {
            // Only disconnects, and only when disposing is true and the driver still reports a
            // connection.
            if (disposing && _driver.IsConnected())
            {   // dispose only
                _driver.Disconnect();
            }
        }

        /// <summary>
        /// Holds one run: the originals (one slot per reading to average), the per-slot bitmaps
        /// when Pictures is on, and the computed Average. Measure fills slots by index, then calls
        /// UpdateAverage, FindLargestOutlier and TagOutliers on it.
        /// </summary>
        class AM6iMeasurementResult : IMeasurementResult<AM6iMeasurement>
        {
            public AM6iMeasurement Average { get; private set; }
            public AM6iMeasurement[] Originals { get; private set; }
            public Dictionary<string, Bitmap>[] Pictures { get; private set; }

            public AM6iMeasurementResult(AM6iConfiguration config)
            {
                // The slot count is fixed by Average; Pictures stays null when pictures are off,
                // so its per-slot dictionaries exist only when configured at the start.
                Originals = new AM6iMeasurement[config.Average];
                if (config.Pictures)
                {
                    Pictures = new Dictionary<string, Bitmap>[config.Average];
                    for (int i = 0; i < config.Average; i++)
                        Pictures[i] = new Dictionary<string, Bitmap>();
                }
            }

            public void ClearOriginals()
            {
                // The average keeps its own values, so dropping the originals does not affect it.
                Originals = null;
            }

            /// <summary>
            /// Releases all bitmaps and drops the originals; Average is left as it was.
            /// </summary>
            public void Dispose()
            {
                if (Pictures != null)
                {
                    PictureSupport.Dispose(Pictures);
                    Pictures = null;
                }
                Originals = null;
            }

            /// <summary>
            /// With one reading the original itself becomes the average. Otherwise it keeps running
            /// means, mean = mean + (x - mean) / j: readings 10, 12 and 17 give 10, then 11, then
            /// 13, the mean of all three.
            /// </summary>
            public void UpdateAverage(string name, ICanMeasureConfiguration config)
            {
                if (config.Average == 1)
                {   // keep sames result
                    Average = Originals[0];
                }
                else
                {
                    // Every slot must already be filled; Measure calls this only after the last
                    // slot has been written.
                    AM6iMeasurement o0 = Originals[0];
                    GeometriesBase<R> tmp = o0.Geometries;
                    float? bodyTemp = o0.InstrumentInfo.BodyTemperature;
                    float? panelTemp = o0.InstrumentInfo.PanelTemperature;
                    bool calibrated = o0.Calibrated;
                    DateTime? instrumentTime = o0.InstrumentInfo.InstrumentTime;
                    DateTime? lastCalibrated = o0.InstrumentInfo.LastCalibrated;
                    DateTime? nextCalibration = o0.InstrumentInfo.CalibratedUntil;
                    // Start values are replaced by the first reading's texture when Texture is on;
                    // with it off they are never used.
                    float? dCoarse2 = 0;
                    float? Coarse2 = 0;
                    float? glints252 = 0;
                    float? glints452 = 0;
                    float? glints752 = 0;
                    string[] images = null, imagesA15 = null, imagesA45 = null, imagesA75 = null;
                    if (config.Texture)
                    {
                        // A missing texture value becomes NaN, and from there the averaged value
                        // is NaN too.
                        dCoarse2 = o0.DiffuseCoarseness.GetValueOrDefault(float.NaN);
                        Coarse2 = o0.Coarseness.GetValueOrDefault(float.NaN);
                        glints252 = o0.Glints25.GetValueOrDefault(float.NaN); ;
                        glints452 = o0.Glints45.GetValueOrDefault(float.NaN); ;
                        glints752 = o0.Glints75.GetValueOrDefault(float.NaN); ;
                    }
                    if (config.Pictures)
                    {
                        images = new string[Originals.Length];
                        imagesA15 = new string[Originals.Length];
                        imagesA45 = new string[Originals.Length];
                        imagesA75 = new string[Originals.Length];
                        // Missing file names become empty strings so each joined list keeps one
                        // position per reading.
                        images[0] = o0.ImageDiffuse8 ?? string.Empty;
                        imagesA15[0] = o0.Image15 ?? string.Empty;
                        imagesA45[0] = o0.Image45 ?? string.Empty;
                        imagesA75[0] = o0.Image75 ?? string.Empty;
                    }

                    for (int i = 1; i < Originals.Length; i++)
                    {
                        AM6iMeasurement mi = Originals[i];
                        InstrumentInfo mii = mi.InstrumentInfo;
                        int j = i + 1;
                        tmp = tmp.Add(mi.Geometries.Subtract(tmp).Divide((double)j));
                        // Lifted float? arithmetic: one null temperature makes the averaged
                        // temperature null.
                        bodyTemp = bodyTemp + (mii.BodyTemperature - bodyTemp) / (float)j;
                        panelTemp = panelTemp + (mii.PanelTemperature - panelTemp) / (float)j;
                        // Starts from the first reading, switches to the first uncalibrated
                        // reading found, and otherwise takes an older reading of the same
                        // calibration state.
                        if ((calibrated && !mi.Calibrated) || (calibrated == mi.Calibrated && mii.InstrumentTime < instrumentTime))
                        {    // use oldest time when calibrated or first time test calibrated for reporting
                            instrumentTime = mii.InstrumentTime;
                            lastCalibrated = mii.LastCalibrated;
                            nextCalibration = mii.CalibratedUntil;
                        }
                        // The average counts as calibrated only when every reading was.
                        calibrated = calibrated && mi.Calibrated;

                        if (config.Texture)
                        {
                            dCoarse2 = dCoarse2 + ((mi.DiffuseCoarseness.GetValueOrDefault(float.NaN) - dCoarse2) / j);
                            Coarse2 = Coarse2 + ((mi.Coarseness.GetValueOrDefault(float.NaN) - Coarse2) / j);
                            glints252 = glints252 + ((mi.Glints25.GetValueOrDefault(float.NaN) - glints252) / j);
                            glints452 = glints452 + ((mi.Glints45.GetValueOrDefault(float.NaN) - glints452) / j);
                            glints752 = glints752 + ((mi.Glints75.GetValueOrDefault(float.NaN) - glints752) / j);
                        }
                        if (config.Pictures)
                        {
                            images[i] = mi.ImageDiffuse8 ?? string.Empty;
                            imagesA15[i] = mi.Image15 ?? string.Empty;
                            imagesA45[i] = mi.Image45 ?? string.Empty;
                            imagesA75[i] = mi.Image75 ?? string.Empty;
                        }
                    }
                    // Driver versions are taken from the first reading; times and calibration
                    // dates come from the reading chosen in the loop.
                    InstrumentInfo info = new InstrumentInfo(o0.InstrumentInfo.DriverVersions, instrumentTime, lastCalibrated, nextCalibration, bodyTemp, panelTemp, true);

                    AM6i<R> gAvg = AM6iFactory.Create(tmp[AM6iFactory.GeoMin15], tmp[AM6iFactory.GeoPlus15], tmp[AM6iFactory.Geo25], tmp[AM6iFactory.Geo45], tmp[AM6iFactory.Geo75], tmp[AM6iFactory.Geo110]);

                    Average = new AM6iMeasurement(name, o0.InstrumentId, calibrated, gAvg,
                        config.Texture ? dCoarse2 : new float?(),
                        config.Texture ? Coarse2 : new float?(),
                        config.Texture ? glints252 : new float?(),
                        config.Texture ? glints452 : new float?(),
                        config.Texture ? glints752 : new float?(),
                    o0.ImagesPath, config.Pictures ? string.Join("|", images) : null, config.Pictures ? string.Join("|", imagesA15) : null,
                    config.Pictures ? string.Join("|", imagesA45) : null, config.Pictures ? string.Join("|", imagesA75) : null,
                    !config.Texture ? null : o0.TextureData, null, info);
                }
            }

            /// <summary>
            /// A reading is an outlier when its dEab under D65_10 from the average exceeds the
            /// colour threshold at any geometry, or, with Texture, when any of five texture values
            /// differs from the average by more than its threshold. Returns 0-based indices.
            /// </summary>
            public List<int> FindOutliers(ICanMeasureConfiguration config)
            {
                AM6iOutlierThresholds th = ((AM6iConfiguration)config).OutlierThresholds;
                Trace.WriteLineIf(Tracing.Enabled, "Outlier detection...", Average.InstrumentId);

                GeometriesBase<XYZ> avgXyz = Average.Geometries.XYZ(CMF.D65_10);
                List<int> outliers = new List<int>(Originals.Length);
                for (int i = 0; i < Originals.Length; i++)
                {
                    AM6iMeasurement m = Originals[i];
                    if (m.Geometries.XYZ(CMF.D65_10).dEab(avgXyz).Subtract(th.Color).Max(d => d.Value) > 0)
                    {
                        Trace.WriteLineIf(Tracing.Enabled, "Outlier detected (color) for measurement #" + (i + 1));
                        outliers.Add(i);
                        continue;
                    }

                    if (!config.Texture)
                        continue;

                    // Comparisons with NaN are false, so a missing texture value never marks a
                    // reading as an outlier.
                    if (Math.Abs(Average.DiffuseCoarseness.GetValueOrDefault(float.NaN) - m.DiffuseCoarseness.GetValueOrDefault(float.NaN)) > th.DiffuseCoarseness)
                        Trace.WriteLineIf(Tracing.Enabled, "Outlier detected (texture) for measurement #" + (i + 1));
                    else if (Math.Abs(Average.Coarseness.GetValueOrDefault(float.NaN) - m.Coarseness.GetValueOrDefault(float.NaN)) > th.Coarseness)
                        Trace.WriteLineIf(Tracing.Enabled, "Outlier detected (texture) for measurement #" + (i + 1));
                    else if (Math.Abs(Average.Glints25.GetValueOrDefault(float.NaN) - m.Glints25.GetValueOrDefault(float.NaN)) > th.Glints25)
                        Trace.WriteLineIf(Tracing.Enabled, "Outlier detected (texture) for measurement #" + (i + 1));
                    else if (Math.Abs(Average.Glints45.GetValueOrDefault(float.NaN) - m.Glints45.GetValueOrDefault(float.NaN)) > th.Glints45)
                        Trace.WriteLineIf(Tracing.Enabled, "Outlier detected (texture) for measurement #" + (i + 1));
                    else if (Math.Abs(Average.Glints75.GetValueOrDefault(float.NaN) - m.Glints75.GetValueOrDefault(float.NaN)) > th.Glints75)
                        Trace.WriteLineIf(Tracing.Enabled, "Outlier detected (texture) for measurement #" + (i + 1));
                    else
                        continue;

                    // Only a reading that matched one of the texture branches gets here; the final
                    // else skips the others.
                    outliers.Add(i);
                }

                return outliers;
            }

            /// <summary>
            /// Returns -1 with no outliers and the sole index with one; with several it picks the
            /// largest difference from the average, TaDiff with Texture or the Wade difference
            /// otherwise.
            /// </summary>
            public int FindLargestOutlier(ICanMeasureConfiguration config)
            {
                List<int> outliers = FindOutliers(config);
                if (outliers.Count > 1)
                {
                    double max = 0;
                    int indx = -1;
                    foreach (int iO in outliers)
                    {
                        double diff = (config.Texture ? Originals[iO].TaDiff(Average) : Originals[iO].Geometries.XYZ(CMF.D65_10).Wade(Average.Geometries.XYZ(CMF.D65_10), AM6iFactory.Wade2008));
                        if (diff > max)
                        {
                            max = diff; indx = iO;
                        }
                    }

                    return indx;
                }
                return outliers.Count == 0 ? -1 : outliers[0];
            }

            public void TagOutliers(ICanMeasureConfiguration config)
            {
                List<int> outliers = FindOutliers(config);
                if (outliers.Count > 0)
                {
                    // One Tag instance is shared by the average and by every tagged original.
                    Tag tag = new Tag("Outlier");
                    Average.Tags.Add(tag);
                    if (config.Originals)
                    {
                        foreach (int iOut in outliers)
                            Originals[iOut].Tags.Add(tag);
                    }
                }
            }
        }

        #endregion

        #region IDevice

        /// <summary>
        /// Sets the worklist.
        /// </summary>
        /// <param name="worklist">The worklist.</param>
        /// <returns><code>true</code> if the worklist was sent to the device else false</returns>
        public bool SetWorkList(IWorkList worklist)
        {
            // Sends only the item names, under the fixed list name "Worklist". Returns false when
            // disconnected or on any exception, which is only traced.
            bool result = false;
            lock (pad)
            {
                try
                {
                    if (_driver.IsConnected())
                        result = _driver.SendWorklist("Worklist", 
                            worklist.Select((IWorkListItem wli) => wli.Name).ToArray());
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(Tracing.Enabled, ex.Message, InstrumentId);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the current work list. 
        /// </summary>
        /// <returns>The worklist or null if the worklist was not retrieved.</returns>
        /// <exception>A communication error has occured.</exception> 
        public IWorkList GetWorkList()
        {
            // Returns an empty list, never null, when disconnected; if an exception is thrown
            // midway the items read so far are kept.
            AM6iWorkList result = new AM6iWorkList();
            lock (pad)
            {
                try
                {
                    if (_driver.IsConnected())
                    {
                        int count = _driver.GetWorkListRecordsCount();
                        for (uint i = 0; i < count; i++)
                        {
                            // GetWorklistItem returns null when a record cannot be read, so the
                            // list can contain null entries.
                            result.Add(GetWorklistItem(i));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(Tracing.Enabled, ex.Message, InstrumentId);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a measurement from one stored device record; any exception is traced and null is
        /// returned.
        /// </summary>
        private AM6iWorkListItem GetWorklistItem(uint index)
        {
            AM6iWorkListItem result = null;
            try
            {
                WorkListRecord wlr;
                lock (pad)
                    wlr = _driver.GetWorkListRecord(((uint)index));
                string driverversions = null;
                // DriverVersions is enumerated again for every record, repeating its device
                // queries each time.
                foreach (KeyValuePair<string, Version> item in DriverVersions)
                    driverversions = (driverversions == null ? string.Empty : driverversions + ";") + item.Key + " " + item.Value.ToString();

                // No last-calibration date is given; QCalCheckCOL is used as the calibrated-until
                // date, and PinsPressed takes the position where Measure passes true.
                InstrumentInfo info = new InstrumentInfo(driverversions, wlr.Timestamp, null, wlr.QCalCheckCOL, 
                    (float?)wlr.UnitTemperature, (float?)wlr.SurfaceTemperature, wlr.PinsPressed);
                GeometriesBase<R> geometries = new Geometries<R>(6)
                {
                    {AM6iFactory.GeoMin15, new R(R.DefaultGlossCorrection, AM6iFactory.Range, wlr.Reflections[GeometryCode.CalibrationGeoMin15])},
                    {AM6iFactory.GeoPlus15, new R(R.DefaultGlossCorrection, AM6iFactory.Range, wlr.Reflections[GeometryCode.CalibrationGeoPlus15])},
                    {AM6iFactory.Geo25, new R(R.DefaultGlossCorrection, AM6iFactory.Range, wlr.Reflections[GeometryCode.CalibrationGeo25])},
                    {AM6iFactory.Geo45, new R(R.DefaultGlossCorrection, AM6iFactory.Range, wlr.Reflections[GeometryCode.CalibrationGeo45])},
                    {AM6iFactory.Geo75, new R(R.DefaultGlossCorrection, AM6iFactory.Range, wlr.Reflections[GeometryCode.CalibrationGeo75])},
                    {AM6iFactory.Geo110, new R(R.DefaultGlossCorrection, AM6iFactory.Range, wlr.Reflections[GeometryCode.CalibrationGeo110])}
                };
                // A record counts as calibrated when its QCalCheckCOL date lies after its own
                // timestamp, for example a check valid until day 20 and a reading on day 18.
                bool calibrated = wlr.QCalCheckCOL > wlr.Timestamp;
                // Images, gloss and raw texture are null and the record timestamp becomes the
                // created date; wlr.Identifier is kept so DeleteWorkListItem can remove the record
                // later.
                result = new AM6iWorkListItem(new AM6iMeasurement(wlr.Name, InstrumentId, calibrated, new AM6i<R>(geometries), (float?)wlr.DiffuseCoarseness, (float?)wlr.Coarseness, (float?)wlr.Glints25, (float?)wlr.Glints45, (float?)wlr.Glints75, null, null, null, null, null, null, null, info, null, wlr.Timestamp), wlr.Identifier);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(Tracing.Enabled, ex.Message, InstrumentId);
            }
            return result;
        }

        /// <summary>
        /// Deletes all items in the device.
        /// </summary>
        public void ClearWorkList()
        {
            // Disconnected, nothing happens; driver exceptions are only traced.
            lock (pad)
            {
                try
                {
                    if (_driver.IsConnected())
                        _driver.DeleteAllWorkListRecords();
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(Tracing.Enabled, ex.Message, InstrumentId);
                }
            }
        }

        /// <summary>
        /// Deletes a specific worklist item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.ArgumentException">Not of type AM6iWorkListItem;item
        /// or
        /// WorkList Identifier is NULL;item</exception>
        public void DeleteWorkListItem(IWorkListItem item)
        {
            // The argument checks run before the lock and throw; errors from the driver are only
            // traced.
            AM6iWorkListItem am6iWorkListItem = item as AM6iWorkListItem;
            if (am6iWorkListItem == null)
                throw new ArgumentException("Not of type AM6iWorkListItem", "item");
            if (!am6iWorkListItem.Identifier.HasValue)
                throw new ArgumentException("WorkList Identifier is NULL", "item");

            lock (pad)
            {
                try
                {
                    if (_driver.IsConnected())
                        _driver.DeleteWorkListRecordByIdentifier(am6iWorkListItem.Identifier.Value);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(Tracing.Enabled, ex.Message, InstrumentId);
                }
            }
        }

        /// <summary>
        /// Gets the number of items in the work list.
        /// </summary>
        /// <returns>The number of items or -1 if the number could not be retrieved.</returns>
        public int GetWorkListCount()
        {
            // -1 means disconnected or a failed query; 0 is a real empty list.
            int result = -1;
            lock (pad)
            {
                try
                {
                    if (_driver.IsConnected())
                        result = _driver.GetWorkListRecordsCount();
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(Tracing.Enabled, ex.Message, InstrumentId);
                    result = -1;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets an item in the device.
        /// </summary>
        /// <param name="index">The item index.</param>
        /// <returns>The worklist item or null if the item could not be retrieved.</returns>
        public IWorkListItem GetWorkListItem(int index)
        {
            // The cast is unchecked by default, so -1 becomes 4294967295 before it reaches the
            // driver; a failing record lookup gives null.
            return GetWorklistItem((uint)index);
        }

        #endregion

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Serial 123456 gives the model prefix followed by "(123456)"; an instance whose first
            // connection failed shows "(-1)".
            return string.Format("AM6i ({0})", InstrumentId);
        }
    }
}
