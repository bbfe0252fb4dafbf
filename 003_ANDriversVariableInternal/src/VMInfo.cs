namespace AN.Drivers.Variable.Internal
{
    /// <summary>
    /// Contains some magic numbers used in Capture Verification.
    /// </summary>
    internal static class VMInfo
    {
        /// <summary>
        /// The number of camera images stored in flash memory.
        /// </summary>
        public const int CAMERA_ANGLE_COUNT = 3;

        /// <summary>
        /// The number of spectral measurements.
        /// </summary>
        public const int SPECTRAL_ANGLE_COUNT = 6;

        /// <summary>
        /// The number of wavelengths per measurement.
        /// </summary>
        public const int SPECTRAL_PTS_CNT = 31;
    }
}
