/*
 * Holds the descriptive fields of one serial port, plus extra name/value pairs in Other.
 * PortNumber is worked out from the display name each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal.Info;

internal class SerialPortInfo : ISerialPortInfo
{
	public string DeviceId { get; set; }

	public string Name { get; set; }

	public string Description { get; set; }

	public string Manufacturer { get; set; }

	public string Status { get; set; }

	public string ConfigManagerCode { get; set; }

	public List<(string, object)> Other { get; } = new List<(string, object)>();

	/// <summary>
	/// Reads the number between "(COM" and the next ")" in Name, ignoring case. For example, "USB
	/// Serial Device (COM7)" gives index+4 at "7", which parses to 7. A missing marker, a
	/// non-numeric value or a value out of short range gives -1.
	/// </summary>
	public short PortNumber
	{
		get
		{
			try
			{
				if (string.IsNullOrEmpty(Name))
				{
					return -1;
				}
				int num = Name.IndexOf("(COM", StringComparison.OrdinalIgnoreCase);
				if (num < 0)
				{
					return -1;
				}
				num += 4;
				int num2 = Name.IndexOf(")", num, StringComparison.OrdinalIgnoreCase);
				if (num2 < 0)
				{
					return -1;
				}
				if (short.TryParse(Name.Substring(num, num2 - num), out var result))
				{
					return result;
				}
			}
			catch (Exception ex)
			{
				// An unexpected exception is logged through Trace, and the getter returns -1
				// instead of throwing.
				Trace.TraceError(ex.Message);
			}
			return -1;
		}
	}

	public override string ToString()
	{
		return "id: " + DeviceId + "\r\nName: " + Name + "\r\nDescription: " + Description + "\r\nManufacturer: " + Manufacturer + "\r\n" + $"Port Nr: {PortNumber}\r\n" + "Status: " + Status + "\r\nConfig Manager Code: " + ConfigManagerCode + "\r\n";
	}
}
