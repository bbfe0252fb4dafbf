/*
 * Settings message in which every setting is nullable and left out of the JSON when it is null, so
 * only the fields a caller assigns are sent. For example, setting only SilentMode to true
 * serializes silent_mode and omits the other six setting keys. Because null means omitted, a
 * setting cannot be sent as an explicit null through this type.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class SettingsCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "settings";
        [JsonProperty(PropertyName = "wli_key1", NullValueHandling = NullValueHandling.Ignore)]
        public string WorklistItemKey1 { get; set; }
        [JsonProperty(PropertyName = "wli_key2", NullValueHandling = NullValueHandling.Ignore)]
        public string WorklistItemKey2 { get; set; }
        [JsonProperty(PropertyName = "usr_cal_limit", NullValueHandling = NullValueHandling.Ignore)]
        public int? UserCalibrationLimit { get; set; }
        [JsonProperty(PropertyName = "usr_vrfy_limit", NullValueHandling = NullValueHandling.Ignore)]
        public int? UserVerificationLimit { get; set; }
        [JsonProperty(PropertyName = "silent_mode", NullValueHandling = NullValueHandling.Ignore)]
        public bool? SilentMode { get; set; }
        [JsonProperty(PropertyName = "force_no_strict", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ForceNoStrict { get; set; }
        [JsonProperty(PropertyName = "scan_on_contact", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ScanOnContact { get; set; }

        public override string ToString()
        {
            return $"cmd: {Cmd}, Key1: {WorklistItemKey1}, Key2: {WorklistItemKey2}, user_cal_limit: {UserCalibrationLimit}, user_verify_limit: {UserVerificationLimit}, silent_mode: {SilentMode}, force_no_strict: {ForceNoStrict}, scan_on_contact: {ScanOnContact}";
        }
    }
}
