using System;
using Newtonsoft.Json;
using AN.Drivers.Variable.Internal.Enums;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Starts a download; Cmd is fixed to "download" and has no setter, so deserialization cannot
    /// change it.
    /// </summary>
    internal class DownloadSendCommandData : BaseCommandData
    {
        public override string Cmd => "download";
        /// <summary>
        /// 0 for last
        /// 1 if you want to download in chunks, transfer command will have the chunk_end parameter set.
        /// </summary>
        [JsonProperty(PropertyName = "last")]
        public int Last { set; get; } = 1;
        /// <summary>
        /// Type of download to start
        /// </summary>
        [JsonProperty(PropertyName = "dl_type")]
        public DownloadType DownloadType { set; get; }
        /// <summary>
        /// Worklist item Id or the measurement Timestamp Id.
        /// Set at the library timestamp if requesting a GLANCE or HISTOGRAM and no worklist item ID is supplied.
        /// Else -1 for today and histograms.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { set; get; }
        /// <summary>
        /// Defaults to false
        /// </summary>
        [JsonProperty(PropertyName = "histo")]
        public int Histogram { set; get; }

        public override string ToString()
        {
            return $"cmd: {Cmd}, Last: {Last}, DownloadType: {DownloadType}, Id: {Id}, Histogram: {Histogram}";
        }
    }
}
