/*
 * Plain settable container for an instrument's identity, firmware versions, port settings and
 * status; SelveRaConnection copies its PortSettings and formats its name, model and serial number.
 */
namespace AN.Drivers.SelveRa.Info
{
    public class SelveRaSetupInformation
    {
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string SerialNumber { get; set; }
        public string SerialNumberSP2000 { get; set; }
        public string FirmwareVersion { get; set; }
        public string FirmwareBootloaderVersion { get; set; }
        public SelveRaPortSettings PortSettings { get; set; }
        public ISelveRaStatus InstrumentStatus { get; set; }
    }
}
