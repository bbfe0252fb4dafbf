using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AN.Drivers.SelveRa;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Stubs.SelveRa;
using Xunit;
using Range = SELROTEC.GALMEREX.Fractal.Range;

namespace Fractal.Tests.SelveRaInstruments
{
    /// <summary>
    /// The SelveRa instrument managers and instruments (012) against the stand-in device. The OS port list
    /// holds no pseudo-terminal, so detection finds nothing here and the instruments are built from a known
    /// connection, as the managers build them. The instruments' drivers keep their files in the user's
    /// SelveRa data folder; each test uses its own serial number and removes its files.
    /// </summary>
    [Collection("SelveRa")]
    public class SelveRaInstrumentTests : IDisposable
    {
        private static readonly string Data =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SelveRa");
        private readonly string _serial = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly List<SelveRaDevice> _devices = new List<SelveRaDevice>();
        private readonly List<FeedbackArgs> _feedback = new List<FeedbackArgs>();

        public void Dispose()
        {
            _devices.ForEach(d => d.Stop());
            foreach (var file in Directory.GetFiles(Data, "*" + _serial + ".xml")) File.Delete(file);
        }

        /// <summary>A stand-in device and the connection a scan would give for it (DTR/RTS unset: a pty rejects them).</summary>
        private SelveRaConnection Connection(string model, out SelveRaDevice device)
        {
            device = SelveRaDevice.Start(model, _serial);
            _devices.Add(device);
            return new SelveRaConnection(new SelveRaSetupInformation
            {
                DeviceModel = model, SerialNumber = _serial,
                PortSettings = new SelveRaPortSettingsSerial { PortName = device.PortPath, ReadTimeout = 2 }
            });
        }

        /// <summary>The white reference of the device's tile stored in the data folder, as a service engineer installs it.</summary>
        private static void InstallWhiteReference(SelveRaConnection connection, SpecularComponent component)
        {
            using (var driver = new DriverSF600())
            {
                driver.Connect(connection);
                driver.SaveWhiteReference(driver.ExtractWhiteReference(component));
            }
        }

        /// <summary>Records the feedback, answers prompts with <paramref name="answer"/> (errors: Cancel) and runs <paramref name="beforeReading"/> before each reading.</summary>
        private T Watch<T>(T instrument, Func<FeedbackArgs, FeedbackChoice> answer = null, Action<int> beforeReading = null)
            where T : Spectrophotometer, ICanMeasure<IMeasurement>
        {
            instrument.Feedback += (s, e) =>
            {
                _feedback.Add(e);
                // An error offers Retry by default; without an answer a test would retry for ever.
                e.Response = answer != null ? answer(e) : e.Status == FeedbackStatus.Error ? FeedbackChoice.Cancel : e.Response;
                if (e.Status == FeedbackStatus.Working && e.Information.StartsWith("Measurement "))
                    beforeReading?.Invoke(int.Parse(e.Information.Split(' ')[1]));
                if (e.Status == FeedbackStatus.Working && e.Information.StartsWith("Re-measuring"))
                    beforeReading?.Invoke(int.Parse(e.Information.Split('#')[1].TrimEnd('.')));
            };
            var configuration = instrument.Configuration;
            configuration.Interval = TimeSpan.Zero;
            configuration.Rotation = false;
            configuration.Originals = true;
            return instrument;
        }

        private static double[] Values(SELROTEC.GALMEREX.Fractal.Data.Measurement measurement)
        {
            var r = measurement.Geometries.Single().Value;
            Assert.Equal(new Range(400, 31, 10), r.Range);
            return r.ToArray();
        }

        private static double[] Scaled(double[] values, double factor) => values.Select(v => v * factor).ToArray();

        [Fact]
        public void Managers_AreDiscoveredAndDetectWithoutWmi()
        {
            var managers = MEFhelper<IInstrumentManager>.Discover(typeof(SF600InManager).Assembly.Location)
                .Where(m => m.GetType().Assembly == typeof(SF600InManager).Assembly && m.InstrumentName.StartsWith("Selvera"))
                .ToList();
            Assert.Equal(new[] { "Selvera 200 Ex", "Selvera 200 In", "Selvera 800 Ex", "Selvera 800 In", "Selvera DF100 Ex",
                "Selvera DF100 In", "Selvera SF600 Ex", "Selvera SF600 In" }, managers.Select(m => m.InstrumentName).OrderBy(n => n, StringComparer.Ordinal));
            // No WMI here: the scan falls back to the OS port list, which shows no pseudo-terminal.
            foreach (var manager in managers) Assert.Empty(manager.DetectDevices(true));
        }

