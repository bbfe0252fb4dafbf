using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class GetModelCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "model";
        [JsonProperty(PropertyName = "model_no")]
        public int ModelNumber { set; get; }

        /// <summary>
        /// Models 200 to 249 count as CALLABEX Lite; 250 and above do not.
        /// </summary>
        public bool IsCallabexLite => ModelNumber >= 200 && ModelNumber < 250;

        public string DeviceFullModelName
        {
            get
            {
                // Example: model 213 gives "CALLABEX Lite, HW13"; model 60 gives "CALLABEX, HW10".
                var modelIndex = $"HW{ModelNumber % 50}";
                var name = IsCallabexLite ? "CALLABEX Lite" : "CALLABEX";
                return $"{name}, {modelIndex}";
            }
        }

        public override string ToString()
        {
            return $"cmd: {Cmd}, Model number {ModelNumber}, ModelName: {DeviceFullModelName}, IsCallabexLite: {IsCallabexLite}";
        }
    }
}
