/*
 * Serial settings for a USB-connected device. They keep the default timeouts but switch to 115200
 * baud with DTR and RTS on. Clone builds a new instance with the same public values.
 */
using System.IO.Ports;
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal.Info;

public class VariablePortSettingsUSB : VariablePortSettings
{
	public VariablePortSettingsUSB()
		: base(InternalConstants.DEFAULT_SERIAL_READ_TIMEOUT_IN_SECONDS, InternalConstants.DEFAULT_SERIAL_WRITE_TIMEOUT_IN_SECONDS)
	{
		// These replace the base defaults: the base leaves DTR and RTS null and uses 19200 baud.
		DtrEnable = true;
		RtsEnable = true;
		BaudRate = 115200;
		DataBits = 8;
		StopBits = StopBits.One;
		ParityBits = Parity.None;
	}

	/// <summary>
	/// The USB defaults are applied first, and any keys in the arguments then override them.
	/// </summary>
	public VariablePortSettingsUSB(string arguments)
		: this()
	{
		Initialize(arguments);
	}

	/// <summary>
	/// The parameterless constructor runs first and sets the USB defaults, and then the initializer
	/// overwrites every public setting with this instance's value.
	/// </summary>
	public override IVariablePortSettings Clone()
	{
		return new VariablePortSettingsUSB
		{
			ReadTimeoutInSeconds = ReadTimeoutInSeconds,
			WriteTimeoutInSeconds = WriteTimeoutInSeconds,
			BaudRate = BaudRate,
			DataBits = DataBits,
			DtrEnable = DtrEnable,
			Handshake = Handshake,
			InXonXoff = InXonXoff,
			OutCtsFlow = OutCtsFlow,
			OutXonXoff = OutXonXoff,
			ParityBits = ParityBits,
			PortNumber = PortNumber,
			PortFullName = PortFullName,
			RtsEnable = RtsEnable,
			StopBits = StopBits
		};
	}
}
