/*
 * Request to set the device clock from Timestamp, which is sent under the timestamp key.
 */
using System;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class SetTimeCommandData : BaseCommandData
    {
        public override string Cmd => "time";
        [JsonProperty(PropertyName = "timestamp")]
        public long Timestamp { set; get; }

        /// <summary>
        /// Converted through Utils and then to local time; it is used only for the readable form in
        /// ToString.
        /// </summary>
        public DateTime TimeStampAsDateTime => Utils.UnixTimeStampToUtcDateTime(Timestamp).ToLocalTime();

        public override string ToString()
        {
            return $"cmd: {Cmd}, timeStamp: {Timestamp}({TimeStampAsDateTime:U})";
        }
    }
}
