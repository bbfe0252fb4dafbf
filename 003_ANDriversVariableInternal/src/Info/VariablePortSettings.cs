/*
 * Base serial port settings. The constructor sets the framing defaults (19200 baud, 8 data bits,
 * no parity, one stop bit) and the timeouts. Initialize applies comma-separated key=value
 * overrides on top of the current values. CheckConfig feeds each line of a config file through
 * Initialize again whenever the file's last write time changes. UpdatePort sets the number and
 * full name from which PortName is derived, and subclasses supply Clone.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal.Info;

public abstract class VariablePortSettings : IVariablePortSettings
{
	/// <summary>
	/// Path of the config file last given to CheckConfig, together with the write time at which it
	/// was last applied.
	/// </summary>
	private string _configFile;

	private DateTime _configFileLastWriteTime;

	public Parity ParityBits { get; set; }

	public int BaudRate { get; set; }

	public byte DataBits { get; set; }

	public StopBits StopBits { get; set; }

	public int ReadTimeoutInSeconds { get; set; }

	public int WriteTimeoutInSeconds { get; set; }

	/// <summary>
	/// "COM{n}", or the OS path where the full name holds one: a device path itself, or the scanner's
	/// name for a port from the OS list, e.g. "SerialPort(/dev/ttyUSB0)".
	/// </summary>
	public string PortName => Path.IsPathRooted(OsPortName) ? OsPortName : $"COM{PortNumber}";

	/// <summary>
	/// Takes the text after the last '(' and trims trailing ')'. "SerialPort(/dev/ttyUSB0)" gives
	/// "/dev/ttyUSB0", a name with no '(' comes back whole, and a null full name gives null, which
	/// is not rooted, so PortName falls back to COM{n}.
	/// </summary>
	private string OsPortName => PortFullName?.Split('(').Last().TrimEnd(')');

	public string PortFullName { get; set; }

	public short PortNumber { get; set; }

	public bool InXonXoff { get; set; }

	public bool OutXonXoff { get; set; }

	public bool OutCtsFlow { get; set; }

	public Handshake? Handshake { get; set; }

	public bool? RtsEnable { get; set; }

	public bool? DtrEnable { get; set; }

	protected VariablePortSettings(int readTimeoutInSeconds, int writeTimeoutInSeconds, Parity parityBits = Parity.None, int baudRate = 19200, byte dataBits = 8, StopBits stopBits = StopBits.One)
	{
		ParityBits = parityBits;
		BaudRate = baudRate;
		DataBits = dataBits;
		StopBits = stopBits;
		ReadTimeoutInSeconds = readTimeoutInSeconds;
		WriteTimeoutInSeconds = writeTimeoutInSeconds;
	}

	/// <summary>
	/// The default timeouts are set first, and any keys in the arguments then replace them.
	/// </summary>
	protected VariablePortSettings(string arguments)
		: this(InternalConstants.DEFAULT_SERIAL_READ_TIMEOUT_IN_SECONDS, InternalConstants.DEFAULT_SERIAL_WRITE_TIMEOUT_IN_SECONDS)
	{
		Initialize(arguments);
	}

	/// <summary>
	/// Blank input does nothing. Each item is trimmed and lowercased and matched by prefix, and
	/// unknown keys are skipped. Later items win, so "baud=9600, baud=4800" leaves 4800. Values
	/// that fail to parse leave the property unchanged, except for parity and handshake.
	/// </summary>
	protected void Initialize(string arguments)
	{
		if (string.IsNullOrWhiteSpace(arguments))
		{
			return;
		}
		string[] array = arguments.Split(',');
		for (int i = 0; i < array.Length; i++)
		{
			string text = array[i].Trim().ToLower();
			int result;
			// "timeout=" is 8 characters long, so Substring(8) starts at the value; each prefix
			// below is cut off by its own length in the same way. Only the read timeout is set
			// here.
			if (text.StartsWith("timeout="))
			{
				if (int.TryParse(text.Substring(8), out result))
				{
					ReadTimeoutInSeconds = result;
				}
				continue;
			}
			if (text.StartsWith("baud="))
			{
				if (int.TryParse(text.Substring(5), out result))
				{
					BaudRate = result;
				}
				continue;
			}
			if (text.StartsWith("parity="))
			{
				switch (text.Substring(7))
				{
				case "odd":
					ParityBits = Parity.Odd;
					// Inside the switch, continue moves on to the next item of the for loop.
					continue;
				case "even":
					ParityBits = Parity.Even;
					continue;
				case "mark":
					ParityBits = Parity.Mark;
					continue;
				case "space":
					ParityBits = Parity.Space;
					continue;
				}
				// Any other value, including "none" or a misspelling, sets no parity.
				ParityBits = Parity.None;
				continue;
			}
			if (text.StartsWith("databits="))
			{
				if (byte.TryParse(text.Substring(9), out var result2))
				{
					DataBits = result2;
				}
				continue;
			}
			if (text.StartsWith("stopbits="))
			{
				// The text has already been lowercased, so the name is parsed ignoring case.
				if (Enum.TryParse<StopBits>(text.Substring(9), true, out var result3))
				{
					StopBits = result3;
				}
				continue;
			}
			if (text.StartsWith("inxonxoff="))
			{
				if (bool.TryParse(text.Substring(10), out var result4))
				{
					InXonXoff = result4;
				}
				continue;
			}
			if (text.StartsWith("outxonxoff="))
			{
				if (bool.TryParse(text.Substring(11), out var result5))
				{
					OutXonXoff = result5;
				}
				continue;
			}
			if (text.StartsWith("outctsflow="))
			{
				if (bool.TryParse(text.Substring(11), out var result6))
				{
					OutCtsFlow = result6;
				}
				continue;
			}
			if (text.StartsWith("handshake="))
			{
				switch (text.Substring(10))
				{
				case "rts_control_handshake":
					Handshake = System.IO.Ports.Handshake.RequestToSend;
					break;
				case "rts_xonxoff_handshake":
					Handshake = System.IO.Ports.Handshake.RequestToSendXOnXOff;
					break;
				case "xonxoff_control_handshake":
					Handshake = System.IO.Ports.Handshake.XOnXOff;
					break;
				// An unrecognised handshake name clears the setting to null instead of keeping the
				// earlier value.
				default:
					Handshake = null;
					break;
				}
				continue;
			}
			if (text.StartsWith("rtsenable="))
			{
				if (bool.TryParse(text.Substring(10), out var result7))
				{
					RtsEnable = result7;
				}
				continue;
			}
			if (text.StartsWith("dtrenable=") && bool.TryParse(text.Substring(10), out var result8))
			{
				DtrEnable = result8;
			}
		}
	}

	public abstract IVariablePortSettings Clone();

	/// <summary>
	/// configFile must not be null, since Equals is called on it. A new path (compared without
	/// case) resets the stored time, so that file is read on the next check. A missing file changes
	/// nothing. The lines are applied in order on top of the current values, so a later line
	/// overrides an earlier one, and keys not mentioned keep what they had.
	/// </summary>
	public void CheckConfig(string configFile)
	{
		if (!configFile.Equals(_configFile, StringComparison.InvariantCultureIgnoreCase))
		{
			_configFile = configFile;
			_configFileLastWriteTime = DateTime.MinValue;
		}
		if (File.Exists(_configFile))
		{
			FileInfo fileInfo = new FileInfo(_configFile);
			// The re-read happens only when the write time differs from the stored one; an
			// unchanged file is not parsed again.
			if (!(fileInfo.LastWriteTime == _configFileLastWriteTime))
			{
				_configFileLastWriteTime = fileInfo.LastWriteTime;
				string[] array = File.ReadAllLines(_configFile);
				foreach (string arguments in array)
				{
					Initialize(arguments);
				}
			}
		}
	}

	/// <summary>
	/// PortName is derived from these two values, so updating them changes which port name is
	/// reported.
	/// </summary>
	public void UpdatePort(short portNumber, string portFullName)
	{
		PortNumber = portNumber;
		PortFullName = portFullName;
	}

	public override string ToString()
	{
		return $"{PortName},{BaudRate},{ParityBits},{DataBits},{StopBits}\r\n" + $"Read Timeout: {ReadTimeoutInSeconds}\r\n" + $"Write Timeout: {WriteTimeoutInSeconds}\r\n" + $"Rts Enable: {RtsEnable}\r\n" + $"Dtr Enable: {DtrEnable}\r\n";
	}
}
