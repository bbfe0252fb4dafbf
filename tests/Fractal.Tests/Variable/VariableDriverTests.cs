/*
 * Runs the serial driver end to end against a simulated device, one fresh device and driver pair
 * per test because xUnit builds a new class instance for each test. The constructor connects the
 * driver to the simulator's port path, and Dispose tears both down afterwards. Each test first
 * sets simulator properties such as the sample, the calibration time, faults or a corrupt chunk.
 * It then calls driver methods and checks the decoded results, returned flags, thrown exceptions
 * or raised events. The named collection keeps these tests from running in parallel with other
 * classes in that collection, and the orderer moves the main firmware test to the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.EventArgs;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;
using AN.Drivers.Variable.Internal;
using AN.Drivers.Variable.Internal.Info;
using AN.Serialization.Instruments.Variable;
using Stubs.Variable;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Fractal.Tests.Variable
{
    /// <summary>
    /// The main firmware update ("dfu") sleeps 25 s after the transfer before it closes the shared
    /// port, so that test runs last and does not wait for the sleep.
    /// </summary>
    public sealed class MainFirmwareLast : ITestCaseOrderer
    {
        /// <summary>
        /// OrderBy on a bool key sorts false before true, so only UpdatesMainFirmware moves to the
        /// end. OrderBy is stable, so every other test keeps its incoming order.
        /// </summary>
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
            => testCases.OrderBy(t => t.TestMethod.Method.Name == nameof(VariableDriverTests.UpdatesMainFirmware));
    }

    /// <summary>
    /// xUnit runs the test classes of one named collection one after another, never in parallel.
    /// </summary>
    [Collection("Variable")]
    [TestCaseOrderer("Fractal.Tests.Variable.MainFirmwareLast", "Fractal.Tests")]
    public sealed class VariableDriverTests : IDisposable
    {
        /// <summary>
        /// A new simulator and driver are created for every test, so no state carries over between
        /// tests.
        /// </summary>
        private readonly CallabexDevice _device = new CallabexDevice();
        private readonly VariableDriver _driver = new VariableDriver();

        /// <summary>
        /// Every test starts already connected, so tests such as ConnectsAndReadsDeviceInfo only
        /// check the state and never call Connect themselves.
        /// </summary>
        public VariableDriverTests()
        {
            // A pty rejects DTR/RTS, so they stay unset; the device path is the port name.
            var settings = new VariablePortSettingsUSB { PortFullName = _device.PortPath, DtrEnable = null, RtsEnable = null };
            _driver.Connect(_driver.CreateConnection(new SetupInformation { PortSettings = settings }));
        }

        /// <summary>
        /// Disposes the driver first and then the simulated device it is connected to.
        /// </summary>
        public void Dispose()
        {
            _driver.Dispose();
            _device.Dispose();
        }

        /// <summary>
        /// Fixed texture, gloss, fluorescence and histogram values match the constants in
        /// AssertSample, so only the level changes between tests. Reflectance rises by 0.001 per
        /// index, giving 0.4, 0.401, 0.402 and so on for level 0.4, so a shifted or reordered value
        /// fails the comparison.
        /// </summary>
        private static CallabexSample Sample(float level)
        {
            var sample = new CallabexSample(level)
            {
                Coarseness = 7.5f, Glints = new[] { 4f, 5f, 6f }, Graininess = 3.5f, SparklingArea = new[] { 1f, 2f, 3f },
                Gloss60 = 88f, Fluorescence = 2, Histograms = new[] { new uint[] { 1, 2, 3 }, new uint[] { 4 }, new uint[] { 5, 6 } }
            };
            for (var i = 0; i < sample.Reflectance.Length; i++) sample.Reflectance[i] = level + i * 0.001f;
            return sample;
        }

        /// <summary>
        /// Sets the user calibration to one hour ago. The 1378 to 1380 range in
        /// ReadsCalibrationStatus is consistent with a 1440-minute validity minus the 60 minutes
        /// that have passed.
        /// </summary>
        private void Calibrated() => _device.UserCalibration = DateTime.UtcNow.AddMinutes(-60);

        /// <summary>
        /// Checks how raw arrays map to named values. Glints {4,5,6} yield Glints75 = 6, the third
        /// entry, and SparklingArea {1,2,3} yields SparklingArea45 = 2, the second entry.
        /// </summary>
        private static void AssertSample(CallabexSample expected, CallabexMeasurement m)
        {
            // Widening each float to double gives exactly the values the driver reports, so exact
            // equality holds. The reflectance rows of all angles are flattened into one sequence
            // to compare with the raw array.
            Assert.Equal(expected.Reflectance.Select(v => (double)v), m.GetMeasurementData().ReflectionData.SelectMany(r => r.Values));
            Assert.Equal(new[] { -15, 15, 25, 45, 75, 110 }, m.GetMeasurementData().ReflectionData.Select(r => r.Angle));
            Assert.Equal(7.5, m.FenbelixTexture.Coarseness);
            Assert.Equal(6.0, m.FenbelixTexture.Glints75);
            Assert.Equal(3.5, m.GetTextureValue("Graininess"));
            Assert.Equal(2.0, m.GetTextureValue("SparklingArea45"));
            Assert.Equal(88.0, m.Gloss.Single().Value);
            Assert.Equal(2, m.Fluorescence);
            Assert.True(m.PanelContactOkay);
            Assert.False(m.MotionFault);
        }

        [Fact]
        public void ConnectsAndReadsDeviceInfo()
        {
            Assert.True(_driver.IsConnected());
            var status = _driver.GetInstrumentStatus();
            Assert.Equal("CBX000000042", status.SerialNumber);
            // The firmware version joins the main and secondary versions with a colon.
            Assert.Equal("2.4.1:1.7", status.FirmwareVersion);
            Assert.Equal("CALLABEX, HW1", status.CallabexFullModelName);
            Assert.Equal(BatteryStatus.Charging, status.BatteryStatus);
            // LastStatus holds the very instance that GetInstrumentStatus returned.
            Assert.Same(status, _driver.LastStatus);
            _driver.Disconnect();
            Assert.False(_driver.IsConnected());
        }

        [Fact]
        public void ReadsSevenLineDeviceInfo()
        {
            // The simulator sends its device info as separate lines, and the driver must parse
            // that form as well.
            _device.DeviceInfoAsLines = true;
            Assert.Equal("CBX000000042", _driver.GetInstrumentStatus().SerialNumber);
        }

        [Fact]
        public void ReadsCalibrationStatus()
        {
            // Calibration is not valid until Calibrated sets a user calibration time.
            Assert.False(_driver.GetCalibrationStatus().IsValid);
            Calibrated();
            var status = _driver.GetCalibrationStatus();
            Assert.True(status.IsCalibrated());
            Assert.InRange(status.UserCalibrationTimeLeft.TotalMinutes, 1378, 1380);
            // Only user calibration is set, so the green check stays invalid.
            Assert.False(status.IsGreenCheckValid());
            Assert.True(_driver.IsCalibrated());
        }

        [Fact]
        public void GetsAndSetsTime()
        {
            var target = DateTime.Now.AddHours(2);
            Assert.True(_driver.SetTime(target));
            // A ±2 s window absorbs the round trip and the clock tick between setting the time and
            // reading it back.
            Assert.InRange((_driver.GetTime() - target).TotalSeconds, -2, 2);
        }

        [Fact]
        public void SetTimeFailsWhenTheDeviceClockStaysBehind()
        {
            _device.AcceptsTimeSet = false;
            _device.ClockOffset = TimeSpan.FromHours(-1);
            // The simulator ignores the set and runs an hour behind, so SetTime must report false.
            Assert.False(_driver.SetTime(DateTime.Now));
        }

        [Fact]
        public void GetsAndSetsDeviceType()
        {
            Assert.Equal(CallabexDeviceType.Callabex, _driver.GetDeviceType());
            // The second argument gates the change: with 1 the call returns false, and with 4711
            // it returns true and the new type reads back.
            Assert.False(_driver.SetDeviceType(CallabexDeviceType.CallabexLite, 1));
            Assert.True(_driver.SetDeviceType(CallabexDeviceType.CallabexLite, 4711));
            Assert.Equal(CallabexDeviceType.CallabexLite, _driver.GetDeviceType());
        }

        [Fact]
        public void ReadsContactsAndDiagnostics()
        {
            Assert.False(_driver.ArePinsPressed());
            _device.PinsPressed = true;
            Assert.True(_driver.ArePinsPressed());

            // The out text carries the device's own message both when the result is ok and when
            // there is a fault.
            Assert.True(_driver.GetAreDeviceDiagnosticsOk(out var result));
            Assert.Equal("ok", result);
            _device.DiagnosticFault = "lamp 2 weak";
            Assert.False(_driver.GetAreDeviceDiagnosticsOk(out result));
            Assert.Equal("lamp 2 weak", result);
        }

        [Fact]
        public void ReadsStatisticsWithDrops()
        {
            // LastTimeDropped stays null until the simulator records a drop.
            Assert.Null(_driver.GetDeviceStatistics().LastTimeDropped);
            _device.RecordDrop();
            var statistics = _driver.GetDeviceStatistics();
            Assert.Equal(1u, statistics.NrOfDrops);
            Assert.InRange((DateTime.Now - statistics.LastTimeDropped.Value).TotalSeconds, -2, 2);
        }

        [Fact]
        public void GetsAndSetsSettings()
        {
            var settings = _driver.GetDeviceSettings();
            Assert.Equal("Batch", settings.WorklistItemLabel1);
            Assert.False(settings.SilentMode);

            Assert.True(_driver.SetWorklistItemLabelsSetting("Car", "Part"));
            Assert.True(_driver.SetSilentModeSetting(true));
            Assert.True(_driver.SetForceNoStrictModeSetting(true));
            Assert.True(_driver.SetScanOnContactSetting(true));
            Assert.True(_driver.SetCalibrationDurationSettings(600, 120));
            settings = _driver.GetDeviceSettings();
            // The two labels and both periods are compared as one tuple, so a single wrong field
            // fails the test.
            Assert.Equal(("Car", "Part", 600, 120), (settings.WorklistItemLabel1, settings.WorklistItemLabel2,
                settings.CalibrationValidPeriodInMinutes.Value, settings.GreenCheckValidPeriodInMinutes.Value));
            Assert.True(settings.SilentMode.Value && settings.ForceNoStrict.Value && settings.ScanOnContact.Value);
        }

        /// <summary>
        /// SetCalibrationDurationSettings returns false when even one of the two requested values
        /// is not applied.
        /// </summary>
        [Fact]
        public void SetSettingsFailsWhenAnyRequestedSettingIsNotTaken()
        {
            // The device keeps periods at or below 30 days; the green check period is taken.
            Assert.False(_driver.SetCalibrationDurationSettings(CallabexDevice.MaxLimitMinutes + 1, 60));
        }

        /// <summary>
        /// White calibration takes two steps, a first call and a repeat, and the repeat yields the
        /// measurement. The same data then comes back through the FieldWhite download.
        /// </summary>
        [Fact]
        public void CalibratesWhiteAndDownloadsTheCalibrationMeasurement()
        {
            _device.Sample = Sample(0.9f);
            Assert.True(_driver.CalibrateWhiteFirst());
            Assert.True(_driver.CalibrateWhiteRepeat(out var measurement));
            AssertSample(_device.Sample, measurement);
            Assert.True(_driver.IsCalibrated());
            AssertSample(_device.Sample, _driver.DownloadCalibrationMeasurement(DownloadCalibrationType.FieldWhite));
            Assert.True(_driver.GetDeviceStatistics().WasLastCalibrationOk);
        }

        [Fact]
        public void CalibratesGreen()
        {
            Calibrated();
            _device.Sample = Sample(0.3f);
            Assert.True(_driver.CalibrateGreenFirst());
            Assert.True(_driver.CalibrateGreenRepeat(out var measurement));
            // The comparison allows for float-to-double widening: 0.3f widens to about 0.30000001,
            // which equals 0.3 when rounded to 5 decimal places.
            Assert.Equal(0.3, measurement.GetMeasurementData().ReflectionData[0].Values[0], 5);
            Assert.True(_driver.GetCalibrationStatus().IsGreenCheckValid());
        }

        [Fact]
        public void CalibrationOutsideThresholdFails()
        {
            _device.Sample = Sample(0.9f);
            Assert.True(_driver.CalibrateWhiteFirst());
            // A repeat at 0.5 after a first reading at 0.9 lies outside the accepted threshold.
            _device.Sample = Sample(0.5f);
            Assert.False(_driver.CalibrateWhiteRepeat(out var measurement));
            // A failed repeat gives a null measurement and records the calibration as not ok in
            // the statistics.
            Assert.Null(measurement);
            Assert.False(_driver.GetDeviceStatistics().WasLastCalibrationOk);
        }

        [Fact]
        public void MeasuresAndDownloadsLastMeasurementWithHistogram()
        {
            Calibrated();
            _device.Sample = Sample(0.4f);
            var measured = _driver.Measure();
            AssertSample(_device.Sample, measured);
            // A plain Measure carries no histograms. Only DownloadLastMeasurement(true) fills
            // them, flattened here to 1 through 6.
            Assert.Null(measured.Histograms);
            Assert.InRange((DateTime.Now - measured.Date).TotalSeconds, -2, 2);
            var withHistogram = _driver.DownloadLastMeasurement(true);
            AssertSample(_device.Sample, withHistogram);
            Assert.Equal(new[] { 1u, 2u, 3u, 4u, 5u, 6u }, withHistogram.Histograms.SelectMany(h => h));
        }

        [Fact]
        public void RefusesToMeasureWhenNotCalibrated()
        {
            // Without calibration the driver refuses before sending anything, which is a
            // CommandException. With requireCalibration false the command reaches the device,
            // which answers with the not-calibrated error code.
            Assert.Throws<CommandException>(() => _driver.Measure());
            var error = Assert.Throws<DeviceErrorException>(() => _driver.Measure(requireCalibration: false));
            Assert.Equal(CALLABEXErrorCodes.ERROR_NOT_CALIBRATED, error.Code);
        }

        [Fact]
        public void ResendsABadDownloadChunk()
        {
            Calibrated();
            _device.Sample = Sample(0.4f);
            // The simulator corrupts the chunk at index 1. The driver must request it again,
            // exactly once, and still rebuild the full sample.
            _device.CorruptChunkAt = 1;
            AssertSample(_device.Sample, _driver.Measure());
            Assert.Equal(1, _device.ChunksResent);
        }

        [Fact]
        public void CreatesGetsAndListsWorklistItems()
        {
            var created = _driver.CreateWorklistItem("Door", "L1", "L2");
            _driver.CreateWorklistItem("Hood");
            _driver.CreateWorklistItem("Roof");
            // The first created item gets Order 1.
            Assert.Equal(("Door", "L1", "L2", 1), (created.Name, created.Label1, created.Label2, created.Order));
            Assert.Equal("Door", _driver.GetWorkListItem(created.Id).Name);
            // Status is read first, and the worklist's InstrumentSerial is then expected to carry
            // that serial.
            _driver.GetInstrumentStatus();
            var worklist = _driver.GetWorklistWithoutMeasurements();
            Assert.Equal(new[] { "Door", "Hood", "Roof" }, worklist.Select(r => r.Name));
            Assert.Equal("CBX000000042", worklist.InstrumentSerial);
        }

        [Fact]
        public void UpdatesDeletesAndClearsWorklistItems()
        {
            // Items added straight to the simulator get ids 1 to 3 in insertion order. Updating id
            // 3 to order 1 renames it "C2" and sets Label2 to "x", leaving Label1 at null.
            // Deleting id 1 ("A") then leaves C2 followed by B.
            foreach (var name in new[] { "A", "B", "C" }) _device.AddWorklistItem(name);
            var updated = _driver.UpdateWorklistItem(3, 1, "C2", null, "x");
            Assert.Equal(("C2", 1, "x"), (updated.Name, updated.Order, updated.Label2));
            Assert.Equal(new[] { "C2", "B" }, _driver.DeleteWorklistItem(1).Select(r => r.Name));
            Assert.True(_driver.ClearWorklist());
            Assert.Empty(_driver.GetWorklistWithoutMeasurements());
        }

        [Fact]
        public void SetsWorklistNames()
        {
            // Creates thirty names, "Panel 01" through "Panel 30", and checks that they come back
            // in the same order.
            var names = Enumerable.Range(1, 30).Select(i => $"Panel {i:D2}").ToArray();
            Assert.Equal(names, _driver.SetWorklist(names).Select(r => r.Name));
        }

        [Fact]
        public void RefusesWorklistNamePastTheLimit()
        {
            Assert.Throws<ArgumentException>(() => _driver.CreateWorklistItem(new string('n', 33)));
            // A 33-character name is rejected on the driver side, because no worklist command ever
            // reaches the simulator.
            Assert.DoesNotContain(_device.Received, r => r.Contains("worklist"));
        }

        [Fact]
        public void MeasuresAWorklistItem()
        {
            Calibrated();
            _device.AddWorklistItem("A");
            _device.AddWorklistItem("B");
            _device.Sample = Sample(0.6f);
            // Measures worklist item 2, which is "B".
            var record = _driver.PerformWorklistMeasurement(2);
            Assert.Equal(("B", true), (record.Name, record.HasMeasurement));
            AssertSample(_device.Sample, record.Measurement);
            var worklist = _driver.GetWorklist();
            // GetWorklist includes measurements: item A was never measured and stays null, while B
            // holds the sample.
            Assert.Null(worklist[0].Measurement);
            AssertSample(_device.Sample, worklist[1].Measurement);
        }

        [Fact]
        public void UpdatesSecondaryFirmware()
        {
            // Byte values follow i * 7 wrapped modulo 256, so the 700-byte image is not uniform
            // and the transfer must be byte-exact.
            var image = Enumerable.Range(0, 700).Select(i => (byte)(i * 7)).ToArray();
            Assert.True(_driver.UpdateSecondaryFirmware(image));
            Assert.Equal(image, _device.SecondaryFirmware);
        }

        [Fact]
        public void UpdatesMainFirmware()
        {
            var image = Enumerable.Range(0, 600).Select(i => (byte)(i * 3)).ToArray();
            // Not awaited: the command sleeps 25 s after the transfer (see MainFirmwareLast).
            Task.Run(() => _driver.UpdateMainFirmware(image));
            // Waits up to 5000 ms for the simulator to hold the full image. The background task
            // keeps running after this test ends.
            Assert.True(SpinWait.SpinUntil(() => _device.MainFirmware != null, 5000));
            Assert.Equal(image, _device.MainFirmware);
        }

        [Fact]
        public void RaisesCommandEvents()
        {
            var events = new List<string>();
            _driver.CommandExecutionStarted += a => events.Add("started " + a.Command);
            _driver.CommandExecutionFinished += a => events.Add("finished " + a.Command);
            _driver.GetTime();
            // Started and finished fire in that order, each carrying the command name.
            Assert.Equal(new[] { "started GetTime", "finished GetTime" }, events);

            CommandExecutionEventArgs failed = null;
            _driver.CommandExecutionFailed += a => failed = a;
            // DownloadLastMeasurement with nothing stored returns null instead of throwing. The
            // failure reaches callers only through the CommandExecutionFailed event, whose inner
            // exception carries the NO_DATA device error.
            Assert.Null(_driver.DownloadLastMeasurement());
            Assert.Equal("Download", failed.Command);
            var error = Assert.IsType<DeviceErrorException>(failed.Exception.InnerException);
            Assert.Equal(CALLABEXErrorCodes.ERROR_NO_DATA, error.Code);
        }
    }
}
