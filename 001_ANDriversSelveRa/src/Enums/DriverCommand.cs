/*
 * Names the driver operations and holds the raw command strings sent to the instrument.
 */
namespace AN.Drivers.SelveRa.Enums
{
    /// <summary>
    /// DriverCommand values identify an operation in CommandException and in each command's
    /// DriverCommand property.
    /// </summary>
    public enum DriverCommand
    {
        CalibrateBlack,
        CalibrateWhite,
        GetInstrumentInfo,
        GetInstrumentInfoExtended,
        GetInstrumentStatus,
        TakeMeasurementSpectro,
        SetCalibrationLED,
        SetServiceLED,
        ExtractWhiteReference,
        Reset,
        GetCalibrationStatus,
        SetUVFilter,
        ResetCurrentCalibration,
        GetInstrumentCapabilities,
        SetApertureSize,
        SetGlossComponent
    }

    /// <summary>
    /// The struct only groups constants. As C# const members, their text is copied into calling
    /// code at compile time, so changing one requires recompiling the callers.
    /// </summary>
    public struct DriverCommandWord
    {
        /// <summary>
        /// Most words are padded with trailing spaces, which are part of the constant's value.
        /// </summary>
        public const string GetInstrumentStatus = "S   ";
        public const string GetInstrumentInfo = "TY   ";
        public const string GetInstrumentInfoExtended = "ZTY ";
        public const string ExtractWhiteReference = "X   ";
        public const string GetInstrumentCapabilities = "H   ";
        public const string GetApertureSize = "A";
        public const string ResetAllReflectionCalibrations = "RR  ";
        public const string ResetAllTransimissionCalibrations = "RT  ";
        public const string ResetAllCalibrations = "R   ";
        public const string GetCalibrationStatus = "HC  ";
        public const string SetUVIncluded = "F000";
        public const string SetUV400nmCutoff = "F001";
        public const string SetUV420nmCutoff = "F002";
        public const string SetUV460nmCutoff = "F003";
        public const string ResetCurrentCalibration = "ZYRC";
    }
}
