/*
 * Request for one worklist item by id. Id is sent as -1 unless a caller sets it.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistGetItemSendCommandData : WorklistBaseCommandData
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; } = -1;

        public override string ToString()
        {
            return $"cmd: {Cmd}, Id: {Id}";
        }
    }
}
