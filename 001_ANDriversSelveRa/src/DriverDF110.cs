/*
 * Driver for the 100/110 instrument models, built on BaseDriver with default serial and USB port
 * settings. Both instrument lookups run the base device scan, then keep only connections whose
 * reported device model contains "100" or "110".
 */
using AN.Drivers.SelveRa.Info;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AN.Drivers.SelveRa
{
    /// <summary>
    /// SelveRa 100/110 implementation
    /// </summary>
    public sealed class DriverDF110 : BaseDriver
    {
        /// <summary>
        /// The lookups below match on the substrings "100" and "110" rather than comparing against
        /// this whole value.
        /// </summary>
        private const string Model = "100/110";
        protected override string DeviceModel => Model;

        protected override SelveRaPortSettings PortSettingsSerial { get; set; } = new SelveRaPortSettingsSerial();
        protected override SelveRaPortSettings PortSettingsUsb { get; set; } = new SelveRaPortSettingsUSB();

        public DriverDF110(string dataPath = null, SelveRaPortSettings portSettings = null) : base(dataPath, portSettings)
        {
            Trace.TraceInformation($"Initialized port settings and data path for {DeviceModel}.");
        }

        public override IEnumerable<SelveRaConnection> GetInstruments(bool rescan = false)
        {
            // The match is case-sensitive, so any reported model holding either substring, such as
            // "100/110", is kept.
            return ScanDevices(rescan).Where(c => c.InstrumentSetupInformation.DeviceModel.Contains("100") ||
                                            c.InstrumentSetupInformation.DeviceModel.Contains("110"));
        }

        public override IEnumerable<SelveRaConnection> GetInstrumentByPort(ushort portNumber, bool rescan = false)
        {
            return ScanDevices(portNumber, rescan).Where(c => c.InstrumentSetupInformation.DeviceModel.Contains("100") ||
                                            c.InstrumentSetupInformation.DeviceModel.Contains("110"));
        }
    }
}
