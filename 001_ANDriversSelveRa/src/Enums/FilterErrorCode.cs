namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Result of the last filter command. Unknown covers values that are not recognised.
    /// </summary>
    public enum FilterErrorCode
    {
        /// <summary>
        ///   The most recent command specified a wavelength filtering that was not supported by the instrument.
        /// </summary>
        FilterNotSupported,
        /// <summary>
        ///   The instrument timed out and could not set the filtering setting to the specified setting.
        /// </summary>
        TimeOut,
        /// <summary>
        ///   No Error
        /// </summary>
        NoError,
        Unknown
    }
}
