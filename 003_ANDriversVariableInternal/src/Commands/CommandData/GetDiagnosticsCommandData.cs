/*
 * Diagnostics reply whose diag_result field is mapped to Result; ToString joins Cmd and Result for
 * tracing.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class GetDiagnosticsCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "diags";
        [JsonProperty(PropertyName = "diag_result")]
        public string Result { get; set; }

        public override string ToString()
        {
            return "cmd: " + Cmd + ", result: " + Result;
        }
    }
}
