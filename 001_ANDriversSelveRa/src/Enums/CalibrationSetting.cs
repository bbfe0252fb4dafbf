namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Calibration state from the status reply. The black and white entries mean only half of the
    /// calibration has been taken. Unknown covers states that are not recognised.
    /// </summary>
    public enum CalibrationSetting
    {
        /// <summary>
        ///   The instrument has been calibrated for transmission.
        /// </summary>
        Transmission,
        /// <summary>
        ///   The instrument has been calibrated for reflection.
        /// </summary>
        Reflection,
        /// <summary>
        ///   A calibration error has occured.
        /// </summary>
        Error,
        /// <summary>
        ///   The instrument has not been calibrated.
        /// </summary>
        NotCalibrated,
        /// <summary>
        ///   A blackCalibrationMeasurement calibration has been taken (using the SCB command)
        ///   but no white calibrationMeasurement has been taken yet.
        /// </summary>
        BlackCalibrationMeasurement,
        /// <summary>
        ///   A whiteCalibrationMeasurement calibration has been taken (using the SCW command)
        ///   but no black calibrationMeasurement has been taken yet.
        /// </summary>
        WhiteCalibrationMeasurement,
        Unknown
    }
}
