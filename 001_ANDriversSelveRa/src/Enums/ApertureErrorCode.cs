namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Result of the last aperture command in the status reply. Unknown covers values that are not
    /// recognised.
    /// </summary>
    public enum ApertureErrorCode
    {
        /// <summary>
        ///   The most recent command specified a port size that was not
        ///   supported by the instrument.
        /// </summary>
        SizeNotSupprted,
        /// <summary>
        ///   The instrument timed out and could not set the port to the
        ///   specified location.
        /// </summary>
        TimeOut,
        /// <summary>
        ///   No Error
        /// </summary>
        NoError,
        Unknown
    }
}
