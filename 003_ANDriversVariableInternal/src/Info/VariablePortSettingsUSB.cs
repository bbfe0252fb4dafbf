using System.IO.Ports;
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal.Info;

internal class VariablePortSettingsUSB : VariablePortSettings
{
	/// <summary>
	/// These USB defaults replace the base values, giving 115200 baud, 8 data bits, one stop bit,
	/// no parity, and DTR and RTS on.
	/// </summary>
	public VariablePortSettingsUSB()
		: base(InternalConstants.DEFAULT_SERIAL_READ_TIMEOUT_IN_SECONDS, InternalConstants.DEFAULT_SERIAL_WRITE_TIMEOUT_IN_SECONDS)
	{
		DtrEnable = true;
		RtsEnable = true;
		BaudRate = 115200;
		DataBits = 8;
		StopBits = StopBits.One;
		ParityBits = Parity.None;
	}

	/// <summary>
	/// This path does not apply the USB defaults, so it starts from the base values of 19200 baud
	/// with DTR and RTS unset.
	/// </summary>
	public VariablePortSettingsUSB(string arguments)
		: base(arguments)
	{
	}

	/// <summary>
	/// The clone starts from the USB defaults and then copies each listed value over them.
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
			RtsEnable = RtsEnable,
			StopBits = StopBits
		};
	}
}
