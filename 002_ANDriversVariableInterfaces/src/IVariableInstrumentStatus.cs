/*
 * Snapshot of instrument identity, battery, clock, library and calibration state, of the type
 * GetInstrumentStatus returns.
 */
using System;
using AN.Drivers.Variable.Interfaces.Enums;

namespace AN.Drivers.Variable.Interfaces {
  public interface IVariableInstrumentStatus {
    string Manufacturer { get; }
    string DeviceModel { get; }
    string SerialNumber { get; }
    string FirmwareVersion { get; }
    /// <summary>
    /// Battery charge comes as both a decimal percentage and a voltage; BatteryStatus uses Unknown,
    /// which is -1, when the state is not known.
    /// </summary>
    decimal BatteryPercentage { get; }
    float BatteryVolts { get; }
    BatteryStatus BatteryStatus { get; }
    DateTime CurrentTime { get; }
    string CallabexFullModelName { get; }
    int CatalogNumber { get; }
    bool IsCallabexLite { get; }
    uint LibraryVersion { get; }
    DateTime LibraryTimeStamp { get; }
    IVariableCalibrationStatus CalibrationStatus { get; }
  }
}
