namespace AN.Drivers.Variable.Interfaces.Enums {
  public enum BatteryStatus {
    /// <summary>
    /// Unknown is -1 so the remaining states keep values from zero upward.
    /// </summary>
    Unknown = -1,
    NotCharging,
    Charging,
    ChargeComplete, // Not applicable
    Bad,            // Not applicable
    NotCharged,     // Not applicable
    Error
  }
}
