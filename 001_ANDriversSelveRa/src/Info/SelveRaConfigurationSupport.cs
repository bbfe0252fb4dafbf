using System.Collections.Generic;
using System.Linq;
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// Parsing class of the configuration support status
    /// </summary>
    public class SelveRaConfigurationSupport
    {
        /// <summary>
        /// Configuration support status
        /// </summary>
        private readonly string _configurationSupport;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelveRaConfigurationSupport"/> class.
        /// </summary>
        /// <param name="configSupport">The configuration support.</param>
        public SelveRaConfigurationSupport(string configSupport)
        {
            // Replies longer than 40 characters are taken to start with a 20-character prefix that
            // is dropped before trimming, so index 0 below is the first configuration character. A
            // reply of 40 characters or fewer is only trimmed. Example: a 60-character reply keeps
            // characters 20 to 59, so a 40-character configuration block lines up with indexes 0
            // to 39.
            _configurationSupport = configSupport.Length > 40 ? configSupport.Substring(20).Trim('\r', '\n') : configSupport.Trim('\r', '\n');
        }

        /// <summary>
        /// Gets the spec port control.
        /// </summary>
        /// <value>The spec port control.</value>
        public MechanismControlType SpecPortControl
        {
            get
            {
                // Any character other than A, N, M, W or S, including a space, reads as
                // NotAdjustable. The same letter mapping is repeated for the UV filter and viewing
                // area fields, so a change to one switch should be made to all three.
                MechanismControlType specPortControl = MechanismControlType.NotAdjustable;
                // Character 0 holds the spec port mechanism.
                switch (_configurationSupport[0])
                {
                    case 'A':
                        specPortControl = MechanismControlType.FullyAutomated;
                        break;
                    case 'N':
                        specPortControl = MechanismControlType.AutomatedAdjustedWithSensor;
                        break;
                    case 'M':
                        specPortControl = MechanismControlType.ManuallyAdjustedWithSensor;
                        break;
                    case 'W':
                        specPortControl = MechanismControlType.ManuallyAdjustedWithoutSensor;
                        break;
                    case 'S':
                        specPortControl = MechanismControlType.AutomatedManuallyAdjustedWithoutSensor;
                        break;
                }
                return specPortControl;
            }
        }

        /// <summary>
        /// Gets the UV filter control.
        /// </summary>
        /// <value>The UV filter control.</value>
        public MechanismControlType UVFilterControl
        {
            get
            {
                MechanismControlType mechanismControl = MechanismControlType.NotAdjustable;
                // Character 1 holds the UV filter mechanism and uses the same letters as the spec
                // port field.
                switch (_configurationSupport[1])
                {
                    case 'A':
                        mechanismControl = MechanismControlType.FullyAutomated;
                        break;
                    case 'N':
                        mechanismControl = MechanismControlType.AutomatedAdjustedWithSensor;
                        break;
                    case 'M':
                        mechanismControl = MechanismControlType.ManuallyAdjustedWithSensor;
                        break;
                    case 'W':
                        mechanismControl = MechanismControlType.ManuallyAdjustedWithoutSensor;
                        break;
                    case 'S':
                        mechanismControl = MechanismControlType.AutomatedManuallyAdjustedWithoutSensor;
                        break;
                }
                return mechanismControl;
            }
        }

        /// <summary>
        /// Gets the UV filter steps.
        /// </summary>
        /// <value>The UV filter steps.</value>
        public string UVFilterSteps
        {
            // Characters 2 to 4 are returned as raw text without parsing, so leading zeros or
            // spaces are kept.
            get { return new string(_configurationSupport.ToCharArray(2, 3)); }
        }

        /// <summary>
        /// Gets the viewing area control.
        /// </summary>
        /// <value>The viewing area control.</value>
        public MechanismControlType ViewingAreaControl
        {
            get
            {
                MechanismControlType viewingAreaControl = MechanismControlType.NotAdjustable;
                // Character 5 holds the viewing area mechanism.
                switch (_configurationSupport[5])
                {
                    case 'A':
                        viewingAreaControl = MechanismControlType.FullyAutomated;
                        break;
                    case 'N':
                        viewingAreaControl = MechanismControlType.AutomatedAdjustedWithSensor;
                        break;
                    case 'M':
                        viewingAreaControl = MechanismControlType.ManuallyAdjustedWithSensor;
                        break;
                    case 'W':
                        viewingAreaControl = MechanismControlType.ManuallyAdjustedWithoutSensor;
                        break;
                    case 'S':
                        viewingAreaControl = MechanismControlType.AutomatedManuallyAdjustedWithoutSensor;
                        break;
                }
                return viewingAreaControl;
            }
        }

        /// <summary>
        /// Gets the aperture support status.
        /// </summary>
        /// <value>The aperture support status.</value>
        public Dictionary<ApertureSupport, SupportStatus> ApertureSupportStatus
        {
            get
            {
                // A new dictionary is built on every read, so changing the returned instance does
                // not affect this object. Characters 6 to 10 map to the five apertures in
                // declaration order, and only an uppercase 'Y' counts as supported.
                return new Dictionary<ApertureSupport, SupportStatus>
                {
                    {ApertureSupport.USAV, _configurationSupport[6] == 'Y' ? SupportStatus.Yes : SupportStatus.No},
                    {ApertureSupport.SAV, _configurationSupport[7] == 'Y' ? SupportStatus.Yes : SupportStatus.No},
                    {ApertureSupport.LAV, _configurationSupport[8] == 'Y' ? SupportStatus.Yes : SupportStatus.No},
                    {ApertureSupport.XLAV, _configurationSupport[9] == 'Y' ? SupportStatus.Yes : SupportStatus.No},
                    {ApertureSupport.Variable, _configurationSupport[10] == 'Y' ? SupportStatus.Yes : SupportStatus.No}
                };
            }
        }

        /// <summary>
        /// Gets the aperture steps.
        /// </summary>
        /// <value>The aperture steps.</value>
        public string ApertureSteps
        {
            // Characters 11 to 13 are returned as raw text.
            get { return new string(_configurationSupport.ToCharArray(11, 3)); }
        }

        /// <summary>
        /// Gets the transmission supported mode.
        /// </summary>
        /// <value>The transmission supported mode.</value>
        public SupportedMode TransmissionSupportedMode
        {
            get
            {
                // Character 14 is read. An unknown character falls back to Reflection, so an
                // unrecognised device reply cannot be told apart from a genuine 'R'.
                SupportedMode supportedMode = SupportedMode.Reflection;
                switch (_configurationSupport[14])
                {
                    case 'R':
                        supportedMode = SupportedMode.Reflection;
                        break;
                    case 'T':
                        supportedMode = SupportedMode.Transmission;
                        break;
                    case 'B':
                        supportedMode = SupportedMode.Both;
                        break;
                }
                return supportedMode;
            }
        }

        /// <summary>
        /// Gets the feature trigger support status.
        /// </summary>
        /// <value>The feature trigger support status.</value>
        public FeatureTriggerMode FeatureTriggerSupport
        {
            get
            {
                // Character 15 is read. An unknown character falls back to Feature, the same as
                // 'F'.
                FeatureTriggerMode featureTriggerMode = FeatureTriggerMode.Feature;
                switch (_configurationSupport[15])
                {
                    case 'F':
                        featureTriggerMode = FeatureTriggerMode.Feature;
                        break;
                    case 'T':
                        featureTriggerMode = FeatureTriggerMode.Trigger;
                        break;
                    case 'B':
                        featureTriggerMode = FeatureTriggerMode.Both;
                        break;
                }
                return featureTriggerMode;
            }
        }

        /// <summary>
        /// Gets the start band.
        /// </summary>
        /// <value>The start band.</value>
        public string StartBand
        {
            // The fields from here to character 31 are fixed-width raw text: start band in 16 to
            // 18, band width in 19 to 20, band count in 21 to 22, diode count in 23 to 25. Moving
            // any offset shifts every field after it.
            get { return new string(_configurationSupport.ToCharArray(16, 3)); }
        }

        /// <summary>
        /// Gets the width of the band.
        /// </summary>
        /// <value>The width of the band.</value>
        public string BandWidth
        {
            get { return new string(_configurationSupport.ToCharArray(19, 2)); }
        }

        /// <summary>
        /// Gets the number bands transmitted.
        /// </summary>
        /// <value>The number bands transmitted.</value>
        public string NumberBandsTransmitted
        {
            get { return new string(_configurationSupport.ToCharArray(21, 2)); }
        }

        /// <summary>
        /// Gets the number diods.
        /// </summary>
        /// <value>The number diods.</value>
        public string NumberDiods
        {
            get { return new string(_configurationSupport.ToCharArray(23, 3)); }
        }

        /// <summary>
        /// Gets the view area transmission.
        /// </summary>
        /// <value>The view area transmission.</value>
        public string ViewAreaTransmission
        {
            // Character 26 is a single raw character.
            get { return _configurationSupport[26].ToString(); }
        }

        /// <summary>
        /// Gets the first valid band.
        /// </summary>
        /// <value>The first valid band.</value>
        public string FirstValidBand
        {
            // Characters 27 to 28 hold the first valid band and characters 29 to 30 hold the valid
            // points.
            get { return new string(_configurationSupport.ToCharArray(27, 2)); }
        }

        /// <summary>
        /// Gets the valid points.
        /// </summary>
        /// <value>The valid points.</value>
        public string ValidPoints
        {
            get { return new string(_configurationSupport.ToCharArray(29, 2)); }
        }

        /// <summary>
        /// Gets the extra calibration conditions.
        /// </summary>
        /// <value>The extra calibration conditions.</value>
        public string ExtraCalibrationConditions
        {
            // Characters 31 and 32 are single raw characters.
            get { return _configurationSupport[31].ToString(); }
        }

        /// <summary>
        /// Gets the protocol level.
        /// </summary>
        /// <value>The protocol level.</value>
        public string ProtocolLevel
        {
            get { return _configurationSupport[32].ToString(); }
        }

        /// <summary>
        /// Gets the aperture detection support.
        /// </summary>
        /// <value>The aperture detection support.</value>
        public SupportStatus ApertureDetectionSupport
        {
            get
            {
                // Characters 33 to 39 are Y/N flags. Anything other than an uppercase 'Y',
                // including lowercase or a space, reads as No.
                if (_configurationSupport[33] != 'Y')
                    return SupportStatus.No;
                return SupportStatus.Yes;
            }
        }

        /// <summary>
        /// Gets the auto measure support.
        /// </summary>
        /// <value>The auto measure support.</value>
        public SupportStatus AutoMeasureSupport
        {
            get
            {
                if (_configurationSupport[34] != 'Y')
                    return SupportStatus.No;
                return SupportStatus.Yes;
            }
        }

        /// <summary>
        /// Gets the MAV aperture support.
        /// </summary>
        /// <value>The MAV aperture support.</value>
        public SupportStatus MAVApertureSupport
        {
            get
            {
                if (_configurationSupport[35] != 'Y')
                    return SupportStatus.No;
                return SupportStatus.Yes;
            }
        }

        /// <summary>
        /// Gets the XUSAV aperture support.
        /// </summary>
        /// <value>The XUSAV aperture support.</value>
        public SupportStatus XUSAVApertureSupport
        {
            get
            {
                if (_configurationSupport[36] != 'Y')
                    return SupportStatus.No;
                return SupportStatus.Yes;
            }
        }

        /// <summary>
        /// Gets the SP2000 technology support.
        /// </summary>
        /// <value>The SP2000 technology support.</value>
        public SupportStatus SP2000TechnologySupport
        {
            get
            {
                if (_configurationSupport[37] != 'Y')
                    return SupportStatus.No;
                return SupportStatus.Yes;
            }
        }

        /// <summary>
        /// Gets the gloss capable.
        /// </summary>
        /// <value>The gloss capable.</value>
        public SupportStatus GlossCapable
        {
            get
            {
                if (_configurationSupport[38] != 'Y')
                    return SupportStatus.No;
                return SupportStatus.Yes;
            }
        }

        /// <summary>
        /// Gets the extended capabilities support.
        /// </summary>
        /// <value>The extended capabilities support.</value>
        public SupportStatus ExtendedCapabilitiesSupport
        {
            get
            {
                if (_configurationSupport[39] != 'Y')
                    return SupportStatus.No;
                return SupportStatus.Yes;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Every getter is evaluated here, so a configuration block shorter than 40 characters
            // makes ToString throw rather than print a partial result.
            return string.Format("Port control: {0}\r\n", SpecPortControl) +
                string.Format("UVFilter control: {0}\r\n", UVFilterControl) +
                string.Format("UV Filter steps: {0}\r\n", UVFilterSteps) +
                string.Format("ViewingAreaControl:{0}\r\n", ViewingAreaControl) +
                string.Format("ApertureSupportStatus: {0}\r\n",
                              string.Join("; ",
                                          ApertureSupportStatus.Select(
                                              x => string.Format("{0}: {1}", x.Key, x.Value)))) +
                string.Format("ApertureSteps: {0}\r\n", ApertureSteps) +
                string.Format("TransmissionSupportedMode: {0}\r\n", TransmissionSupportedMode) +
                string.Format("FeatureTriggerSupport: {0}\r\n", FeatureTriggerSupport) +
                string.Format("StartBand: {0}\r\n", StartBand) +
                string.Format("BandWidth:{0}\r\n", BandWidth) +
                string.Format("NumberBandsTransmitted: {0}\r\n", NumberBandsTransmitted) +
                string.Format("NumberDiods: {0}\r\n", NumberDiods) +
                string.Format("ViewAreaTransmission: {0}\r\n", ViewAreaTransmission) +
                string.Format("FirstValidBand: {0}\r\n", FirstValidBand) +
                string.Format("ValidPoints: {0}\r\n", ValidPoints) +
                string.Format("ExtraCalibrationConditions: {0}\r\n", ExtraCalibrationConditions) +
                string.Format("ProtocolLevel: {0}\r\n", ProtocolLevel) +
                string.Format("ApertureDetectionSupport: {0}\r\n", ApertureDetectionSupport) +
                string.Format("AutoMeasureSupport: {0}\r\n", AutoMeasureSupport) +
                string.Format("MAVApertureSupport: {0}\r\n", MAVApertureSupport) +
                string.Format("XUSAVApertureSupport: {0}\r\n", XUSAVApertureSupport) +
                string.Format("SP2000TechnologySupport: {0}\r\n", SP2000TechnologySupport) +
                string.Format("GlossCapable: {0}\r\n", GlossCapable) +
                string.Format("ExtendedCapabilitiesSupport: {0}", ExtendedCapabilitiesSupport);
        }

        #region Nested type: ApertureSupport

        /// <summary>
        /// Aperture support enum
        /// </summary>
        public enum ApertureSupport
        {
            /// <summary>
            /// USAV
            /// </summary>
            USAV,
            /// <summary>
            /// SAV
            /// </summary>
            SAV,
            /// <summary>
            /// LAV
            /// </summary>
            LAV,
            /// <summary>
            /// XLAV
            /// </summary>
            XLAV,
            /// <summary>
            /// Variable
            /// </summary>
            Variable
        }

        #endregion

        #region Nested type: FeatureTriggerMode

        /// <summary>
        /// Feature trigger mode
        /// </summary>
        public enum FeatureTriggerMode
        {
            /// <summary>
            /// Feature
            /// </summary>
            Feature,
            /// <summary>
            /// Trigger
            /// </summary>
            Trigger,
            /// <summary>
            /// Both
            /// </summary>
            Both
        }

        #endregion

        #region Nested type: MeasureButtonSupport

        /// <summary>
        /// Measure button support enum
        /// </summary>
        public enum MeasureButtonSupport
        {
            /// <summary>
            /// Feature
            /// </summary>
            Feature,
            /// <summary>
            /// Trigger
            /// </summary>
            Trigger,
            /// <summary>
            /// Both
            /// </summary>
            Both
        }

        #endregion

        #region Nested type: SupportStatus

        /// <summary>
        /// Support status enum
        /// </summary>
        public enum SupportStatus
        {
            /// <summary>
            /// Yes
            /// </summary>
            Yes,
            /// <summary>
            /// No
            /// </summary>
            No
        }

        #endregion

        #region Nested type: SupportedMode

        /// <summary>
        /// Supported mode enum
        /// </summary>
        public enum SupportedMode
        {
            /// <summary>
            /// Reflection
            /// </summary>
            Reflection,
            /// <summary>
            /// Transmission
            /// </summary>
            Transmission,
            /// <summary>
            /// Both
            /// </summary>
            Both
        }

        #endregion
    }
}
