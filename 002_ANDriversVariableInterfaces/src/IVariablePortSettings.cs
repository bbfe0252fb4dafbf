/*
 * Serial line settings for one instrument port, built on the System.IO.Ports Parity, StopBits and
 * Handshake types.
 */
using System.IO.Ports;

namespace AN.Drivers.Variable.Interfaces {
  public interface IVariablePortSettings {
    Parity ParityBits { get; }
    int BaudRate { get; }
    byte DataBits { get; }
    StopBits StopBits { get; }
    /// <summary>
    /// Timeouts are in whole seconds, while SerialPort's own timeout properties take milliseconds.
    /// </summary>
    int ReadTimeoutInSeconds { get; }
    int WriteTimeoutInSeconds { get; }
    string PortName { get; }
    string PortFullName { get; }
    short PortNumber { get; }

    bool InXonXoff { get; }
    bool OutXonXoff { get; }
    bool OutCtsFlow { get; }
    Handshake? Handshake { get; }
    bool? RtsEnable { get; }
    bool? DtrEnable { get; }
    IVariablePortSettings Clone();
    void UpdatePort(short portNumber, string portFullName);
  }
}
