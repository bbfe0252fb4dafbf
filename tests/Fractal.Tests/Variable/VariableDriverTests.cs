using System;
using System.Linq;
using AN.Drivers.Variable.Internal;
using AN.Drivers.Variable.Internal.Info;
using Stubs.Variable;
using Xunit;

namespace Fractal.Tests.Variable
{
    [Collection("Variable")]
    public sealed class VariableDriverTests : IDisposable
    {
        private readonly CallabexDevice _device = new CallabexDevice();
        private readonly VariableDriver _driver = new VariableDriver();

        public VariableDriverTests()
        {
            // A pty rejects DTR/RTS, so they stay unset; the device path is the port name.
            var settings = new VariablePortSettingsUSB { PortFullName = _device.PortPath, DtrEnable = null, RtsEnable = null };
            _driver.Connect(_driver.CreateConnection(new SetupInformation { PortSettings = settings }));
        }

        public void Dispose()
        {
            _driver.Dispose();
            _device.Dispose();
        }

        [Fact]
        public void ConnectsAndReadsDeviceInfo()
        {
            Assert.True(_driver.IsConnected());
            var status = _driver.GetInstrumentStatus();
            Assert.Equal("CBX000000042", status.SerialNumber);
            Assert.Equal("2.4.1:1.7", status.FirmwareVersion);
            Assert.Equal("CALLABEX, HW1", status.CallabexFullModelName);
            Assert.False(status.CalibrationStatus.IsCalibrated());
        }
    }
}
