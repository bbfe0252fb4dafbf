/*
 * Identifies an instrument and the port settings used to reach it; the driver's CreateConnection
 * takes one to build a connection.
 */
using System.IO.Ports;

namespace AN.Drivers.Variable.Interfaces {
  public interface ISetupInformation {
    string Manufacturer { get; }
    string DeviceModel { get; }
    int ModelNumber { get; }
    string DeviceFullModelName { get; }
    string SerialNumber { get; }
    string FirmwareVersion { get; }
    bool IsFirmwareSupported { get; }
    IVariablePortSettings PortSettings { get; }
  }
}
