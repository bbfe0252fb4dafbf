namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    ///   Tristimulus specular is also known as SPEC. The SelveRa300 provides either
    ///   specular included (SCI) or specular excluded (SCE) mode results when measuring.
    /// </summary>
    public enum SpecularComponent
    {
        /// <summary>
        ///   Include the specular component in the reflection.
        /// </summary>
        SCI,
        /// <summary>
        ///   Exclude the specular component in the reflection.
        /// </summary>
        SCE
    }
}
