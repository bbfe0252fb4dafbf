/*
 * Worklist clear request. ClearAll starts at 1 and is always serialized, because it has no
 * null-ignore setting.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistClearCommandData : WorklistBaseCommandData
    {
        /// <summary>
        /// Defaults to 1
        /// </summary>
        [JsonProperty(PropertyName = "clear_all")]
        public int ClearAll { get; set; } = 1;

        public override string ToString()
        {
            return $"cmd: {Cmd}, ClearAll: {ClearAll}";
        }
    }
}
