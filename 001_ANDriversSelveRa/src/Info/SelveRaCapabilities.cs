using System.Collections.Generic;
using System.Linq;
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// More or less a wrapper class that gives the 'capability response' items  an explaining name and replaces the single character status codes with aliases.
    /// Is returned by <see cref="Commands.GetInstrumentCapabilities" />. A reported capability that is too short is padded with 'x'.
    /// </summary>
    public class SelveRaCapabilities
    {
        /// <summary>
        /// The 40-character 'x' default keeps every indexed property in range when the response is
        /// null or empty; in that case Valid stays false.
        /// </summary>
        private readonly string _capabilities = new string('x', 40);

        /// <summary>
        /// Initializes a new instance of the <see cref="SelveRaCapabilities" /> class.
        /// Parses the 'capability response' from <see cref="Commands.GetInstrumentCapabilities" /> to a more readable format that also gaplessly supports all properties.
        /// </summary>
        public SelveRaCapabilities(string capabilityResponse)
        {
            if (string.IsNullOrEmpty(capabilityResponse))
            {
                return;
            }

            // The second line is used when there is one, otherwise the whole response. Only
            // lengths under 40 are padded, so a longer line is kept as it is.
            var capabilityComponents = capabilityResponse.Replace("\r\n", "|").Split('|');
            _capabilities = capabilityComponents[capabilityComponents.Length > 1 ? 1 : 0];
            Valid = _capabilities.Length >= 40;
            // After padding, every property index up to 39 can be read; padded positions read as
            // 'x', which maps to No, NotAdjustable or the default mode.
            if (_capabilities.Length < 40) // Add missing to since property may access non-existing index.
            {
                _capabilities += new string('x', 40 - _capabilities.Length);
            }
        }

        /// <summary>
        /// Is true if parsed 'capability response' had correct length or better.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets how the specular port is controlled.
        /// </summary>
        public MechanismControlType SpecPortControl => ToMechanismControlType(_capabilities[0]);

        /// <summary>
        /// Gets how the UV filter is controlled.
        /// </summary>
        public MechanismControlType UVFilterControl => ToMechanismControlType(_capabilities[1]);

        /// <summary>
        /// Gets the number of UV filter steps.
        /// </summary>
        public string UVFilterSteps => _capabilities.Substring(2, 3);

        /// <summary>
        /// Gets how the viewing area is controlled.
        /// </summary>
        public MechanismControlType ViewingAreaControl => ToMechanismControlType(_capabilities[5]);

        /// <summary>
        /// Gets the support status of every aperture.
        /// </summary>
        public Dictionary<ApertureSupport, SupportStatus> ApertureSupportStatus => new Dictionary<ApertureSupport, SupportStatus>
        {
            { ApertureSupport.USAV, ToSupportStatus(6) },
            { ApertureSupport.SAV, ToSupportStatus(7) },
            { ApertureSupport.LAV, ToSupportStatus(8) },
            { ApertureSupport.XLAV, ToSupportStatus(9) },
            { ApertureSupport.MAV, ToSupportStatus(35) },
            { ApertureSupport.XUSAV, ToSupportStatus(36) },
            { ApertureSupport.Variable, ToSupportStatus(10) }
        };

        /// <summary>
        /// Returns true if the given aperture is supported.
        /// </summary>
        /// <param name="apertureSupport">The aperture to check.</param>
        public bool ApertureSupported(ApertureSupport apertureSupport)
        {
            // The dictionary is rebuilt on every property access, so this line builds it twice;
            // ContainsKey is true for every enum value defined below.
            return ApertureSupportStatus.ContainsKey(apertureSupport) && ApertureSupportStatus[apertureSupport] == SupportStatus.Yes;
        }

        /// <summary>
        /// Gets the number of aperture steps.
        /// </summary>
        public string ApertureSteps => _capabilities.Substring(11, 3);

        /// <summary>
        /// Gets the supported measurement mode.
        /// </summary>
        public SupportedMode TransmissionSupportedMode
        {
            get
            {
                // Any character other than 'T' or 'B', including padding, is read as reflection
                // only.
                switch (_capabilities[14])
                {
                    case 'T':
                        return SupportedMode.Transmission;

                    case 'B':
                        return SupportedMode.Both;

                    default:
                        return SupportedMode.Reflection;
                }
            }
        }

        /// <summary>
        /// Gets the supported feature/trigger mode.
        /// </summary>
        public FeatureTriggerMode FeatureTriggerSupport
        {
            get
            {
                // Any character other than 'T' or 'B' falls back to Feature.
                switch (_capabilities[15])
                {
                    case 'T':
                        return FeatureTriggerMode.Trigger;

                    case 'B':
                        return FeatureTriggerMode.Both;

                    default:
                        return FeatureTriggerMode.Feature;
                }
            }
        }

        /// <summary>
        /// Gets the start band.
        /// </summary>
        public string StartBand => _capabilities.Substring(16, 3);

        /// <summary>
        /// Gets the band width.
        /// </summary>
        public string BandWidth => _capabilities.Substring(19, 2);

        /// <summary>
        /// Gets the number of transmitted bands.
        /// </summary>
        public string NumberBandsTransmitted => _capabilities.Substring(21, 2);

        /// <summary>
        /// Gets the number of diodes.
        /// </summary>
        public string NumberDiods => _capabilities.Substring(23, 3);

        /// <summary>
        /// Gets the transmission viewing area.
        /// </summary>
        public string ViewAreaTransmission => _capabilities[26].ToString();

        /// <summary>
        /// Gets the first valid band.
        /// </summary>
        public string FirstValidBand => _capabilities.Substring(27, 2);

        /// <summary>
        /// Gets the number of valid points.
        /// </summary>
        public string ValidPoints => _capabilities.Substring(29, 2);

        /// <summary>
        /// Gets the number of extra calibration conditions.
        /// </summary>
        public string ExtraCalibrationConditions => _capabilities[31].ToString();

        /// <summary>
        /// Gets the protocol level.
        /// </summary>
        public string ProtocolLevel => _capabilities[32].ToString();

        /// <summary>
        /// Gets if aperture detection is supported.
        /// </summary>
        public SupportStatus ApertureDetectionSupport => ToSupportStatus(33);

        /// <summary>
        /// Gets if auto measure is supported.
        /// </summary>
        public SupportStatus AutoMeasureSupport => ToSupportStatus(34);

        /// <summary>
        /// Gets if SP2000 technology is supported.
        /// </summary>
        public SupportStatus SP2000TechnologySupport => ToSupportStatus(37);

        /// <summary>
        /// Gets if the instrument is gloss capable.
        /// </summary>
        public SupportStatus GlossCapable => ToSupportStatus(38);

        /// <summary>
        /// Gets if extended capabilities are supported.
        /// </summary>
        public SupportStatus ExtendedCapabilitiesSupport => ToSupportStatus(39);

        /// <inheritdoc />
        public override string ToString()
        {
            return "Instrument Capabilities:\r\n" +
            $"Valid: {Valid}\r\n" +
            $"Port control: {SpecPortControl}\r\n" +
            $"UVFilter control: {UVFilterControl}\r\n" +
            $"UV Filter steps: {UVFilterSteps}\r\n" +
            $"ViewingAreaControl: {ViewingAreaControl}\r\n" +
            "ApertureSupportStatus: " + string.Join("; ", ApertureSupportStatus.Select(x => $"{x.Key}: {x.Value}")) + "\r\n" +
            $"ApertureSteps: {ApertureSteps}\r\n" +
            $"TransmissionSupportedMode: {TransmissionSupportedMode}\r\n" +
            $"FeatureTriggerSupport: {FeatureTriggerSupport}\r\n" +
            $"StartBand: {StartBand}\r\n" +
            $"BandWidth: {BandWidth}\r\n" +
            $"NumberBandsTransmitted: {NumberBandsTransmitted}\r\n" +
            $"NumberDiods: {NumberDiods}\r\n" +
            $"ViewAreaTransmission: {ViewAreaTransmission}\r\n" +
            $"FirstValidBand: {FirstValidBand}\r\n" +
            $"ValidPoints: {ValidPoints}\r\n" +
            $"ExtraCalibrationConditions: {ExtraCalibrationConditions}\r\n" +
            $"ProtocolLevel: {ProtocolLevel}\r\n" +
            $"ApertureDetectionSupport: {ApertureDetectionSupport}\r\n" +
            $"AutoMeasureSupport: {AutoMeasureSupport}\r\n" +
            $"SP2000TechnologySupport: {SP2000TechnologySupport}\r\n" +
            $"GlossCapable: {GlossCapable}\r\n" +
            $"ExtendedCapabilitiesSupport: {ExtendedCapabilitiesSupport}";
        }

        /// <summary>
        /// Any unknown code, including padding 'x', maps to NotAdjustable.
        /// </summary>
        private static MechanismControlType ToMechanismControlType(char code)
        {
            switch (code)
            {
                case 'A':
                    return MechanismControlType.FullyAutomated;

                case 'N':
                    return MechanismControlType.AutomatedAdjustedWithSensor;

                case 'M':
                    return MechanismControlType.ManuallyAdjustedWithSensor;

                case 'W':
                    return MechanismControlType.ManuallyAdjustedWithoutSensor;

                case 'S':
                    return MechanismControlType.AutomatedManuallyAdjustedWithoutSensor;

                default:
                    return MechanismControlType.NotAdjustable;
            }
        }

        private SupportStatus ToSupportStatus(int index)
        {
            // Only an uppercase 'Y' counts as supported; every other character, including padding,
            // gives No.
            return _capabilities[index] == 'Y' ? SupportStatus.Yes : SupportStatus.No;
        }

        /// <summary>
        /// Apertures that may be supported by the instrument.
        /// </summary>
        public enum ApertureSupport
        {
            /// <summary>
            /// These numbers are enum identities only and are not the positions in the capability
            /// string.
            /// </summary>
            XUSAV = 0,
            USAV = 1,
            SAV = 2,
            MAV = 3,
            LAV = 4,
            XLAV = 5,
            Variable = 6
        }

        /// <summary>
        /// Feature/trigger modes.
        /// </summary>
        public enum FeatureTriggerMode
        {
            Feature = 0,
            Trigger = 1,
            Both = 2
        }

        /// <summary>
        /// Support status of a capability.
        /// </summary>
        public enum SupportStatus
        {
            /// <summary>
            /// Yes is 0, so a default SupportStatus reads as Yes.
            /// </summary>
            Yes = 0,
            No = 1
        }

        /// <summary>
        /// Supported measurement modes.
        /// </summary>
        public enum SupportedMode
        {
            Reflection = 0,
            Transmission = 1,
            Both = 2
        }
    }
}
