/*
 * Reports a serial port insertion or removal for the driver's ConnectionChanged event, naming the
 * ports either as plain strings or as detailed port info.
 */
namespace AN.Drivers.Variable.Interfaces.EventArgs {
  public class PortsChangedEventArgs: System.EventArgs {

    #region Public Constructors

    /// <summary>
    /// Sets only the event type; both SerialPorts and SerialPortsInfo stay null.
    /// </summary>
    public PortsChangedEventArgs(Enums.EventType eventType) {
      EventType = eventType;
    }

    /// <summary>
    /// Each list constructor fills one port list and leaves the other null, so handlers must check
    /// both.
    /// </summary>
    public PortsChangedEventArgs(Enums.EventType eventType, string[] serialPorts) {
      EventType = eventType;
      SerialPorts = serialPorts;
    }

    public PortsChangedEventArgs(Enums.EventType eventType, ISerialPortInfo[] serialPortsInfo) {
      EventType = eventType;
      SerialPortsInfo = serialPortsInfo;
    }

    #endregion Public Constructors

    #region Public Properties

    public string[] SerialPorts { get; set; }

    public ISerialPortInfo[] SerialPortsInfo { get; set; }
    public Enums.EventType EventType { get; }

    #endregion Public Properties


  }
}
