/*
 * Request carrying a sequence of names, serialized as a JSON array under the names key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistSetCommandData : WorklistBaseCommandData
    {
        [JsonProperty(PropertyName = "names")]
        public IEnumerable<string> Names { get; set; }

        public override string ToString()
        {
            return "cmd: " + Cmd + ", Names: " + string.Join(", ", Names);
        }
    }
}
