/*
 * Holds one DFU transfer message. The caller gives the command name, and the optional start, size,
 * checksum, data and end fields are filled as a given message needs.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class DfuCommandData : BaseCommandData
    {
        public override string Cmd { get; set; }
        
        /// <summary>
        /// NullValueHandling.Ignore leaves an unset field out of the JSON entirely instead of
        /// writing null. It applies to all five optional fields here.
        /// </summary>
        [JsonProperty(PropertyName = "start", NullValueHandling = NullValueHandling.Ignore)]
        public int? Start { get; set; }

        [JsonProperty(PropertyName = "size", NullValueHandling = NullValueHandling.Ignore)]
        public int? Size { get; set; }

        [JsonProperty(PropertyName = "checksum", NullValueHandling = NullValueHandling.Ignore)]
        public int? Checksum { get; set; }

        [JsonProperty(PropertyName = "data", NullValueHandling = NullValueHandling.Ignore)]
        public string Data { get; set; }

        [JsonProperty(PropertyName = "end", NullValueHandling = NullValueHandling.Ignore)]
        public int? End { get; set; }

        /// <summary>
        /// No base constructor argument is passed, so Cmd is set here after the parameterless base
        /// constructor runs.
        /// </summary>
        public DfuCommandData(string cmd)
        {
            Cmd = cmd;
        }

        /// <summary>
        /// Overrides the base, which returns true, to return false for these messages.
        /// </summary>
        public override bool LogCommandTransmissionInformation()
        {
            return false;
        }

        public override string ToString()
        {
            return $"cmd: {Cmd}, start: {Start}, size: {Size}, checksum: {Checksum}, data: {Data}, end: {End}";
        }
    }
}
