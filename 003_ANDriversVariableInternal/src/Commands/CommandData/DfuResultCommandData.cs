/*
 * Holds the reply to a DFU step. Cmd defaults to "dfu", and "bgm_dfu_percent" maps to a nullable
 * progress value. Response and Status stay null when the reply omits them.
 */
namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class DfuResultCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "dfu";

        public string Response { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "bgm_dfu_percent")]
        public int? PercentageCompleted { get; set; }
        public int? Status { get; set; }

        public override string ToString()
        {
            return $"cmd: {Cmd}, response: {Response}, percentage completed: {PercentageCompleted}, status: {Status}";
        }
    }
}
