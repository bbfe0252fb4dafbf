/*
 * Read-only view of a decoded instrument status. TakeMeasurementSpectroCommand gets one from
 * SelveRaStatusFactory using the first 20 characters of each reply. It then checks the
 * SpecPortError, CalibrationError and MeasurementError members.
 */
using System;
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    public interface ISelveRaStatus
    {
        SpecPortSetting SpecPort { get; }
        ApertureSetting Aperture { get; }
        CalibrationSetting Calibration { get; }
        FilterSetting Filter { get; }
        MeasureRemoteTriggerSetting MeasureRemoteTrigger { get; }
        GeometrySetting Geometry { get; }
        Boolean CalibrationError { get; }
        FirmwareErrorCode FirmwareError { get; }
        ViewerErrorCode ViewerError { get; }
        MeasurementErrorCode MeasurementError { get; }
        SpecPortErrorCode SpecPortError { get; }
        ApertureErrorCode ApertureError { get; }
        FilterErrorCode FilterError { get; }
        ModelType ModelType { get; }
        /// <summary>
        /// The firmware version is kept as text.
        /// </summary>
        string FirmwareVersion { get; }
    }
}
