namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Represents the status enum.
    /// </summary>
    public enum ActivationStatus
    {
        /// <summary>
        /// The enable status
        /// </summary>
        Enabled = 1,
        /// <summary>
        /// The disable status
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// The unknown status
        /// </summary>
        Unknown = -1
    }
}
