namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    ///   The DC800 device has a LED activated when a calibration is stared (both: Black and White).
    /// </summary>
    public enum DC200CalibrationLED
    {
        /// <summary>
        ///   When a green led is displayed the calibration completed without errors.
        /// </summary>
        Green = 0,

        /// <summary>
        ///   When a red or yellow led is displayed the calibration completed with errors.
        /// </summary>
        Red = 1,
    }
}
