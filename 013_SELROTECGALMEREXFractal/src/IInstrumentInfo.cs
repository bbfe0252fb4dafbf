/*
 * Instrument status snapshot; each value except the driver versions is nullable, so a missing
 * reading stays distinct from zero or false.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal {
  public interface IInstrumentInfo {
    string DriverVersions { get; }
    DateTime? InstrumentTime { get; }
    DateTime? LastCalibrated { get; }
    DateTime? CalibratedUntil { get; }
    bool? PanelContactOkay { get; }
    float? PanelTemperature { get; }
    float? BodyTemperature { get; }
  }
}
