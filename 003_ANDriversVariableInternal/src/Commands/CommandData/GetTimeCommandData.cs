using System;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Get the time as seconds since (UNIX-epoch)
    /// </summary>
    internal class GetTimeCommandData : BaseCommandData
    {
        /// <summary>
        /// Reads the device clock; CurrentTime converts it to the local zone of this machine.
        /// </summary>
        public override string Cmd { get; set; } = "time";

        /// <summary>
        /// Seconds since (UNIX-epoch)
        /// </summary>
        [JsonProperty(PropertyName = "current_time")]
        public uint CurrentUnixTime { set; get; }

        public DateTime CurrentTime => Utils.UnixTimeStampToUtcDateTime(CurrentUnixTime).ToLocalTime();

        public override string ToString()
        {
            return $"cmd: {Cmd}, current_time: {CurrentUnixTime}({CurrentTime:U})";
        }
    }
}
