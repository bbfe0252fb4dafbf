namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Firmware load state. NoError is not the default; SensorDataNotLoaded is 0.
    /// </summary>
    public enum FirmwareErrorCode
    {
        /// <summary>
        ///   The sensor data is not loaded in the firmware.
        /// </summary>
        SensorDataNotLoaded,
        /// <summary>
        ///   The coefficient (calibration) data is not loaded in the firmware.
        /// </summary>
        CoefficientDataNotLoaded,
        /// <summary>
        ///   No Firmware Error
        /// </summary>
        NoError,
        Unknown
    }
}
