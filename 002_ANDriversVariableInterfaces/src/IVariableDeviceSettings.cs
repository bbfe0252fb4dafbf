/*
 * Instrument settings as read back by GetDeviceSettings; each value has a matching Set method on
 * the driver.
 */
namespace AN.Drivers.Variable.Interfaces {
  public interface IVariableDeviceSettings {
    string WorklistItemLabel1 { get; }
    string WorklistItemLabel2 { get; }
    int?   CalibrationValidPeriodInMinutes { get; }
    int?   GreenCheckValidPeriodInMinutes { get; }
    bool?  SilentMode { get; set; }
    bool?  ForceNoStrict { get; set; }
    bool?  ScanOnContact { get; set; }
  }
}
