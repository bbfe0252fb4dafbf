/*
 * Firmware reply with main and sub version strings; GetDeviceInfoCommandData reads it from the
 * second reply line.
 */
namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class GetFirmwareCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "fw_ver";
        public string Main { get; set; }
        public string Sub { get; set; }

        public override string ToString()
        {
            return "cmd: " + this.Cmd + ", Main " + this.Main + ", Sub " + this.Sub;
        }
    }
}
