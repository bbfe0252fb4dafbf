/*
 * Reports calibration and green check timestamps and the time left for each, with IsCalibrated and
 * IsGreenCheckValid giving yes/no answers.
 */
using System;

namespace AN.Drivers.Variable.Interfaces {
  public interface IVariableCalibrationStatus {
    bool IsValid { get; }
    DateTime ManufacturerLastCalibration { get; }
    DateTime LastCalibration { get; }
    DateTime LastGreenCheck { get; }
    TimeSpan UserCalibrationTimeLeft { get; }
    TimeSpan UserGreenCheckTimeLeft { get; }
    
    bool IsCalibrated();
    bool IsGreenCheckValid();
  }
}
