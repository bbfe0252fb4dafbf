/*
 * Describes one detected serial port.
 */
using System.Collections.Generic;

namespace AN.Drivers.Variable.Interfaces {
  public interface ISerialPortInfo {

    #region Public Properties
    string ConfigManagerCode { get; }
    string Description { get; }
    string DeviceId { get; }
    string Manufacturer { get; }
    string Name { get; }
    /// <summary>
    /// Holds extra name/value pairs beyond the fixed properties; the values are untyped, so readers
    /// must cast them.
    /// </summary>
    List<(string, object)> Other { get; }
    short PortNumber { get; }
    string Status { get; }

    #endregion
  }
}
