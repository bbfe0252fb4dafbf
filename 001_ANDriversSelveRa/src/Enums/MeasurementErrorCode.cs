namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// The default value 0 is Error, not NoError. TakeMeasurementSpectroCommand treats both Error
    /// and Unknown as a general measurement error.
    /// </summary>
    public enum MeasurementErrorCode
    {
        /// <summary>
        ///   The flash reflectance measurements were out of the acceptable range (0-150% for SF500, 0-200% for SF600).
        /// </summary>
        Error,
        /// <summary>
        ///   The data between flashes were out of the acceptable range.
        /// </summary>
        OutOfRangeReadings,
        /// <summary>
        ///   The reference spectral energy is below expectation. A measurement still occurs, 
        ///   so it is possible that the data can be accepted if the reference is high enough.
        /// </summary>
        EnergyToLow,
        /// <summary>
        ///   No Error
        /// </summary>
        NoError,
        /// <summary>
        ///   Unknown
        /// </summary>
        Unknown
    }
}
