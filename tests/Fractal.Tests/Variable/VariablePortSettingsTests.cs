/*
 * Checks that a comma-separated argument string overrides USB port defaults and that the port name
 * is taken from a full port name. Also checks that turning on instrument auto-detection without
 * WMI throws a driver error and leaves the flag off.
 */
using System.IO.Ports;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Internal;
using AN.Drivers.Variable.Internal.Info;
using Xunit;

namespace Fractal.Tests.Variable
{
    public sealed class VariablePortSettingsTests
    {
        [Fact]
        public void ArgumentsApplyOverTheUsbDefaultsAndCloneKeepsThePort()
        {
            var settings = new VariablePortSettingsUSB("baud=57600,stopbits=Two");
            // Baud rate and stop bits come from the arguments, while DTR and RTS keep their USB
            // defaults of true.
            Assert.Equal((57600, StopBits.Two, true, true), (settings.BaudRate, settings.StopBits, settings.DtrEnable.Value, settings.RtsEnable.Value));

            // A port the scanner found in the OS list (no WMI): opened by its path.
            settings.UpdatePort(-1, "SerialPort(/dev/ttyACM0)");
            // The clone keeps both the full name and the path taken from inside the parentheses.
            var clone = settings.Clone();
            Assert.Equal(("SerialPort(/dev/ttyACM0)", "/dev/ttyACM0"), (clone.PortFullName, clone.PortName));
            // The port name is the text inside the parentheses of the display name, here "COM3".
            settings.UpdatePort(3, "USB Serial Device (COM3)");
            Assert.Equal("COM3", settings.PortName);
        }

        [Fact]
        public void AutoDetectionWithoutWmiFailsAsADriverError()
        {
            using (var driver = new VariableDriver())
            {
                // The failed registration leaves EnableInstrumentAutoDetection false.
                var error = Assert.Throws<VariableException>(() => driver.EnableInstrumentAutoDetection = true);
                Assert.Equal("Device registration failed", error.Message);
                Assert.False(driver.EnableInstrumentAutoDetection);
            }
        }
    }
}
