namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Reports whether transmittance measurements are enabled.
    /// </summary>
    public enum MeasureType
    {
        /// <summary>
        ///   Transmittance Measurements Enabled
        /// </summary>
        Transmission,
        /// <summary>
        ///   Transmittance Measurements Disabled
        /// </summary>
        Normal,
        Unknown
    }
}
