using System;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Get device calibration info
    /// </summary>
    internal class GetCalibrationInfoCommandData : BaseCommandData
    {
        [JsonProperty(PropertyName = "is_valid")]
        public bool IsValid { set; get; }

        /// <summary>
        /// Manufacturer calibration UNIX-epoch in seconds.
        /// </summary>
        [JsonProperty(PropertyName = "mfr_cal")]
        public uint ManufacturerCal { set; get; }

        /// <summary>
        /// UNIX-epoch in seconds.
        /// </summary>
        [JsonProperty(PropertyName = "usr_cal")]
        public uint UserCal { set; get; }

        /// <summary>
        /// UNIX-epoch in seconds
        /// </summary>
        [JsonProperty(PropertyName = "vrfy_cal")]
        public uint UserVerify { set; get; }

        /// <summary>
        /// Unix-epoch in minutes.
        /// </summary>
        [JsonProperty(PropertyName = "usr_cal_due")]
        public uint UserCalibrationDue { set; get; }

        /// <summary>
        /// Unix-epoch in minutes.
        /// </summary>
        [JsonProperty(PropertyName = "usr_vrfy_due")]
        public uint UserVerifyDue { set; get; }

        /// <summary>
        /// These three fields hold seconds, while the two due fields below hold minutes and become
        /// spans rather than dates.
        /// </summary>
        public DateTime LastManufacturerCalibrationUtc => Utils.UnixTimeStampToUtcDateTime(ManufacturerCal);
        public DateTime LastCalibrationUtc => Utils.UnixTimeStampToUtcDateTime(UserCal);
        public DateTime LastVerifyUtc => Utils.UnixTimeStampToUtcDateTime(UserVerify);
        /// <summary>
        /// Calibration due timespan - only accurate to minutes
        /// </summary>
        public TimeSpan UserCalibrationTimeLeft => TimeSpan.FromMinutes(UserCalibrationDue);
        /// <summary>
        /// Verify due timespan - only accurate to minutes
        /// </summary>
        public TimeSpan UserVerifyTimeLeft => TimeSpan.FromMinutes(UserVerifyDue);

        /// <summary>
        /// Calibration replies use the "cal" command name.
        /// </summary>
        public override string Cmd { get; set; } = "cal";

        public override string ToString()
        {
            return
                $"cmd: {Cmd}, IsValid {IsValid}, Mfr_Cal utc {LastManufacturerCalibrationUtc}, Usr_Cal utc {LastCalibrationUtc}, User Verify utc {LastVerifyUtc}, Usr_Cal_Due: {UserCalibrationTimeLeft}, Usr_vrfy_due: {UserVerifyTimeLeft}";
        }
    }
}
