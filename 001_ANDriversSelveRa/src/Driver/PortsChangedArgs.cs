using System;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Driver
{
    /// <summary>
    /// This class provides information about serial port changes.
    /// </summary>
    public class PortsChangedArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor for port change event. Sets <see cref="EventType"/> has the only initialized value. 
        /// </summary>
        /// <param name="eventType">Type of event PortsChangedArgs was initialized for.</param>
        public PortsChangedArgs(EventType eventType)
        {
            // SerialPorts and SerialPortsInfo both stay null with this constructor.
            this.EventType = eventType;
        }

        /// <summary>
        /// Constructor for port change event. Sets <see cref="EventType"/> and <see cref="SerialPorts"/> to given <paramref name="eventType"/> and <paramref name="serialPorts"/>.
        /// </summary>
        /// <param name="eventType">Type of event PortsChangedArgs was initialized for.</param>
        /// <param name="serialPorts">Names of serial ports that is added/removed.</param>
        public PortsChangedArgs(EventType eventType, string[] serialPorts)
        {
            // The array is stored as passed, not copied, so later changes by the caller show
            // through this property.
            this.EventType = eventType;
            SerialPorts = serialPorts;
        }

        /// <summary>
        /// Constructor for port change event. Sets <see cref="EventType"/> and <see cref="SerialPortsInfo"/> to given <paramref name="eventType"/> and <paramref name="serialPortsInfo"/>.
        /// </summary>
        /// <param name="eventType">Type of event PortsChangedArgs was initialized for.</param>
        /// <param name="serialPortsInfo">Serial ports that is added/removed.</param>
        public PortsChangedArgs(EventType eventType, SerialPortInfo[] serialPortsInfo)
        {
            // SerialPorts stays null here; handlers must check whichever array the raising code
            // filled in.
            this.EventType = eventType;
            SerialPortsInfo = serialPortsInfo;
        }

        /// <summary>
        /// Gets a string array that holds the 'port names' of the serial ports that is added/removed.
        /// </summary>
        /// <value>
        /// Array with 0-n strings that holds 'port names'.
        /// </value>
        public string[]? SerialPorts { get; set; }

        /// <summary>
        /// Gets a <see cref="SerialPortInfo"/> array that holds the information about the serial ports that is added/removed.
        /// </summary>
        public SerialPortInfo[]? SerialPortsInfo { get; set; }

        /// <summary>
        /// Gets the type of event *this instance of <see cref="PortsChangedArgs"/>* is representing.
        /// </summary>
        /// <value>
        /// The event type.
        /// </value>
        public EventType EventType { get; }
    }
}
