/*
 * Carries the "ack" flag sent with a command name. It defaults to 1 until a caller changes it.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class AcknowledgeCommandData : BaseCommandData
    {
        [JsonProperty(PropertyName = "ack")]
        public int Acknowledge { get; set; } = 1;

        public AcknowledgeCommandData(string cmd) : base(cmd)
        {
        }

        public override string ToString()
        {
            return $"cmd: {this.Cmd}, ack:{this.Acknowledge}";
        }
    }
}
