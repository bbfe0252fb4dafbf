namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// TakeMeasurementSpectroCommand raises errors for PositionNotSupprted and TimeOut only;
    /// Unknown passes without an error.
    /// </summary>
    public enum SpecPortErrorCode
    {
        /// <summary>
        ///   The most recent command specified a port size that was not
        ///   supported by the instrument.
        /// </summary>
        PositionNotSupprted,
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
