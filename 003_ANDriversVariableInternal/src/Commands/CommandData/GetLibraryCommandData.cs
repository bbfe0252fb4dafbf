/*
 * Library reply holding a version number and a build timestamp in UNIX-epoch seconds.
 * GetDeviceInfoCommandData reads it from the seventh reply line and copies Version and
 * TimeStampUtc.
 */
using System;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class GetLibraryCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "lib";

        [JsonProperty(PropertyName = "version")]
        public uint Version { set; get; }
        /// <summary>
        /// UNIX epoch in seconds
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public uint TimeStamp { set; get; }

        /// <summary>
        /// Converted through Utils on every read rather than stored.
        /// </summary>
        public DateTime TimeStampUtc => Utils.UnixTimeStampToUtcDateTime(TimeStamp);
        public override string ToString()
        {
            return $"cmd: {Cmd}, Version {Version}, TimeStamp: {TimeStampUtc}";
        }
    }
}