        [Fact]
        public void SF600In_CalibratesAndMeasuresTheAverage()
        {
            var connection = Connection("SF600", out var device);
            InstallWhiteReference(connection, SpecularComponent.SCI);
            var sample = device.Sample;
            var readings = new[] { Scaled(sample, 0.995), sample, Scaled(sample, 1.005) };
            var instrument = Watch(new SF600InInstrument(connection), beforeReading: n => device.Sample = readings[n - 1]);
            instrument.Configuration.Average = 3;

            Assert.True(instrument.Calibrate());
            Assert.True(device.Calibrated);
            var result = instrument.Measure("Panel");

            Assert.IsType<SF600InMeasurement>(result.Average);
            Assert.Equal("Panel", result.Average.Name);
            Assert.Equal(_serial, result.Average.InstrumentId);
            Assert.True(result.Average.Calibrated);
            Assert.Equal(new[] { "Panel#1", "Panel#2", "Panel#3" }, result.Originals.Select(o => o.Name));
            var average = Values(result.Average);
            for (var i = 0; i < 31; i++) Assert.Equal(sample[i], average[i], 1e-4);
            Assert.Equal(readings[2][30], Values(result.Originals[2])[30], 1e-4);
            Assert.DoesNotContain(result.Average.Tags, t => t.Name == "Outlier");
            Assert.Equal(FeedbackStatus.EndSession, _feedback.Last().Status);
        }

        [Fact]
        public void SF600In_RemeasuresOrTagsTheOutlier()
        {
            var connection = Connection("SF600", out var device);
            InstallWhiteReference(connection, SpecularComponent.SCI);
            var sample = device.Sample;
            var flashes = 0;
            var instrument = Watch(new SF600InInstrument(connection),
                beforeReading: n => device.Sample = ++flashes == 2 ? Scaled(sample, 1.1) : sample);
            instrument.Configuration.Average = 4;
            instrument.Calibrate();

            // The second flash is off: it is measured again, so the average is the sample's.
            var result = instrument.Measure("Panel");
            Assert.Equal(5, flashes);
            Assert.Contains(_feedback, f => f.Information == "Re-measuring measurement #2.");
            Assert.Equal(sample[15], Values(result.Average)[15], 1e-4);
            Assert.DoesNotContain(result.Average.Tags, t => t.Name == "Outlier");

            // Without outlier removal the off flash stays in and is tagged.
            flashes = 0;
            instrument.Configuration.RemoveOutliers = false;
            result = instrument.Measure("Panel");
            Assert.Equal(4, flashes);
            Assert.Equal(sample[15] * 1.025, Values(result.Average)[15], 1e-4);
            Assert.Contains(result.Average.Tags, t => t.Name == "Outlier");
            Assert.Equal(new[] { false, true, false, false }, result.Originals.Select(o => o.Tags.Any(t => t.Name == "Outlier")));
        }

        [Fact]
        public void SF600Ex_MeasuresSpecularExcluded()
        {
            var connection = Connection("SF600", out var device);
            InstallWhiteReference(connection, SpecularComponent.SCE);
            var instrument = Watch(new SF600ExInstrument(connection));
            Assert.True(instrument.Connected);

            Assert.True(instrument.Calibrate());
            var result = instrument.Measure("Panel");

            Assert.IsType<SF600ExMeasurement>(result.Average);
            var average = Values(result.Average);
            for (var i = 0; i < 31; i++) Assert.Equal(device.Sample[i] - device.Gloss, average[i], 1e-4);
            Assert.Equal("GE  ", device.Received[device.Received.Length - 2]);

            // The DF100 Ex calibrates (and measures) specular excluded too.
            var df100 = Watch(new DF100ExInstrument(Connection("DF110", out var df110)));
            Assert.True(df100.Calibrate());
            Assert.Equal('E', df110.Specular);
        }

        [Fact]
        public void CalibrationDates()
        {
            var connection = Connection("SF600", out _);
            var instrument = Watch(new SF600InInstrument(connection));
            // Nothing known yet: the lowest date, so the next calibration lies in the past.
            Assert.Equal(DateTime.MinValue, instrument.LastCalibrated);
            Assert.Equal(DateTime.MinValue.AddDays(7), instrument.NextCalibration);

            var before = DateTime.Now;
            instrument.Calibrate();
            var last = instrument.LastCalibrated.Value;
            Assert.InRange(last, before.AddSeconds(-1), DateTime.Now);
            Assert.Equal(last.AddDays(7), instrument.NextCalibration);
            Assert.Equal(last.AddDays(7), instrument.GetNextInstrumentCalibration());
        }

