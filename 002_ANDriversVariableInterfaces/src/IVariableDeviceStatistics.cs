/*
 * Usage and calibration history counters returned by GetDeviceStatistics.
 */
using System;

namespace AN.Drivers.Variable.Interfaces {
  public interface IVariableDeviceStatistics {
    bool WasLastCalibrationOk { get; }
    bool WasLastGreenCheckOk { get; }
    bool WasLastCalibrationWasViaUSB { get; }
    bool WasLastGreenCheckWasViaUSB { get; }
    /// <summary>
    /// Battery levels are unsigned 16-bit values.
    /// </summary>
    ushort CalibrationBatteryLevel { get; }
    ushort GreenCheckBatteryLevel { get; }
    uint NrOfLifeTimeScans { get; }
    uint NrOfScansTooHumid { get; }
    uint NrOfDrops { get; }
    /// <summary>
    /// Nullable, unlike the other fields, so a record may have no drop time.
    /// </summary>
    DateTime? LastTimeDropped { get; }
  }
}
