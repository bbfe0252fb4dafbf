/*
 * Settable record of what was learned about an instrument during setup: identity, firmware support
 * and the port settings used to reach it.
 */
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal.Info;

public class SetupInformation : ISetupInformation
{
	public string Manufacturer { get; set; }

	public string DeviceModel { get; set; }

	public int ModelNumber { get; set; }

	public string DeviceFullModelName { get; set; }

	public string SerialNumber { get; set; }

	public string FirmwareVersion { get; set; }

	public bool IsFirmwareSupported { get; set; }

	public IVariablePortSettings PortSettings { get; set; }

	public override string ToString()
	{
		// PortSettings must be set before this is called, because its PortName is read directly.
		return PortSettings.PortName + ": [" + Manufacturer + "]-[" + DeviceModel + "]-(" + SerialNumber + ")";
	}
}
