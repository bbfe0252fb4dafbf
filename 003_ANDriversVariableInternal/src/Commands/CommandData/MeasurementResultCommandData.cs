using AN.Drivers.Variable.Internal.Enums;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Progress or outcome report sent while a measurement runs; Stage maps straight onto
    /// MeasurementStage by value.
    /// </summary>
    internal class MeasurementResultCommandData : BaseCommandData
    {
        /// <summary>
        /// 0 idle, 1 prepare, 2 ready, 3 process
        /// </summary>
        public int Stage { set; get; }
        /// <summary>
        /// [Measurement stage] Printable with %d.
        /// 0   Start
        /// 1   Receiving SSID
        /// 2   Receiving WorkingData
        /// 3   No data received
        /// 4   Data received
        /// 5   Zero the scanner (by placing it on the flat surface before measuring)
        /// 6   Adjust rotation angle
        /// 7   Check contact state
        /// 8   Adjust for more light
        /// 9   Adjust for less light
        /// 10  Please call new SSID
        /// 11  In progress
        /// 12  Failed to receive data
        /// 13  Failed to make the connection, please retry
        /// 14  No SSIDs found
        /// 15  Done! Please pull out
        /// 16  Low Battery
        /// 17  Failed to get BLE connection
        /// 18  No signal received
        /// 19  Invalid strip
        /// 20  Device uncalibrated
        /// 21  Chip not detected on strip
        /// 22  Chip is not of expected type
        /// 23  Quirc data exchange failed
        /// 24  Low blood volume
        /// </summary>
        public int Status { set; get; }
        /// <summary>
        /// Printable with %3d(-180 to 180 degrees)
        /// </summary>
        public int Angle { set; get; }
        /// <summary>
        /// Printable with %s
        /// </summary>
        [JsonProperty(PropertyName = "angle_txt")]
        public string AngleText { set; get; }
        /// <summary>
        /// [7-126] Operation specific message.
        /// </summary>
        [JsonProperty(PropertyName = "msg")]
        public string Message { set; get; }
        /// <summary>
        /// Unlike the download reply, this flag is read as a bool.
        /// </summary>
        [JsonProperty(PropertyName = "is_last")]
        public bool IsLast { set; get; }

        /// <summary>
        /// A stage number with no matching enum member still casts and prints as the number.
        /// </summary>
        public MeasurementStage MeasurementStage => (MeasurementStage) Stage;

        public override string ToString()
        {
            return
                $"cmd: {Cmd}, Stage: {Stage}({MeasurementStage}), Status: {Status}, Angle: {Angle}, Angle_txt: {AngleText}, Message: {Message}";
        }
    }
}
