using System;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Statistics reply; battery levels are in millivolts.
    /// </summary>
    internal class GetDeviceStatisticsCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "stats";

        /// <summary>
        /// True if last calibration  was valid
        /// </summary>
        [JsonProperty(PropertyName = "last_cal_ok")]
        public bool WasLastCalibrationOkay { get; set; }

        /// <summary>
        /// True if last verify was valid
        /// </summary>
        [JsonProperty(PropertyName = "last_vfy_ok")]
        public bool WasLastVerifyOkay { get; set; }
        /// <summary>
        /// True if last calibration was done on Console1
        /// </summary>
        [JsonProperty(PropertyName = "last_cal_on_usb")]
        public bool WasLastCalibrationOnUsb { get; set; }
        /// <summary>
        /// True if last verify 
        /// </summary>
        [JsonProperty(PropertyName = "last_vfy_on_usb")]
        public bool WasLastVerifyOnUsb { get; set; }
        /// <summary>
        /// Voltage in MV
        /// </summary>
        [JsonProperty(PropertyName = "cal_batt_mv")]
        public ushort LastCalibrationBatteryLevel { get; set; }
        /// <summary>
        /// Voltage in MV  
        /// </summary>
        [JsonProperty(PropertyName = "vfy_batt_mv")]
        public ushort LastVerifyBatteryLevel { get; set; }

        /// <summary>
        /// Includes zero-ing. (Does not include ‘num_humid_samples/2’)
        /// </summary>
        [JsonProperty(PropertyName = "lifetime_scans")]
        public uint LifetimeScans { get; set; }
        [JsonProperty(PropertyName = "humid_count")]
        public uint HumidMeasurementsCount { get; set; }
        /// <summary>
        /// Depreated in Lib API
        /// </summary>
        [JsonProperty(PropertyName = "drop_count")]
        public uint DropCount { get; set; }
        /// <summary>
        /// Depreated in Lib API
        /// Unix-epoc seconds
        /// </summary>
        [JsonProperty(PropertyName = "drop_last_ts")]
        public uint LastDrop { get; set; }

        /// <summary>
        /// A zero or missing value gives the epoch itself, not an empty date.
        /// </summary>
        public DateTime LastDropUtc => Utils.UnixTimeStampToUtcDateTime(LastDrop);
        public override string ToString()
        {
            return $"cmd: {Cmd}, Last Cal OK: {WasLastCalibrationOkay}," +
                   $"Last Check OK: {WasLastVerifyOkay}, Lifetime scans: {LifetimeScans}, LastDrop: {LastDropUtc}";
        }
    }
}
