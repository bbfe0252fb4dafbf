/*
 * Holds the device-type request and reply. Cmd defaults to "device_type", the "dt" field maps to
 * CallabexDeviceType, and Token carries no JsonProperty attribute.
 */
using AN.Drivers.Variable.Interfaces.Enums;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class DeviceTypeCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "device_type";

        [JsonProperty(PropertyName = "dt")]
        public CallabexDeviceType DeviceType { get; set; }

        public long Token { get; set; }

        public override string ToString()
        {
            return $"cmd: {Cmd}, GetDeviceType: {DeviceType}, Token {Token})";
        }
    }
}