        [Fact]
        public void Selvera800Ex_TakesItsCalibrationStateFromTheInstrument()
        {
            var connection = Connection("DC800", out var device);
            device.CalibrationIntervalHours = 12;
            // Without an instrument status the interval is the configuration's eight hours.
            var instrument = new Selvera800ExInstrument(connection);
            Assert.Equal(TimeSpan.FromHours(8), instrument.Configuration.CalibrationInterval);
            Assert.Equal(TimeSpan.FromHours(8), new Selvera800InInstrument(connection).Configuration.CalibrationInterval);
            Assert.True(instrument.Calibrate());

            // As the manager builds it after a scan: with the extended status.
            ISelveRaStatusExtended status;
            using (var driver = new DriverDC800())
            {
                driver.Connect(connection);
                status = driver.GetInstrumentStatusExtended();
            }
            var configuration = (Selvera800ExConfiguration)new Selvera800ExInstrument(connection, status).Configuration;
            Assert.True(configuration.Calibrated);
            Assert.Equal(TimeSpan.FromHours(12), configuration.CalibrationInterval);
            Assert.InRange(configuration.RemainingCalibration.Value, 719, 720);
            Assert.True(((Selvera800InConfiguration)new Selvera800InInstrument(connection, status).Configuration).Calibrated);
        }

        [Fact]
        public void Selvera800In_BuiltWithTheStatus_MeasuresAfterCalibrating()
        {
            var connection = Connection("DC800", out _);
            InstallWhiteReference(connection, SpecularComponent.SCI);
            // As the manager builds it: with the status read while the device is not calibrated.
            ISelveRaStatusExtended status;
            using (var driver = new DriverDC800())
            {
                driver.Connect(connection);
                status = driver.GetInstrumentStatusExtended();
            }
            var instrument = Watch(new Selvera800InInstrument(connection, status));

            Assert.True(instrument.Calibrate());
            Assert.NotNull(instrument.Measure("Teal"));
        }

        [Fact]
        public void Measure_WhenDisconnected()
        {
            var connection = Connection("SF600", out _);
            InstallWhiteReference(connection, SpecularComponent.SCI);
            var instrument = Watch(new SF600InInstrument(connection));
            instrument.Calibrate();
            var last = instrument.LastCalibrated;

            instrument.Disconnect();
            Assert.False(instrument.Connected);
            Assert.Equal("", instrument.InstrumentId);
            Assert.Null(instrument.Measure("Panel"));
            Assert.Contains(_feedback, f => f.Status == FeedbackStatus.Failed);
            Assert.Equal(last, instrument.LastCalibrated);

            Assert.True(instrument.Connect());
            Assert.Equal(_serial, instrument.InstrumentId);
            Assert.NotNull(instrument.Measure("Panel"));
        }

        [Fact]
        public void Measure_WhenTheInstrumentNeedsCalibration()
        {
            var connection = Connection("SF600", out var device);
            InstallWhiteReference(connection, SpecularComponent.SCI);
            var instrument = Watch(new SF600InInstrument(connection));

            // Never calibrated: the user is warned and (by default) cancels before any reading.
            Assert.Null(instrument.Measure("Panel"));
            Assert.Contains(_feedback, f => f.Status == FeedbackStatus.Warning && f.Information.StartsWith("The device calibration is no longer valid"));
            Assert.DoesNotContain(device.Received, c => c.StartsWith("M"));

            // Calibrated here, but the instrument lost its calibration: it reports the error and the user cancels.
            instrument.Calibrate();
            using (var driver = new DriverSF600())
            {
                driver.Connect(connection);
                driver.ResetCalibration(ResetCalibrationType.AllCalibrations);
            }
            _feedback.Clear();
            Assert.Null(instrument.Measure("Panel"));
            var error = _feedback.Single(f => f.Status == FeedbackStatus.Error);
            Assert.Contains("Instrument not calibrated.", error.Information);
            Assert.Equal(FeedbackStatus.Abort, _feedback.Last().Status);
        }

        [Fact]
        public void Measure_WhenTheDeviceStopsAnswering()
        {
            var connection = Connection("SF600", out var device);
            InstallWhiteReference(connection, SpecularComponent.SCI);
            var retries = 0;
            var instrument = Watch(new SF600InInstrument(connection),
                f => f.Status == FeedbackStatus.Error && retries++ > 0 ? FeedbackChoice.Cancel : f.Response,
                n => { if (n == 2) device.Stop(); });
            instrument.Calibrate();

            // The device is gone after the first reading: the user retries once, then cancels.
            Assert.Null(instrument.Measure("Panel"));
            Assert.Equal(2, _feedback.Count(f => f.Status == FeedbackStatus.Error && f.Options == FeedbackOptions.RetryCancel));
            Assert.Equal(FeedbackStatus.Abort, _feedback.Last().Status);
        }
    }
}
