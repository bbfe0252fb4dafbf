/*
 * Request to create a worklist item. The name key is always written, even when Name is null, while
 * lbl1 and lbl2 are left out when their values are null.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistCreateItemCommandData : WorklistBaseCommandData
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "lbl1", NullValueHandling = NullValueHandling.Ignore)]
        public string Label1 { get; set; }
        [JsonProperty(PropertyName = "lbl2", NullValueHandling = NullValueHandling.Ignore)]
        public string Label2 { get; set; }

        public override string ToString()
        {
            return "cmd: " + Cmd + ", Name: " + Name + ", Label1: " + Label1 + ", Label2: " + Label2;
        }
    }
}
