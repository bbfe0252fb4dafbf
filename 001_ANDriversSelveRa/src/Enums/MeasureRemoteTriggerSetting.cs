namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// State of the MEASURE button relative to remote commands. Unknown covers values that are not
    /// recognised.
    /// </summary>
    public enum MeasureRemoteTriggerSetting
    {
        /// <summary>
        ///   The measured button was not pressed at the time of processing the command. Anytime the measured button is being pressed, 
        ///   any spectroreflectance queries are ignored Therefore the MeasurementAvailable is not triggered due to remote trigging.
        /// </summary>
        MeasureButtonNotPressed,
        /// <summary>
        ///   The MEASURE button is pressed but there is no command.
        /// </summary>
        MeasureButtonPressed,
        /// <summary>
        ///   The instrument is in local mode, the MEASURE button is pressed, but it was still in the early stages of processing.
        ///   Therefore, the MEASURE button press is ignored.
        /// </summary>
        LocalModeNoPendingCommand,
        /// <summary>
        ///   The instrument is in local mode. A spectro command was in progress when the user pressed the MEASURE button. 
        ///   Therefore, the MEASURE button press is ignored for the remote trigged spectro command.
        /// </summary>
        LocalModePressedMeasured,
        Unknown
    }
}
