/*
 * Serial-number reply; GetDeviceInfoCommandData reads it from the first reply line.
 */
namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class GetSerialCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "ser";
        public string Serial { get; set; }
        public override string ToString()
        {
            return "cmd: " + Cmd + ", Serial " + Serial;
        }
    }
}
