namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Result codes numbered from 0, so NO_ERROR is the default value.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        ///   No Error Occurred
        /// </summary>
        NO_ERROR,
        /// <summary>
        ///   Unknown Error Occurred
        /// </summary>
        UNKNOWN_ERROR,
        /// <summary>
        ///   No Data Found
        /// </summary>
        NO_DATA_FOUND,
        /// <summary>
        ///   Wrong Input
        /// </summary>
        WRONG_INPUT,
        /// <summary>
        ///   Wrong Status
        /// </summary>
        WRONG_STATUS
    }
}
