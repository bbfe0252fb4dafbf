/*
 * Runs the instrument-manager plug-ins for the AM6i, BYK-mac i and AutomatchicVision against
 * simulated devices placed in the drivers' static Device slots. The field initializers give each
 * test its own devices, so queued readings, sample spectra, contact and temperature set in one
 * test are replaced before the next. Each test detects the instrument through its manager,
 * calibrates, then measures or drives a worklist. Fast sets up the averaging before measuring.
 * Feedback handlers attached to the instrument answer its prompts to drive the cancel, abort and
 * wait paths. Readings are queued as flat spectra per geometry code, so an average can be checked
 * point by point against one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AN.Drivers.BYK;
using AN.Drivers.BYK.Enums;
using ColorResearch.Drivers.AutomatchicVision;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Xunit;

namespace Fractal.Tests.Managers
{
    /// <summary>
    /// The instrument-manager plug-ins against the stand-in drivers: each test gets fresh
    /// simulated instruments (they are process-wide, hence one collection).
    /// </summary>
    [Collection("BYK")]
    public class InstrumentManagerTests
    {
        /// <summary>
        /// The AM6i device reports on calibration geometry codes and the BYK-mac i on plain angle
        /// codes; both arrays list the six angles in the same order, −15 up to 110.
        /// </summary>
        private static readonly GeometryCode[] Am6iCodes = { GeometryCode.CalibrationGeoMin15, GeometryCode.CalibrationGeoPlus15,
            GeometryCode.CalibrationGeo25, GeometryCode.CalibrationGeo45, GeometryCode.CalibrationGeo75, GeometryCode.CalibrationGeo110 };
        private static readonly GeometryCode[] BykCodes = { GeometryCode.Min15, GeometryCode.Plus15,
            GeometryCode.Angle25, GeometryCode.Angle45, GeometryCode.Angle75, GeometryCode.Angle110 };

        /// <summary>
        /// xUnit builds a new instance for every test, so these run once per test; each assignment
        /// both keeps the device for the test and installs it as the driver's static Device, where
        /// the managers' Detect finds it. The IDs are the ones the discovery test expects back as
        /// InstrumentId.
        /// </summary>
        private readonly BYKmacDevice am6i = AM6iDriver.Device = new BYKmacDevice(1029274, Am6iCodes);
        private readonly BYKmacDevice byk = BYKmacIDriver.Device = new BYKmacDevice(2051763, BykCodes);
        private readonly AutomatchicVisionDevice av = AutomatchicVision.Device = new AutomatchicVisionDevice("AV-40117");

        /// <summary>The host's side of MEF: the helper's constructor is protected.</summary>
        private sealed class Host : MEFhelper<IInstrumentManager>
        {
            /// <summary>
            /// Only forwards the assembly path to the protected base constructor; Discovered then
            /// lists the managers found there.
            /// </summary>
            public Host(string path) : base(path) { }
        }

        /// <summary>
        /// Every spectrum has 31 equal values, so an average of flat readings is itself flat and
        /// checkable at every point.
        /// </summary>
        private static double[] Flat(double value) { return Enumerable.Repeat(value, 31).ToArray(); }

        /// <summary>
        /// Only the key equal to offKey gets off instead of value; the NaN default of off turns
        /// this off, so the default offKey is never compared. For example, Reading(Am6iCodes, 0.5,
        /// CalibrationGeo45, 0.53) gives 0.53 at 45° and 0.5 at the other five codes.
        /// </summary>
        private static Dictionary<K, double[]> Reading<K>(IEnumerable<K> keys, double value, K offKey = default(K), double off = double.NaN)
        {
            return keys.ToDictionary(k => k, k => Flat(!double.IsNaN(off) && k.Equals(offKey) ? off : value));
        }

        /// <summary>
        /// Sets the number of readings averaged, no pause between them and whether outliers are
        /// removed, then returns the same object so a caller can chain on it, as Attempts is set
        /// below.
        /// </summary>
        private static T Fast<T>(T config, int average, bool removeOutliers = true) where T : MeasureConfiguration
        {
            config.Average = average;
            config.Interval = TimeSpan.Zero;
            config.RemoveOutliers = removeOutliers;
            return config;
        }

        private static void AssertFlat(double expected, IEnumerable<double> spectrum)
        {
            Assert.All(spectrum, v => Assert.Equal(expected, v, 9));
        }

        [Fact]
        public void HostDiscoversTheManagersWhichDetectTheStandInInstruments()
        {
            // Discovery looks only in the assembly that holds AM6iManager.
            using (var host = new Host(typeof(AM6iManager).Assembly.Location))
            {
                // ToDictionary throws on a repeated InstrumentName, so each discovered manager
                // must have its own name.
                var managers = host.Discovered.ToDictionary(m => m.InstrumentName);
                var expected = new Dictionary<string, string> { { "AM6i", "1029274" }, { "BYK-mac i", "2051763" }, { "AutomatchicVision", "AV-40117" } };
                foreach (var pair in expected)
                {
                    // Single fails unless the manager detects exactly one device.
                    var instrument = managers[pair.Key].DetectDevices(false).Single();
                    using (instrument)
                    {
                        Assert.Equal(pair.Value, instrument.InstrumentId);
                        Assert.True(instrument.Connected);
                        // Disconnect and reconnect are checked on the same detected instrument
                        // before it is disposed.
                        instrument.Disconnect();
                        Assert.False(instrument.Connected);
                        Assert.True(instrument.Connect());
                    }
                }
            }
        }

        [Fact]
        public void AM6iCalibratesThenMeasuresAnAverageWithTheOutlierMeasuredAgain()
        {
            // The coarseness set on the device is expected back on the averaged measurement.
            am6i.Texture.Coarseness = 3.5;
            // The second reading is off at 45° only; its slot is measured again from the sample.
            am6i.Readings.Enqueue(Reading(Am6iCodes, 0.5));
            am6i.Readings.Enqueue(Reading(Am6iCodes, 0.5, GeometryCode.CalibrationGeo45, 0.53));
            am6i.Readings.Enqueue(Reading(Am6iCodes, 0.5));
            // The expected average is exactly 0.5, which holds only if the off reading is not
            // kept: averaged in, it would give (0.5 + 0.53 + 0.5) / 3 = 0.51 at 45°.
            using (var instrument = AM6iManager.Detect(false).Single())
            {
                Assert.True(instrument.Calibrate());
                // A successful calibration must set a next-calibration time in the future.
                Assert.True(instrument.NextCalibration > DateTime.Now);
                Fast(instrument.Configuration, 3);

                var result = instrument.Measure("Panel");

                Assert.NotNull(result);
                Assert.True(result.Average.Calibrated);
                Assert.Empty(result.Average.Tags);
                Assert.Equal(3.5f, result.Average.Coarseness);
                foreach (var geometry in AM6iFactory.Geometries)
                    AssertFlat(0.5, result.Average.Geometries[geometry]);
            }
        }

        [Fact]
        public void WorklistRoundTrip()
        {
            using (var instrument = AM6iManager.Detect(false).Single())
            {
                var list = new AM6iWorkList();
                foreach (var name in new[] { "A", "B", "C" })
                    list.Add((IWorkListItem)new AM6iWorkListItem(name));
                Assert.True(instrument.SetWorkList(list));
                // Only the 45° spectrum is set on the device sample, and only that geometry is
                // checked on the item.
                am6i.Sample[GeometryCode.CalibrationGeo45] = Flat(0.3);
                // The device side measures the items of the list that was sent; the instrument
                // then reads them back.
                am6i.MeasureWorkList();

                Assert.Equal(3, instrument.GetWorkListCount());
                Assert.Equal(new[] { "A", "B", "C" }, instrument.GetWorkList().Select(i => i.Name));
                var b = instrument.GetWorkListItem(1);
                Assert.Equal("B", b.Name);
                // Geometries here are matched by name, through ToString(true).
                AssertFlat(0.3, b.Measurement.Geometries.Single(g => g.Geometry == AM6iFactory.Geo45.ToString(true)).Values.Select(v => v.Value));

                // Deleting B leaves A and C in order; clearing leaves a count of 0.
                instrument.DeleteWorkListItem(b);
                Assert.Equal(new[] { "A", "C" }, instrument.GetWorkList().Select(i => i.Name));
                instrument.ClearWorkList();
                Assert.Equal(0, instrument.GetWorkListCount());
            }
            // The AutomatchicVision keeps a worklist too: its measured item carries the reading.
            using (var avInstrument = AutomatchicVisionManager.Detect(false).Single())
            {
                Assert.True(avInstrument.SetWorkList(new AutomatchicVisionWorkList { (IWorkListItem)new AutomatchicVisionWorkListItem("D") }));
                // The AutomatchicVision sample is keyed by angle, not by a geometry code.
                av.Sample[45] = Flat(0.3);
                av.MeasureWorkList();
                var d = avInstrument.GetWorkList().Single();
                Assert.Equal("D", d.Name);
                AssertFlat(0.3, d.Measurement.Geometries.Single(g => g.Geometry == AutomatchicVisionFactory.Geo45.ToString(true)).Values.Select(v => v.Value));
            }
        }

        [Fact]
        public void BYKmaciAndAutomatchicVisionAverageTheirReadings()
        {
            // With two readings averaged and outlier removal off, (0.4 + 0.5) / 2 = 0.45 at every
            // point on both instruments.
            byk.Readings.Enqueue(Reading(BykCodes, 0.4));
            byk.Readings.Enqueue(Reading(BykCodes, 0.5));
            av.Readings.Enqueue(Reading(AutomatchicVisionDevice.Angles, 0.4));
            av.Readings.Enqueue(Reading(AutomatchicVisionDevice.Angles, 0.5));
            using (var bykInstrument = BYKmaciManager.Detect(false).Single())
            using (var avInstrument = AutomatchicVisionManager.Detect(false).Single())
            {
                Assert.True(bykInstrument.Calibrate());
                Assert.True(avInstrument.Calibrate());
                Fast(bykInstrument.Configuration, 2, false);
                Fast(avInstrument.Configuration, 2, false);

                var bykResult = bykInstrument.Measure("Panel");
                var avResult = avInstrument.Measure("Panel");

                foreach (var geometry in BYKmaciFactory.Geometries)
                    AssertFlat(0.45, bykResult.Average.Geometries[geometry]);
                foreach (var geometry in AutomatchicVisionFactory.Geometries)
                    AssertFlat(0.45, avResult.Average.Geometries[geometry]);
                Assert.True(bykResult.Average.Calibrated && avResult.Average.Calibrated);
            }
        }

        /// <summary>With Attempts equal to Average every attempt is a reading of the average.</summary>
        [Theory]
        [InlineData("AM6i")]
        [InlineData("BYK-mac i")]
        [InlineData("AutomatchicVision")]
        public void AnAverageOfAsManyReadingsAsAttemptsCompletes(string model)
        {
            // The cast gives the conditional expression one common type across the three managers.
            using (var instrument = model == "AM6i" ? AM6iManager.Detect(false).Single()
                : model == "BYK-mac i" ? (ICanMeasure<IMeasurement>)BYKmaciManager.Detect(false).Single() : AutomatchicVisionManager.Detect(false).Single())
            {
                Assert.True(instrument.Calibrate());
                // Attempts is set to the same 3 as Average on the configuration Fast returns.
                Fast((MeasureConfiguration)instrument.Configuration, 3).Attempts = 3;

                Assert.NotNull(instrument.Measure("Panel")?.Average);
            }
        }

        [Fact]
        public void MeasuringStopsWhenNotCalibratedOrTooWarm()
        {
            using (var instrument = AM6iManager.Detect(false).Single())
            using (var avInstrument = AutomatchicVisionManager.Detect(false).Single())
            {
                Fast(instrument.Configuration, 1);
                Fast(avInstrument.Configuration, 1);
                // Without a handler the "calibration no longer valid" prompt answers Cancel.
                Assert.Null(instrument.Measure("Panel"));
                Assert.Null(avInstrument.Measure("Panel"));

                Assert.True(instrument.Calibrate());
                // Raising the unit temperature after a successful calibration makes both Measure
                // and a new Calibrate fail.
                am6i.UnitTemperature = 50;
                Assert.Null(instrument.Measure("Panel"));
                Assert.False(instrument.Calibrate());
            }
        }

        [Fact]
        public void AFeedbackHandlerThatCancelsStopsCalibrationAndMeasurement()
        {
            using (var instrument = AM6iManager.Detect(false).Single())
            {
                Assert.True(instrument.Calibrate());
                Fast(instrument.Configuration, 1);
                var statuses = new List<FeedbackStatus>();
                // The handler records each status and cancels at the first Waiting or Prompt.
                instrument.Feedback += (sender, e) =>
                {
                    statuses.Add(e.Status);
                    if (e.Status == FeedbackStatus.Waiting || e.Status == FeedbackStatus.Prompt)
                        e.Response = FeedbackChoice.Cancel;
                };
                am6i.Readings.Enqueue(Reading(Am6iCodes, 0.2));

                Assert.Null(instrument.Measure("Panel"));
                Assert.Equal(FeedbackStatus.Canceled, statuses.Last());
                // The queued reading is still there, so the cancel came before any reading was
                // taken.
                Assert.Single(am6i.Readings);

                // The same handler stays attached, so calibration is cancelled in the same way.
                Assert.False(instrument.Calibrate());
                Assert.Equal(FeedbackStatus.Canceled, statuses.Last());
            }
        }
        /// <summary>
        /// "Abort to Cancel" at the image-vault prompt: asked once, not again and again, and
        /// nothing is measured.
        /// </summary>
        [Theory]
        [InlineData("AM6i")]
        [InlineData("BYK-mac i")]
        public void AbortAtTheImageVaultPromptIsNotAskedAgain(string model)
        {
            var device = model == "AM6i" ? am6i : byk;
            device.Readings.Enqueue(Reading(model == "AM6i" ? Am6iCodes : BykCodes, 0.2));
            using (var instrument = model == "AM6i" ? AM6iManager.Detect(false).Single() : (ICanMeasure<IMeasurement>)BYKmaciManager.Detect(false).Single())
            {
                Assert.True(instrument.Calibrate());
                // dynamic lets one statement set Pictures and ImageVault on either model's
                // configuration type.
                dynamic configuration = Fast((MeasureConfiguration)instrument.Configuration, 1);
                configuration.Pictures = true;
                configuration.ImageVault = "no-root";
                int vaultPrompts = 0;
                instrument.Feedback += (sender, e) =>
                {
                    // Only Abort/Retry/Ignore prompts are answered; others keep their default
                    // response.
                    if (e.Options != FeedbackOptions.AbortRetryIgnore)
                        return;
                    bool vault = e.Information.StartsWith("Image storage location");
                    // A second vault prompt is answered Ignore so that a failing run still ends.
                    e.Response = vault && ++vaultPrompts > 1 ? FeedbackChoice.Ignore : FeedbackChoice.Abort;
                };

                Assert.Null(instrument.Measure("Panel"));
                // One vault prompt and an unconsumed reading show the run stopped at that prompt.
                Assert.Equal(1, vaultPrompts);
                Assert.Single(device.Readings);
            }
        }

        /// <summary>
        /// Waiting at the white standard for surface contact that never comes: the host's answer
        /// to the wait's poll cancels the calibration.
        /// </summary>
        [Theory]
        [InlineData("AM6i")]
        [InlineData("BYK-mac i")]
        public async System.Threading.Tasks.Task CancelWhileWaitingForContactStopsTheCalibration(string model)
        {
            var device = model == "AM6i" ? am6i : byk;
            using (var instrument = model == "AM6i" ? AM6iManager.Detect(false).Single() : (ICanMeasure<IMeasurement>)BYKmaciManager.Detect(false).Single())
            {
                instrument.Feedback += (sender, e) =>
                {
                    // When the white-standard instruction is shown, contact is dropped, so
                    // calibration has to wait for it.
                    if (e.Information != null && e.Information.StartsWith("WHITE calibration standard"))
                        device.Contact = false;
                    if (e.Status == FeedbackStatus.Waiting || e.Status == FeedbackStatus.Question)
                        e.Response = FeedbackChoice.Cancel;
                };
                // Calibrate runs on the thread pool so that the test can bound its wait.
                var calibration = System.Threading.Tasks.Task.Run(() => instrument.Calibrate());
                // ended is false if calibration is still running after 10 seconds.
                bool ended = await System.Threading.Tasks.Task.WhenAny(calibration, System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(10))) == calibration;
                // Contact is restored before the assertions so that a calibration still running is
                // not left waiting.
                device.Contact = true;
                Assert.True(ended);
                // The cancelled calibration must report failure.
                Assert.False(await calibration);
            }
        }
    }
}
