namespace AN.Drivers.Variable.Internal
{
    /// <summary>
    /// Represents responses from the instrument.
    /// </summary>
    internal static class InstrumentResponseWord
    {
        /// <summary>
        /// Determines an "ack" from the device.
        /// </summary>
        public const string Ack = "ack";

        /// <summary>
        /// Determines a "nack" from the device.
        /// </summary>
        public const string Nack = "nack";

        /// <summary>
        /// Determines a "bgm_dfu" from the device.
        /// </summary>
        public const string Bgm_dfu = "bgm_dfu";

        /// <summary>
        /// Determines a "start_ack" from the device.
        /// </summary>
        public const string Start_ack = "start_ack";

        /// <summary>
        /// Determines a "end_ack" from the device.
        /// </summary>
        public const string End_ack = "end_ack";

        /// <summary>
        /// Determines a "end_nack" from the device.
        /// </summary>
        public const string End_nack = "end_nack";
    }
}
