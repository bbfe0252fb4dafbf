namespace AN.Drivers.Variable.Interfaces.Enums {
  /// <summary>
  /// Tells whether a serial port appeared or disappeared.
  /// </summary>
  public enum EventType {
    // ReSharper disable once InconsistentNaming
    Insertion,
    // ReSharper disable once InconsistentNaming
    Removal
  }
}
