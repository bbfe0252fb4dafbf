/*
 * Builds one device-info record from seven separate JSON replies. DeserializeFromJson accepts
 * either seven or more lines, or a single line whose payload array holds the replies. It reads
 * them by position as serial, firmware, battery, calibration, time, model and library, and ignores
 * anything past the seventh. The calibration reply is wrapped in CALLABEXCalibrationStatus, and
 * the device's UNIX time is converted to local time.
 */
using System;
using System.Linq;
using AN.Drivers.Variable.Internal.Info;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Enums;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Combines the output from Battery, Calibration, Firmware, Serial calls into into DeviceInfo call
    /// </summary>
    internal class GetDeviceInfoCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "dev_info";

        public string SerialNumber { set; get; }

        public string FirmwareMain { set; get; }
        public string FirmwareSub { set; get; }
        public decimal BatteryPercentage { set; get; }
        public float BatteryVolts { set; get; }
        /// <summary>
        /// The setter is private; the value is only filled from the battery reply inside
        /// DeserializeFromJson.
        /// </summary>
        public BatteryStatus BatteryStatus { private set; get; }
        public IVariableCalibrationStatus CalibrationStatus { set; get; }

        public DateTime CurrentTime { set; get; }
        public string DeviceFullModelName { get; set; }

        public int ModelNumber { set; get; }

        public bool IsCallabexLite { set; get; }

        public uint LibraryVersion { set; get; }

        public DateTime LibraryTimeStamp { set; get; }
        public static GetDeviceInfoCommandData DeserializeFromJson(string[] response)
        {
            // If device is CALLABEX and returns the device info in a json array
            if (response.Length == 1)
            {
                // The payload elements are parsed as generic JSON objects, and ToString on each
                // one gives back its JSON text, so every element can be deserialized again below
                // like a separate line.
                response = JsonConvert.DeserializeObject<DeviceInfoResponse>(response[0])
                    .Payload.Select(x => x.ToString()).ToArray();
            }

            // The count is checked after unwrapping. A single-line payload with five elements
            // therefore throws just as five separate lines would.
            if (response.Length < 7)
            {
                throw new
                    CommunicationException("Instrument did not return enough messages for the DeviceInformation command.");
            }

            // The indexes fix the reply order. If the device sent them in a different order, each
            // line would be read into the wrong type.
            var serial = JsonConvert.DeserializeObject<GetSerialCommandData>(response[0]);
            var firmware = JsonConvert.DeserializeObject<GetFirmwareCommandData>(response[1]);
            var battery = JsonConvert.DeserializeObject<GetBatteryCommandData>(response[2]);
            var calibration = JsonConvert.DeserializeObject<GetCalibrationInfoCommandData>(response[3]);
            var time = JsonConvert.DeserializeObject<GetTimeCommandData>(response[4]);
            var model = JsonConvert.DeserializeObject<GetModelCommandData>(response[5]);
            var lib = JsonConvert.DeserializeObject<GetLibraryCommandData>(response[6]);

            var calibrationStatus = new CALLABEXCalibrationStatus(calibration);
            // CurrentTime is local time, while LibraryTimeStamp stays in UTC.
            return new GetDeviceInfoCommandData
            {
                SerialNumber = serial.Serial,
                FirmwareMain = firmware.Main, FirmwareSub = firmware.Sub,
                BatteryVolts = battery.Volts, BatteryPercentage = battery.Percent, BatteryStatus = battery.State,
                CalibrationStatus = calibrationStatus,
                CurrentTime = Utils.UnixTimeStampToUtcDateTime(time.CurrentUnixTime).ToLocalTime(),
                ModelNumber = model.ModelNumber,
                DeviceFullModelName = model.DeviceFullModelName,
                IsCallabexLite = model.IsCallabexLite,
                LibraryVersion = lib.Version,
                LibraryTimeStamp = lib.TimeStampUtc
            };
        }

        public override string ToString()
        {
            return $"DeviceInfo - Serial: {SerialNumber}, Firmware: {FirmwareMain}-{FirmwareSub}, CurrentTime: {CurrentTime}";
        }

        /// <summary>
        /// Shape of the single-line reply; only Payload is read.
        /// </summary>
        private sealed class DeviceInfoResponse : BaseCommandData
        {
            public override string Cmd { get; set; } = null;
            public object[] Payload { get; set; }
        }
    }
}
