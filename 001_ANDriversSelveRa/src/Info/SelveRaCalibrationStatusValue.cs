using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// Parses a raw calibration status response: the first line fills CurrentCalibrationStatus
    /// through the status factory, and each following line may add one entry to
    /// CalibrationStatuses.
    /// </summary>
    public class SelveRaCalibrationStatusValue
    {
        private readonly bool _extraCalibrationConditions;

        /// <summary>
        /// Holds information about the last received <see cref="ISelveRaStatus"/>.
        /// </summary>
        public ISelveRaStatus SelveraStatus { get; }

        /// <summary>
        /// Returns the 'current' calibration status. In standard instruments this is the only set of 'calibration status'.
        /// </summary>
        public CalibrationStatusValue CurrentCalibrationStatus { get; } = new CalibrationStatusValue();

        /// <summary>
        /// Gets a <see cref="List{T}"/> that holds the calibration status entries that follow the first line of the status.
        /// </summary>
        public List<CalibrationStatusValue> CalibrationStatuses { get; } = new List<CalibrationStatusValue>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SelveRaCalibrationStatusValue" /> class.
        /// </summary>
        /// <param name="status">The status string.</param>
        public SelveRaCalibrationStatusValue(string status)
        {
            // The current status always comes from the factory, even for short or empty input, so
            // the properties below never depend on the per-line parsing.
            SelveraStatus = SelveRaStatusFactory.GetStatus(status);
            // MeasurementMode is not carried in the status, so it is forced to Reflection here.
            CurrentCalibrationStatus.MeasurementMode = MeasurementModes.Reflection;
            CurrentCalibrationStatus.SpecularSettings = SelveraStatus.SpecPort;
            CurrentCalibrationStatus.ApertureSettings = SelveraStatus.Aperture;
            CurrentCalibrationStatus.CalibrationSettings = SelveraStatus.Calibration;
            CurrentCalibrationStatus.UVFilterType = SelveraStatus.Filter;

            // Responses shorter than 20 characters are treated as having no extra lines;
            // CalibrationStatuses stays empty and _extraCalibrationConditions stays false.
            if (string.IsNullOrEmpty(status) || status.Length < 20)
            {
                return;
            }

            int i = 0;
            // CRLF is turned into '|' so lines and any '|' separators split the same way; a bare
            // CR or LF is not a separator.
            var statusParts = status.Replace("\r\n", "|").Split('|');
            foreach (var rawPart in statusParts.Skip(1))
            {
                var statusPart = new string(rawPart.SkipWhile(v => v == 'x').ToArray());
                // A line is used only if exactly 7 characters remain after its leading 'x'
                // padding, e.g. "xxREUR000" keeps "REUR000" and is accepted.
                if (statusPart.Length != 7)
                {
                    // Index still advances on skipped lines, so Index keeps a line's position
                    // among the lines after the first, not its position in the list.
                    i++; // Try next in sequence index.
                    continue;
                }

                Trace.TraceInformation("CalibrationStatus: " + statusPart);

                var calibrationStatus = new CalibrationStatusValue { Index = i++ };
                // The character checks below read statusPart after its leading 'x' padding is
                // removed; an unmatched character leaves that field at its default.
                switch (statusPart[0])
                {
                    case 'R':
                        calibrationStatus.MeasurementMode = MeasurementModes.Reflection;
                        break;

                    case 'T':
                        calibrationStatus.MeasurementMode = MeasurementModes.Transmission;
                        break;
                }

                switch (statusPart[1])
                {
                    case 'E':
                        calibrationStatus.SpecularSettings = SpecPortSetting.Excluded;
                        break;

                    case 'I':
                        calibrationStatus.SpecularSettings = SpecPortSetting.Included;
                        break;
                }

                switch (statusPart[2])
                {
                    case 'U':
                        calibrationStatus.ApertureSettings = ApertureSetting.USAV;
                        break;

                    case 'S':
                        calibrationStatus.ApertureSettings = ApertureSetting.SAV;
                        break;

                    case 'N':
                        calibrationStatus.ApertureSettings = ApertureSetting.LAV;
                        break;

                    case 'X':
                        calibrationStatus.ApertureSettings = ApertureSetting.XLAV;
                        break;

                    case 'M':
                        calibrationStatus.ApertureSettings = ApertureSetting.MAV;
                        break;
                }

                switch (statusPart[3])
                {
                    case 'T':
                        calibrationStatus.CalibrationSettings = CalibrationSetting.Transmission;
                        break;

                    case 'R':
                        calibrationStatus.CalibrationSettings = CalibrationSetting.Reflection;
                        break;

                    case 'B':
                        calibrationStatus.CalibrationSettings = CalibrationSetting.BlackCalibrationMeasurement;
                        break;

                    case 'W':
                        calibrationStatus.CalibrationSettings = CalibrationSetting.WhiteCalibrationMeasurement;
                        break;

                    case 'E':
                        calibrationStatus.CalibrationSettings = CalibrationSetting.Error;
                        break;
                }

                // Characters 4 to 6 hold the three-digit filter code; an unknown code leaves the
                // filter as Unknown.
                switch (new string(statusPart.ToCharArray(4, 3)))
                {
                    case "000":
                        calibrationStatus.UVFilterType = FilterSetting.NoFiltering;
                        break;

                    case "001":
                        calibrationStatus.UVFilterType = FilterSetting.Cutoff400nm;
                        break;

                    case "002":
                        calibrationStatus.UVFilterType = FilterSetting.Cutoff420nm;
                        break;

                    case "003":
                        calibrationStatus.UVFilterType = FilterSetting.Cutoff460nm;
                        break;
                }

                CalibrationStatuses.Add(calibrationStatus);

                Trace.TraceInformation($"{calibrationStatus}");
            }


            // This is true whenever the response contained a separator, even if no line passed the
            // length check; lookups then return NotCalibrated.
            _extraCalibrationConditions = statusParts.Length > 1;
        }

        /// <summary>Returns the MeasurementMode in use. This is not reflected in the 'status' so is placed here.</summary>
        public MeasurementModes MeasurementMode => CurrentCalibrationStatus.MeasurementMode;

        /// <summary>Returns the specular component setting of the current calibration status.</summary>
        public SpecPortSetting SpecularSettings => CurrentCalibrationStatus.SpecularSettings;

        /// <summary>
        /// Returns the current aperture setting.
        /// </summary>
        public ApertureSetting ApertureSettings => CurrentCalibrationStatus.ApertureSettings;

        /// <summary>
        /// Returns the calibration setting.
        /// </summary>
        public CalibrationSetting CalibrationSettings => CurrentCalibrationStatus.CalibrationSettings;

        /// <summary>
        /// Returns the UV filter type of the current calibration status.
        /// </summary>
        public FilterSetting UVFilterType => CurrentCalibrationStatus.UVFilterType;

        /// <summary>
        /// Returns the calibration setting for the given conditions. Without extra calibration conditions the 'current' calibration setting is returned,
        /// otherwise the matching entry in <see cref="CalibrationStatuses"/> is used.
        /// </summary>
        /// <param name="specularSetting">The specular setting.</param>
        /// <param name="apertureSetting">The aperture setting.</param>
        /// <param name="filterSetting">The filter setting.</param>
        /// <returns>CalibrationSetting.NotCalibrated if no matching entry exists, the actual value otherwise.</returns>
        public CalibrationSetting GetCalibrationSetting(SpecPortSetting specularSetting, ApertureSetting apertureSetting, FilterSetting filterSetting)
        {
            // With extra conditions, the first entry matching specular, aperture and filter
            // decides; measurement mode is not part of the match.
            if (_extraCalibrationConditions)
            {
                return CalibrationStatuses.FirstOrDefault(c => c.SpecularSettings == specularSetting && c.ApertureSettings == apertureSetting && c.UVFilterType == filterSetting)?.CalibrationSettings ??
                       CalibrationSetting.NotCalibrated;
            }

            return CurrentCalibrationStatus.CalibrationSettings;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is calibrated.
        /// Checks the current if no extra calibration conditions, else it checks every item in <see cref="CalibrationStatuses" /> list.
        /// </summary>
        public bool IsCalibrated(SpecPortSetting specularSetting, ApertureSetting apertureSetting, FilterSetting filterSetting)
        {
            var calibrationSetting = GetCalibrationSetting(specularSetting, apertureSetting, filterSetting);
            // Only Reflection and Transmission count as calibrated; the Black, White, Error,
            // Unknown and NotCalibrated settings all count as not calibrated.
            return calibrationSetting == CalibrationSetting.Reflection || calibrationSetting == CalibrationSetting.Transmission;
        }
        /// <inheritdoc />
        public override string ToString()
        {
            return $"Status: {SelveraStatus}\r\nCurrent {CurrentCalibrationStatus}\r\n";
        }
    }
}
