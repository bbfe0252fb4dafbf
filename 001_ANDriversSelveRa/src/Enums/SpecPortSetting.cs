namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Reported spec port position. SpecularComponent is what a measurement requests.
    /// </summary>
    public enum SpecPortSetting
    {
        /// <summary>
        ///   SCI (Specular Component Included)
        /// </summary>
        Included,

        /// <summary>
        ///   SCE (Specular Component Excluded)
        /// </summary>
        Excluded,

        Unknown
    }
}
