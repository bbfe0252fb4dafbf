/*
 * Couples an instrument's setup information and port settings with its reference and calibration
 * measurements; the driver's Connect and Disconnect take it.
 */
using AN.Serialization.Instruments.Variable;

namespace AN.Drivers.Variable.Interfaces {
  public interface IVariableConnection {
    ISetupInformation InstrumentSetupInformation { get; }

    IVariablePortSettings PortSettings { get; }
    CallabexMeasurement ReferenceMeasurement { get; }
    CallabexMeasurement CalibrationMeasurement { get; }
  }
}
