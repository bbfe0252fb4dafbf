namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// Implicit values follow declaration order. Inserting a model renumbers every model after it.
    /// </summary>
    public enum ModelType
    {
        SF300,
        SF500,
        SF600,
        /// <summary>
        ///   SF600 is display on device but actually a DC800
        /// </summary>
        DC800,
        DC800OrSF600,
        DC550,
        MicroFlash,
        DataFlash100Check,
        Elrepho3000,
        SF450,
        DF80,
        DF250,
        R9800,
        Selvera45G_45S,
        Selvera400,
        Masters,
        Unknown
    }
}
