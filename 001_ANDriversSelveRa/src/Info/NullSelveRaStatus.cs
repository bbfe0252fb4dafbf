/*
 * Status object returned by SelveRaStatusFactory for a null or empty status string. Every setting
 * and error code reads as Unknown, CalibrationError reads as false and the firmware version reads
 * as an empty string, so every field can be read without a parsed reply.
 */
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    public sealed class NullSelveRaStatus : ISelveRaStatus
    {
        public SpecPortSetting SpecPort
        {
            get { return SpecPortSetting.Unknown; }
        }

        public ApertureSetting Aperture
        {
            get { return ApertureSetting.Unknown; }
        }

        public CalibrationSetting Calibration
        {
            get { return CalibrationSetting.Unknown; }
        }

        public FilterSetting Filter
        {
            get { return FilterSetting.Unknown; }
        }

        public MeasureRemoteTriggerSetting MeasureRemoteTrigger
        {
            get { return MeasureRemoteTriggerSetting.Unknown; }
        }

        public GeometrySetting Geometry
        {
            get { return GeometrySetting.Unknown; }
        }

        /// <summary>
        /// Returns false rather than an unknown state because the type is bool, so a reader cannot
        /// tell it apart from a real "no error".
        /// </summary>
        public bool CalibrationError
        {
            get { return false; }
        }

        public FirmwareErrorCode FirmwareError
        {
            get { return FirmwareErrorCode.Unknown; }
        }

        public ViewerErrorCode ViewerError
        {
            get { return ViewerErrorCode.Unknown; }
        }

        public MeasurementErrorCode MeasurementError
        {
            get { return MeasurementErrorCode.Unknown; }
        }

        public SpecPortErrorCode SpecPortError
        {
            get { return SpecPortErrorCode.Unknown; }
        }

        public ApertureErrorCode ApertureError
        {
            get { return ApertureErrorCode.Unknown; }
        }

        public FilterErrorCode FilterError
        {
            get { return FilterErrorCode.Unknown; }
        }

        public ModelType ModelType
        {
            get { return ModelType.Unknown; }
        }

        /// <summary>
        /// Returns an empty string, not null.
        /// </summary>
        public string FirmwareVersion
        {
            get { return string.Empty; }
        }
    }
}
