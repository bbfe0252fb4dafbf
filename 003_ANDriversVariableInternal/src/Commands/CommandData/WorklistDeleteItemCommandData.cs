/*
 * Worklist request that sends the Delete value under the delete key, with Cmd "worklist".
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistDeleteItemCommandData : WorklistBaseCommandData
    {
        [JsonProperty(PropertyName = "delete")]
        public int Delete { get; set; }

        public override string ToString()
        {
            return $"cmd: {Cmd}, Delete: {Delete}";
        }
    }
}
