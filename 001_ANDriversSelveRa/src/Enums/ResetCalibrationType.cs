namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Which group of calibrations a reset cleared.
    /// </summary>
    public enum ResetCalibrationType
    {
        /// <summary>
        ///   All source calibrations have been cleared.
        /// </summary>
        AllCalibrations,
        /// <summary>
        ///   Reflection calibrations have been cleared.
        /// </summary>
        ReflectionCalibrations,
        /// <summary>
        ///   Transmission calibrations have been cleared.
        /// </summary>
        TransmissionCalibrations,
        /// <summary>
        ///   The current calibration has been cleared.
        /// </summary>
        CurrentCalibration,
    }
}
