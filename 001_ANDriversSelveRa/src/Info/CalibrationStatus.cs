using AN.Drivers.SelveRa.Enums;
using System.Diagnostics;
using System.Linq;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// Parses a raw status reply: the general status comes from SelveRaStatusFactory, and mode
    /// and specular settings come from a 7-character block.
    /// </summary>
    public class CalibrationStatus
    {
        private readonly string _calibrationStatus;

        public ISelveRaStatus SelveraStatus { get; }

        public CalibrationStatus(string status)
        {
            SelveraStatus = SelveRaStatusFactory.GetStatus(status);

            // Removes the CRLFs, skips the first 20 characters, then any leading 'x' padding, and
            // keeps 7. For example "xxRI12345" becomes "RI12345". A reply shorter than 20
            // characters after CRLF removal makes Substring throw.
            _calibrationStatus =
                    string.Join("",
                    status
                    .Replace("\r\n", "")
                    .Substring(20)
                    .SkipWhile(x => x == 'x').Take(7));
            Trace.TraceInformation(_calibrationStatus);
        }

        /// <summary>
        /// Gets the measurement mode.
        /// </summary>
        /// <value>
        /// The measurement mode.
        /// </value>
        public MeasurementModes MeasurementMode
        {
            get
            {
                var result = MeasurementModes.Unrecognized;
                // A block shorter than 7 characters counts as unparsable, so Unrecognized is
                // returned and the index below is never read.
                if (_calibrationStatus.Length != 7)
                    return result;

                switch (_calibrationStatus[0])
                {
                    // R for reflection, T for transmission; any other first character gives
                    // Unrecognized.
                    case 'R':
                        return MeasurementModes.Reflection;
                    case 'T':
                        return MeasurementModes.Transmission;
                    default:
                        return MeasurementModes.Unrecognized;
                }
            }
        }

        /// <summary>
        /// Gets the specular settings.
        /// </summary>
        /// <value>
        /// The specular settings.
        /// </value>
        public SpecPortSetting SpecularSettings
        {
            get
            {
                var result = SpecPortSetting.Unknown;
                // Same length rule as MeasurementMode: a block not exactly 7 long gives Unknown.
                if (_calibrationStatus.Length != 7)
                    return result;

                switch (_calibrationStatus[1])
                {
                    case 'I':
                        return SpecPortSetting.Included;
                    case 'E':
                        return SpecPortSetting.Excluded;
                    default:
                        return SpecPortSetting.Unknown;
                }
            }
        }

        /// <summary>
        /// Gets the aperture settings.
        /// </summary>
        /// <value>
        /// The aperture settings.
        /// </value>
        public ApertureSetting ApertureSettings => SelveraStatus.Aperture;

        /// <summary>
        /// Gets the calibration settings.
        /// </summary>
        /// <value>
        /// The calibration settings.
        /// </value>
        public CalibrationSetting CalibrationSettings => SelveraStatus.Calibration;

        /// <summary>
        /// Gets the UV filter type.
        /// </summary>
        /// <value>
        /// The UV filter type.
        /// </value>
        public FilterSetting UVFilterType => SelveraStatus.Filter;

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return $"Status: {SelveraStatus}\r\n" +
                $"Measurement mode: {MeasurementMode}\r\n" +
                $"Specular component: {SpecularSettings}\r\n" +
                $"Aperture setting: {ApertureSettings}\r\n" +
                $"Calibration setting: {CalibrationSettings}\r\n" +
                $"UV filter type: {UVFilterType}\r\n";
        }
    }
}
