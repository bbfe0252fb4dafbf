using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Carries one download transfer reply; the integer flags are 0 or 1 as the device sends them
    /// rather than bools, so callers compare against 1.
    /// </summary>
    internal class DownloadResultCommandData : BaseCommandData
    {
        public string Payload { get; set; }
        public int Checksum { get; set; }
        /// <summary>
        /// [Download setup] "-1"
        ///  or
        ///  [Download type GLANCE, TODAY or HISTOGRAM] 0 up to more than one packet may be call in a download transfercommand data in a single download transaction;
        ///  or 
        /// [Download type GLANCE, TODAY, or HISTOGRAM] "1" for the last download transfer command in a download transaction
        /// </summary>
        [JsonProperty(PropertyName = "chunk_end")]
        public int IsChunkEnd { set; get; }
        /// <summary>
        /// Only set if is_worklist_item: 0
        /// </summary>
        [JsonProperty(PropertyName = "is_last")]
        public int IsLast { set; get; }
        /// <summary>
        /// [Download type GLANCE only - possible the only time] 0 if payload itemId is a measurement. 1 if payload contains worklist item.
        /// </summary>
        [JsonProperty(PropertyName = "is_worklist_item")]
        public int IsWorklistItem { set; get; }
        /// <summary>
        /// [Download type GLANCE only] 0 if payload Worklist item is not worklist Item description. Otherwise 1.
        /// </summary>
        [JsonProperty(PropertyName = "is_worklist_desc")]
        public int IsWorklistDescription { set; get; }

        /// <summary>
        /// Payload is written out in full, so a large download chunk makes a long trace line.
        /// </summary>
        public override string ToString()
        {
            return $"cmd: {Cmd}, hunkEnd: {IsChunkEnd}, IsLast: {IsLast}, Payload: {Payload}";
        }
    }
}
