/*
 * Read-only view of extended instrument status that pairs the basic status with further settings
 * and values. Many members are plain strings, so any parsing or unit handling is left to callers.
 */
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    public interface ISelveRaStatusExtended
    {
        /// <summary>
        /// The basic status is nested rather than inherited, so its members are reached through
        /// this property.
        /// </summary>
        ISelveRaStatus SelveraStatus { get; }
        ErrorCodes ErrorCode { get; }
        string RemainingCalibrationTime { get; }
        ApertureSetting DetectedAperture { get; }
        /// <summary>
        /// ActivationStatus members can be Enabled, Disabled or Unknown, numbered 1, 0 and -1.
        /// </summary>
        ActivationStatus GlossCompensation { get; }
        ActivationStatus _5NmOutput { get; }
        /// <summary>
        /// The flash count is a string here, while TakeMeasurementSpectroCommand takes an int.
        /// </summary>
        string NumberOfFlashes { get; }
        ActivationStatus Gloss { get; }
        MeasureType Transmittance { get; }
        ActivationStatus GlossSmoothing { get; }
        ActivationStatus AutoZoom { get; }
        string CalibrationTimeInterval { get; }
        ActivationStatus StatusInformation { get; }
        string LastUVCalibrationTime { get; }
        string UVUser { get; }
        string PValue { get; }
        string QValue { get; }
        string CValue { get; }
        string mValue { get; }
        string nValue { get; }
        string kValue { get; }
        string phiValue { get; }
        string BBValue { get; }
        string DValue { get; }
        string NomessValue { get; }
        string WhitenessValues { get; }
        string GGUv { get; }
        string GGLastWhite { get; }
        string GGCalibrationTime { get; }
        string D6510Uv { get; }
        string D6510LastWhite { get; }
        string D6510CalibrationTime { get; }
        string C2Uv { get; }
        string C2LastWhite { get; }
        string C2CalibrationTime { get; }
        string ISOUv { get; }
        string ISOLastWhite { get; }
        string ISOCalibrationTime { get; }
        string bSpec { get; }
        string bAper { get; }
        TransmissionSwitches TransmissionSwitch { get; }
        string SerialNumber { get; }
    }
}
