using System;
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// Used by ReadCalibrationStatus command. Returns class that contains 'calibration status'.
    /// </summary>
    public class CalibrationStatusValue : IEquatable<CalibrationStatusValue>
    {
        #region Public properties

        /// <summary>
        /// Get or sets the 'Calibration status' index number.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the type of measurement (Reflection or Transmission).
        /// </summary>
        public MeasurementModes MeasurementMode { get; set; } = MeasurementModes.Reflection;

        /// <summary>
        /// Gets or sets if the specular component is included or excluded in the measurement.
        /// </summary>
        public SpecPortSetting SpecularSettings { get; set; } = SpecPortSetting.Unknown;

        /// <summary>
        /// Gets or sets the current aperture setting.
        /// </summary>
        public ApertureSetting ApertureSettings { get; set; } = ApertureSetting.Unknown;

        /// <summary>
        /// Gets or sets the current calibration setting. 
        /// </summary>
        public CalibrationSetting CalibrationSettings { get; set; } = CalibrationSetting.Unknown;

        /// <summary>
        /// Gets or sets the UV filter type.
        /// </summary>
        public FilterSetting UVFilterType { get; set; } = FilterSetting.Unknown;

        #endregion
        #region Implementation of IEquatable

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(CalibrationStatusValue other)
        {
            // Equality ignores Index, so two entries that differ only in their position in the
            // status response compare equal.
            if (other == null)
            {
                return false;
            }
            // Every compared field is an enum, so each check is a plain value comparison and the
            // order of the checks does not change the result.
            if (MeasurementMode != other.MeasurementMode)
            {
                return false;
            }
            if (SpecularSettings != other.SpecularSettings)
            {
                return false;
            }
            if (ApertureSettings != other.ApertureSettings)
            {
                return false;
            }
            if (CalibrationSettings != other.CalibrationSettings)
            {
                return false;
            }
            if (UVFilterType != other.UVFilterType)
            {
                return false;
            }
            return true;
        }

        #endregion
        /// <inheritdoc />
        public override string ToString()
        {
            // Lines end in CRLF so the text can be nested inside the ToString output of
            // SelveRaCalibrationStatusValue and stay readable in trace logs.
            return "CalibrationStatus:\r\n" +
            $"Index: {Index}\r\n" +
            $"Measurement mode: {MeasurementMode}\r\n" +
            $"Specular component: {SpecularSettings}\r\n" +
            $"Aperture setting: {ApertureSettings}\r\n" +
            $"Calibration setting: {CalibrationSettings}\r\n" +
            $"UV filter type: {UVFilterType}\r\n";
        }
    }
}
