/*
 * Pairs an instrument's setup information with two measurements that can be set later. The port
 * settings are read through that setup information.
 */
using AN.Drivers.Variable.Interfaces;
using AN.Serialization.Instruments.Variable;

namespace AN.Drivers.Variable.Internal.Info;

public sealed class VariableConnection : IVariableConnection
{
	public ISetupInformation InstrumentSetupInformation { get; }

	/// <summary>
	/// This is not a stored copy: each read goes to InstrumentSetupInformation, so it follows any
	/// later change to that object's PortSettings.
	/// </summary>
	public IVariablePortSettings PortSettings => InstrumentSetupInformation.PortSettings;

	public CallabexMeasurement ReferenceMeasurement { get; set; }

	public CallabexMeasurement CalibrationMeasurement { get; set; }

	public VariableConnection(ISetupInformation instrumentSetupInfo)
	{
		InstrumentSetupInformation = instrumentSetupInfo;
	}

	public override string ToString()
	{
		return InstrumentSetupInformation.Manufacturer + " " + InstrumentSetupInformation.DeviceModel + " (" + InstrumentSetupInformation.SerialNumber + ")";
	}
}
