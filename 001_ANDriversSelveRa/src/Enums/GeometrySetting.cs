namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Measurement geometry as reported. Unknown covers geometries that are not recognised.
    /// </summary>
    public enum GeometrySetting
    {
        /// <summary>
        ///   8 Degree Diffuse
        /// </summary>
        Diff8,
        /// <summary>
        ///   0 Degree Diffuse
        /// </summary>
        Diff0,
        /// <summary>
        ///   45 Degree Light, 0 Degree Observer
        /// </summary>
        Light45observer0,
        /// <summary>
        ///   0 Degree Light, 45 Degree Observer
        /// </summary>
        Light0observer45,
        Unknown
    }
}
