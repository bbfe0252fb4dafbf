/*
 * Runs the SelveRa drivers for the DF110, SF600, DC800 and DC200 against SelveRaDevice instances
 * started inside each test. Connect starts a device, points the port settings at its PortPath and
 * connects a driver whose data folder is this instance's temporary directory. Tests then check the
 * driver's parsed replies together with the raw commands the device logged in Received. Prepare
 * gives the calibration and white-reference order that Measure needs. xUnit builds a new class
 * instance for every test, so each test gets its own folder and device list, and Dispose stops the
 * devices and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AN.Drivers.SelveRa;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using Stubs.SelveRa;
using Xunit;

namespace Fractal.Tests.SelveRa
{
    /// <summary>The driver jobs against the stand-in device; one collection, since the serial driver is a process-wide singleton.</summary>
    [Collection("SelveRa")]
    public class SelveRaDriverTests : IDisposable
    {
        /// <summary>
        /// Drivers write their calibration and reference XML files here;
        /// CalibrateWhite_SavesTheCalibrationFile reads one back by name.
        /// </summary>
        private readonly string _data = Directory.CreateTempSubdirectory("selvera").FullName;
        /// <summary>
        /// Holds every device Connect starts, so that Dispose can stop all of them even after a
        /// failed assertion.
        /// </summary>
        private readonly List<SelveRaDevice> _devices = new List<SelveRaDevice>();

        public void Dispose()
        {
            // Stops the devices first; the recursive delete then removes whatever files the
            // drivers left in the folder.
            _devices.ForEach(d => d.Stop());
            Directory.Delete(_data, true);
        }

        /// <summary>A driver connected to a new stand-in of its model; port settings without DTR/RTS (a pty rejects them).</summary>
        private T Connect<T>(Func<string, T> create, string model, out SelveRaDevice device,
            SelveRaPortSettings settings = null) where T : BaseDriver
        {
            device = SelveRaDevice.Start(model);
            _devices.Add(device);
            // Only fills in defaults when the caller passes no settings; a caller's ReadTimeout or
            // SyncTimeout is kept.
            settings ??= new SelveRaPortSettingsSerial { ReadTimeout = 2 };
            // Always overwrites the port name, so callers never set it themselves and each driver
            // reaches its own device.
            settings.PortName = device.PortPath;
            // A factory delegate is taken so that one helper serves every driver type, each built
            // on this test's data folder.
            var driver = create(_data);
            driver.Connect(new SelveRaConnection(new SelveRaSetupInformation
                { DeviceModel = model, SerialNumber = device.SerialNumber, PortSettings = settings }));
            return driver;
        }

        /// <summary>Black and white calibration (SCI) and the tile's white reference saved, as a user prepares to measure.</summary>
        private static void Prepare(DriverSF600 driver)
        {
            // Black has to come before white; the calibration tests show that black alone leaves
            // IsCalibrated false.
            Assert.True(driver.CalibrateBlack(SpecularComponent.SCI));
            Assert.True(driver.CalibrateWhite(SpecularComponent.SCI));
            // Measure_WithoutReferenceFiles_Throws shows that a measurement without this saved
            // reference fails.
            driver.SaveWhiteReference(driver.ExtractWhiteReference(SpecularComponent.SCI));
        }

        [Fact]
        public void Scan_FallsBackToTheOsPortList()
        {
            // WMI throws on Linux; the OS lists no pseudo-terminal, so no instrument is found here.
            var driver = new DriverSF600(_data);
            Assert.Empty(driver.GetInstruments(true));
            Assert.NotNull(driver.Connections);
            // The port-number lookup also finds nothing when no OS port is listed.
            Assert.Empty(driver.GetInstrumentByPort(3, true));
        }

        [Fact]
        public void ConnectAndDisconnect()
        {
            var driver = Connect(p => new DriverDF110(p), "DF110", out _);
            Assert.True(driver.IsConnected());
            Assert.Equal("DF110", driver.CurrentConnection.InstrumentSetupInformation.DeviceModel);

            driver.Disconnect();
            Assert.False(driver.IsConnected());
            Assert.Null(driver.CurrentConnection);
            // Once disconnected, a command fails with a SelveRaException and reaches no port.
            Assert.Equal("No connection with instrument.",
                Assert.Throws<SelveRaException>(() => driver.GetInstrumentStatus()).Message);
        }

        [Fact]
        public void Status_WithSettingsFromAnArgumentString()
        {
            // The string form used to leave StopBits.None, which the port refuses to open with.
            var driver = Connect(p => new DriverSF600(p), "SF600", out _, new SelveRaPortSettingsSerial("timeout=2,baud=19200"));
            var status = driver.GetInstrumentStatus();
            Assert.Equal(SpecPortSetting.Included, status.SpecPort);
            Assert.Equal(CalibrationSetting.NotCalibrated, status.Calibration);
            Assert.Equal(ModelType.DC800OrSF600, status.ModelType);
            Assert.Equal("2.70", status.FirmwareVersion);
        }

        [Fact]
        public void Status_WithoutSync_WhenAnInitializerSetsSyncTimeoutZero()
        {
            // A SyncTimeout of zero skips the sync step; the status must still arrive and parse.
            var driver = Connect(p => new DriverDF110(p), "DF110", out _, new SelveRaPortSettingsSerial { ReadTimeout = 2, SyncTimeout = 0 });
            Assert.Equal(FilterSetting.NoFiltering, driver.GetInstrumentStatus().Filter);
        }

        [Fact]
        public void StatusExtended_OnDC800()
        {
            var driver = Connect(p => new DriverDC800(p), "DC800", out var device);
            driver.CalibrateBlack(SpecularComponent.SCI);
            driver.CalibrateWhite(SpecularComponent.SCI);

            var status = driver.GetInstrumentStatusExtended();
            Assert.Equal(device.SerialNumber, status.SerialNumber);
            Assert.Equal(CalibrationSetting.Reflection, status.SelveraStatus.Calibration);
            Assert.Equal("08", status.CalibrationTimeInterval);
            // An interval of "08" hours is 480 minutes; the range allows one minute to tick by
            // between the calibration and the status read.
            Assert.InRange(int.Parse(status.RemainingCalibrationTime), 479, 480);
        }

        [Fact]
        public void CalibrationStatus_FollowsTheInstrument()
        {
            var driver = Connect(p => new DriverSF600(p), "SF600", out _);
            // A new device starts uncalibrated.
            Assert.False(driver.IsCalibrated());

            driver.CalibrateBlack(SpecularComponent.SCE);
            driver.CalibrateWhite(SpecularComponent.SCE);
            var status = driver.GetCalibrationStatus();
            Assert.Equal(MeasurementModes.Reflection, status.MeasurementMode);
            Assert.Equal(SpecPortSetting.Excluded, status.SpecularSettings);
            // Calibrated only after both black and white, here in SCE, which the status reports as
            // specular excluded.
            Assert.True(driver.IsCalibrated());
        }

        [Fact]
        public void CalibrateBlack()
        {
            var driver = Connect(p => new DriverDF110(p), "DF110", out var device);
            Assert.True(driver.CalibrateBlack(SpecularComponent.SCI));
            // The device logs commands verbatim and in order, so any change in command text or
            // framing shows up here.
            Assert.Equal(new[] { "R  y", "GI  ", "B4R " }, device.Received);
            Assert.Equal(CalibrationSetting.BlackCalibrationMeasurement, driver.GetCalibrationStatus().CalibrationSettings);
            // The status records the black step, but the instrument is not yet calibrated.
            Assert.False(driver.IsCalibrated());
        }

        [Fact]
        public void CalibrateWhite_SavesTheCalibrationFile()
        {
            var driver = Connect(p => new DriverSF600(p), "SF600", out var device);
            driver.CalibrateBlack(SpecularComponent.SCE);
            Assert.True(driver.CalibrateWhite(SpecularComponent.SCE));

            var calibration = driver.CurrentConnection.CalibrationMeasurementSE;
            Assert.Equal(31, calibration.Data.Length);
            // The file name is CALIBRATIONSE followed by the serial number; its reloaded data must
            // equal the connection's data element for element.
            using (var file = File.OpenRead(Path.Combine(_data, $"CALIBRATIONSE{device.SerialNumber}.xml")))
                Assert.Equal(calibration.Data, SelveRaMeasurement.LoadXml(file).Data);
            // The white calibration also switches the device's calibration LED.
            Assert.Equal('G', device.CalibrationLed);
            Assert.True(driver.IsCalibrated());
        }

        [Fact]
        public void Measure_GivesTheReferenceCorrectedSpectrum()
        {
            var driver = Connect(p => new DriverSF600(p), "SF600", out var device);
            Prepare(driver);
            // Values run from 0.2 at index 0 to 0.8 at index 30 in steps of 0.02; after reference
            // correction they must come back to four decimals.
            device.Sample = Enumerable.Range(0, 31).Select(i => 0.2 + 0.02 * i).ToArray();

            var measurement = driver.Measure(2, SpecularComponent.SCI);
            Assert.Equal(31, measurement.Data.Length);
            for (var i = 0; i < 31; i++) Assert.Equal(device.Sample[i], measurement.Data[i], 4);
        }

        [Fact]
        public void WhiteReference_ExtractSaveAndLoad()
        {
            var driver = Connect(p => new DriverSF600(p), "SF600", out var device);
            var reference = driver.ExtractWhiteReference(SpecularComponent.SCE);
            // For SCE the reference at each of the 31 points is the tile value minus the device's
            // Gloss.
            for (var i = 0; i < 31; i++) Assert.Equal(device.WhiteTile[i] - device.Gloss, reference.Data[i], 6);

            driver.SaveWhiteReference(reference);
            var setup = driver.CurrentConnection.InstrumentSetupInformation;
            // A new connection from the same setup starts empty; LoadReferenceFiles fills it from
            // the saved file, so the save and load round trip is checked.
            var loaded = new SelveRaConnection(setup);
            driver.LoadReferenceFiles(setup, loaded);
            Assert.Equal(reference.Data, loaded.ReferenceMeasurementSE.Data);
            Assert.Equal(SpecularComponent.SCE, loaded.ReferenceMeasurementSE.SpecularComponent);
        }

        [Fact]
        public void UVFilter_ResetsTheCalibration()
        {
            var driver = Connect(p => new DriverDC800(p), "DC800", out var device);
            driver.CalibrateBlack(SpecularComponent.SCI);
            driver.CalibrateWhite(SpecularComponent.SCI);

            Assert.Contains("Filter: Cutoff420nm", driver.SetUVFiltering(2));
            // Skipping the five commands sent before SetUVFiltering leaves the filter command and
            // the two that follow it, which clear the calibration.
            Assert.Equal(new[] { "F002", "ZYRC", "HC  " }, device.Received.Skip(5));
            Assert.False(driver.IsCalibrated());
        }

        [Fact]
        public void UVFilter_PositionFromFourIsZeroPadded()
        {
            var driver = Connect(p => new DriverDC800(p), "DC800", out var device);
            // The stand-in has positions 0 to 3 only, so it refuses the position once it reads it.
            Assert.Throws<CommandException>(() => driver.SetUVFiltering(7));
            // Position 7 is still sent zero-padded to three digits before the device refuses it.
            Assert.Contains("F007", device.Received);
        }

        [Fact]
        public void LedsAndTestCommand()
        {
            var driver = Connect(p => new DriverDC200(p), "DC200", out var device);
            Assert.True(driver.SetCalibrationLED(DC200CalibrationLED.Red));
            Assert.True(driver.SetServiceLED(DC200ServiceLED.Yellow));
            // The tuple checks both LEDs in one assertion.
            Assert.Equal(('R', 'Y'), (device.CalibrationLed, device.ServiceLed));

            var reply = driver.TestCommand("TY   ");
            // The reply holds the model name space-padded in ten characters at offset 42, and it
            // ends with a colon and CRLF.
            Assert.Equal("DC200", reply.Substring(42, 10).TrimEnd());
            Assert.EndsWith(":\r\n", reply);
        }

        [Fact]
        public void CommandEvents()
        {
            var driver = Connect(p => new DriverDF110(p), "DF110", out _);
            var events = new List<string>();
            driver.CommandExecutionStarted += e => events.Add("started " + e.Command);
            driver.CommandExecutionFinished += e => events.Add("finished " + e.Command);
            driver.CommandExecutionFailed += e => events.Add("failed " + e.Command + " " + e.Exception.GetType().Name);

            driver.GetCalibrationStatus();
            // On DF110 a rejected test command returns null instead of throwing; the events list
            // shows it reported under the GetInstrumentStatus name, failing with a
            // CommandException, then finishing with an empty command.
            Assert.Null(driver.TestCommand("QQ  "));
            Assert.Equal(new[]
            {
                "started GetCalibrationStatus", "finished GetCalibrationStatus",
                "started GetInstrumentStatus", "failed GetInstrumentStatus CommandException", "finished "
            }, events);
        }

        [Fact]
        public void RejectedCommand_Throws()
        {
            var driver = Connect(p => new DriverDC800(p), "DC800", out _);
            // DC800 has no LEDs: the instrument answers "?".
            var e = Assert.Throws<CommandException>(() => driver.TestCommand("LCG"));
            // GetBaseException reaches the innermost message, which names the rejected command.
            Assert.StartsWith("Invalid or unsupported command (LCG", e.GetBaseException().Message);
        }

        [Fact]
        public void DamagedReply_IsFetchedAgain()
        {
            var driver = Connect(p => new DriverSF600(p), "SF600", out var device);
            // The status arrives with 'R' (calibrated) for 'N' under the true reply's checksum.
            device.DamageNextReply = true;
            // A damaged reply would read as calibrated; NotCalibrated shows it was discarded and
            // the status was fetched again.
            Assert.Equal(CalibrationSetting.NotCalibrated, driver.GetInstrumentStatus().Calibration);
        }

        [Fact]
        public void Measure_OnAnUncalibratedInstrument_ReportsTheCalibrationError()
        {
            var driver = Connect(p => new DriverSF600(p), "SF600", out _);
            Prepare(driver);
            // The reference files stay in place, so the driver does send the measurement, and the
            // device's error comes back as the inner exception.
            driver.ResetCalibration(ResetCalibrationType.AllCalibrations);

            var e = Assert.Throws<CommandException>(() => driver.Measure(2, SpecularComponent.SCI));
            Assert.Equal("Instrument not calibrated.", e.InnerException.Message);
        }

        [Fact]
        public void Measure_WithoutReferenceFiles_Throws()
        {
            var driver = Connect(p => new DriverSF600(p), "SF600", out _);
            // Without Prepare the connection holds no SCI calibration data, and the driver's own
            // check throws.
            Assert.Equal("No calibration data for specular included available in connection.",
                Assert.Throws<SelveRaException>(() => driver.Measure(2, SpecularComponent.SCI)).Message);
        }
    }
}
