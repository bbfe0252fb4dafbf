namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    ///   The DC200 device has 2 LED's.
    /// </summary>
    public enum DC200ServiceLED
    {
        /// <summary>
        ///   Measurement completed without errors.
        /// </summary>
        Green = 0,

        /// <summary>
        ///   Measurement completed but slight errors were detected.
        /// </summary>
        Yellow = 1,
    }
}
