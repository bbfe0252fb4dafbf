using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// Reads the extended status reply by fixed character positions. The reply is stored as given,
    /// not trimmed, so offsets count from its first character. Any getter throws if the reply is
    /// shorter than that field's end; the serial number needs at least 583 characters.
    /// </summary>
    public class SelveRaStatusExtended : ISelveRaStatusExtended
    {
        private readonly string _extendedStatus;

        /// <summary>
        /// Gets the SelveraStatus interface.
        /// </summary>
        public ISelveRaStatus SelveraStatus
        {
            // A new status object is parsed from the same reply on every read.
            get { return SelveRaStatusFactory.GetStatus(_extendedStatus); }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public ErrorCodes ErrorCode
        {
            // Only the single digit at character 20 is parsed, so codes above 9 cannot be
            // represented. A non-digit throws FormatException.
            get { return (ErrorCodes)int.Parse(_extendedStatus[20].ToString()); }
        }

        /// <summary>
        /// Gets the remaining calibration time.
        /// </summary>
        /// <value>The remaining calibration time.</value>
        public string RemainingCalibrationTime
        {
            // Characters 21 to 24 are raw text. ToString labels this value in minutes.
            get { return new string(_extendedStatus.ToCharArray(21, 4)); }
        }

        /// <summary>
        /// Gets the detected aperture.
        /// </summary>
        /// <value>The detected aperture.</value>
        public ApertureSetting DetectedAperture
        {
            get
            {
                // Character 25 is read, and any letter other than U, S, N, X or M reads as
                // Variable. The letter 'N' maps to LAV.
                ApertureSetting apertureSetting = ApertureSetting.Variable;
                switch (_extendedStatus[25])
                {
                    case 'U':
                        apertureSetting = ApertureSetting.USAV;
                        break;
                    case 'S':
                        apertureSetting = ApertureSetting.SAV;
                        break;
                    case 'N':
                        apertureSetting = ApertureSetting.LAV;
                        break;
                    case 'X':
                        apertureSetting = ApertureSetting.XLAV;
                        break;
                    case 'M':
                        apertureSetting = ApertureSetting.MAV;
                        break;
                }
                return apertureSetting;
            }
        }

        /// <summary>
        /// Gets the gloss compensation status.
        /// </summary>
        /// <value>The gloss compensation status.</value>
        public ActivationStatus GlossCompensation
        {
            get
            {
                // These flags compare against the control character with code 1, not the digit
                // '1'. A reply carrying ASCII '1' therefore reads as Disabled.
                if (_extendedStatus[26] != (char)1)
                    return ActivationStatus.Disabled;
                return ActivationStatus.Enabled;
            }
        }

        /// <summary>
        /// Gets the 5nm output.
        /// </summary>
        /// <value>The 5nm output.</value>
        public ActivationStatus _5NmOutput
        {
            get
            {
                if (_extendedStatus[27] != (char)1)
                    return ActivationStatus.Disabled;
                return ActivationStatus.Enabled;
            }
        }

        /// <summary>
        /// Gets the number of flashes.
        /// </summary>
        /// <value>The number of flashes.</value>
        public string NumberOfFlashes
        {
            // Characters 28 to 29 are returned as raw text.
            get { return new string(_extendedStatus.ToCharArray(28, 2)); }
        }

        /// <summary>
        /// Gets the gloss status.
        /// </summary>
        /// <value>The gloss.</value>
        public ActivationStatus Gloss
        {
            get
            {
                if (_extendedStatus[30] != (char)1)
                    return ActivationStatus.Disabled;
                return ActivationStatus.Enabled;
            }
        }

        /// <summary>
        /// Gets the transmittance.
        /// </summary>
        /// <value>The transmittance.</value>
        public MeasureType Transmittance
        {
            get
            {
                // Only an uppercase 'T' at character 31 reads as Transmission; anything else reads
                // as Normal.
                if (_extendedStatus[31] != 'T')
                    return MeasureType.Normal;
                return MeasureType.Transmission;
            }
        }

        /// <summary>
        /// Gets the gloss smoothing status.
        /// </summary>
        /// <value>The gloss smoothing.</value>
        public ActivationStatus GlossSmoothing
        {
            get
            {
                if (_extendedStatus[32] != (char)1)
                    return ActivationStatus.Disabled;
                return ActivationStatus.Enabled;
            }
        }

        /// <summary>
        /// Gets the auto zoom status.
        /// </summary>
        /// <value>The auto zoom.</value>
        public ActivationStatus AutoZoom
        {
            get
            {
                if (_extendedStatus[33] != (char)1)
                    return ActivationStatus.Disabled;
                return ActivationStatus.Enabled;
            }
        }

        /// <summary>
        /// Gets the calibration time interval.
        /// </summary>
        /// <value>The calibration time interval.</value>
        public string CalibrationTimeInterval
        {
            // Characters 34 to 35 are returned as raw text.
            get { return new string(_extendedStatus.ToCharArray(34, 2)); }
        }

        /// <summary>
        /// Gets the status information status.
        /// </summary>
        /// <value>The status information.</value>
        public ActivationStatus StatusInformation
        {
            get
            {
                if (_extendedStatus[36] != (char)1)
                    return ActivationStatus.Disabled;
                return ActivationStatus.Enabled;
            }
        }

        /// <summary>
        /// Gets the last UV calibration time.
        /// </summary>
        /// <value>The last UV calibration time.</value>
        public string LastUVCalibrationTime
        {
            // Characters 37 to 48 form a 12-character time field. They are followed by eleven
            // 11-character value fields from character 49 through 158, each starting 11 after the
            // previous one.
            get { return new string(_extendedStatus.ToCharArray(37, 12)); }
        }

        /// <summary>
        /// Gets the UV user.
        /// </summary>
        /// <value>The UV user.</value>
        public string UVUser
        {
            get { return new string(_extendedStatus.ToCharArray(49, 11)); }
        }

        /// <summary>
        /// Gets the P value.
        /// </summary>
        /// <value>The P value.</value>
        public string PValue
        {
            get { return new string(_extendedStatus.ToCharArray(60, 11)); }
        }

        /// <summary>
        /// Gets the Q value.
        /// </summary>
        /// <value>The Q value.</value>
        public string QValue
        {
            get { return new string(_extendedStatus.ToCharArray(71, 11)); }
        }

        /// <summary>
        /// Gets the C value.
        /// </summary>
        /// <value>The C value.</value>
        public string CValue
        {
            get { return new string(_extendedStatus.ToCharArray(82, 11)); }
        }

        /// <summary>
        /// Gets the m value.
        /// </summary>
        /// <value>The m value.</value>
        public string mValue
        {
            get { return new string(_extendedStatus.ToCharArray(93, 11)); }
        }

        /// <summary>
        /// Gets the n value.
        /// </summary>
        /// <value>The n value.</value>
        public string nValue
        {
            get { return new string(_extendedStatus.ToCharArray(104, 11)); }
        }

        /// <summary>
        /// Gets the k value.
        /// </summary>
        /// <value>The k value.</value>
        public string kValue
        {
            get { return new string(_extendedStatus.ToCharArray(115, 11)); }
        }

        /// <summary>
        /// Gets the phi value.
        /// </summary>
        /// <value>The phi value.</value>
        public string phiValue
        {
            get { return new string(_extendedStatus.ToCharArray(126, 11)); }
        }

        /// <summary>
        /// Gets the BB value.
        /// </summary>
        /// <value>The BB value.</value>
        public string BBValue
        {
            get { return new string(_extendedStatus.ToCharArray(137, 11)); }
        }

        /// <summary>
        /// Gets the D value.
        /// </summary>
        /// <value>The D value.</value>
        public string DValue
        {
            get { return new string(_extendedStatus.ToCharArray(148, 11)); }
        }

        /// <summary>
        /// Gets the nomess value.
        /// </summary>
        /// <value>The nomess value.</value>
        public string NomessValue
        {
            // Characters 159 to 160 are returned as raw text.
            get { return new string(_extendedStatus.ToCharArray(159, 2)); }
        }

        /// <summary>
        /// Gets the whiteness values.
        /// </summary>
        /// <value>The whiteness values.</value>
        public string WhitenessValues
        {
            // Characters 161 to 172 are trimmed, unlike the neighbouring fields, so padding is
            // removed only here and in the serial number. Characters 173 to 292 are not read by
            // any property.
            get { return new string(_extendedStatus.ToCharArray(161, 12)).Trim(); }
        }

        /// <summary>
        /// Gets the GG UV.
        /// </summary>
        /// <value>The GG UV.</value>
        public string GGUv
        {
            // From character 293, four illuminant groups follow, each 34 characters long: an
            // 11-character UV value, an 11-character last-white value and a 12-character time. GG
            // starts at 293, D65-10 at 327, C2 at 361 and ISO at 395.
            get { return new string(_extendedStatus.ToCharArray(293, 11)); }
        }

        /// <summary>
        /// Gets the GG last white.
        /// </summary>
        /// <value>The GG last white.</value>
        public string GGLastWhite
        {
            get { return new string(_extendedStatus.ToCharArray(304, 11)); }
        }

        /// <summary>
        /// Gets the GG calibration time.
        /// </summary>
        /// <value>The GG calibration time.</value>
        public string GGCalibrationTime
        {
            get { return new string(_extendedStatus.ToCharArray(315, 12)); }
        }

        /// <summary>
        /// Gets the D65-10 UV.
        /// </summary>
        /// <value>The D6510 UV.</value>
        public string D6510Uv
        {
            get { return new string(_extendedStatus.ToCharArray(327, 11)); }
        }

        /// <summary>
        /// Gets the D65-10 last white.
        /// </summary>
        /// <value>The D6510 last white.</value>
        public string D6510LastWhite
        {
            get { return new string(_extendedStatus.ToCharArray(338, 11)); }
        }

        /// <summary>
        /// Gets the D65-10 calibration time.
        /// </summary>
        /// <value>The D6510 calibration time.</value>
        public string D6510CalibrationTime
        {
            get { return new string(_extendedStatus.ToCharArray(349, 12)); }
        }

        /// <summary>
        /// Gets the C2 UV.
        /// </summary>
        /// <value>The C2 UV.</value>
        public string C2Uv
        {
            get { return new string(_extendedStatus.ToCharArray(361, 11)); }
        }

        /// <summary>
        /// Gets the C2 last white.
        /// </summary>
        /// <value>The C2 last white.</value>
        public string C2LastWhite
        {
            get { return new string(_extendedStatus.ToCharArray(372, 11)); }
        }

        /// <summary>
        /// Gets the C2 calibration time.
        /// </summary>
        /// <value>The C2 calibration time.</value>
        public string C2CalibrationTime
        {
            get { return new string(_extendedStatus.ToCharArray(383, 12)); }
        }

        /// <summary>
        /// Gets the ISO UV.
        /// </summary>
        /// <value>The ISO UV.</value>
        public string ISOUv
        {
            get { return new string(_extendedStatus.ToCharArray(395, 11)); }
        }

        /// <summary>
        /// Gets the ISO last white.
        /// </summary>
        /// <value>The ISO last white.</value>
        public string ISOLastWhite
        {
            get { return new string(_extendedStatus.ToCharArray(406, 11)); }
        }

        /// <summary>
        /// Gets the ISO calibration time.
        /// </summary>
        /// <value>The ISO calibration time.</value>
        public string ISOCalibrationTime
        {
            get { return new string(_extendedStatus.ToCharArray(417, 12)); }
        }

        /// <summary>
        /// Gets the b spec.
        /// </summary>
        /// <value>The b spec.</value>
        public string bSpec
        {
            // Characters 429 and 430 are single raw characters.
            get { return _extendedStatus[429].ToString(); }
        }

        /// <summary>
        /// Gets the b aper.
        /// </summary>
        /// <value>The b aper.</value>
        public string bAper
        {
            get { return _extendedStatus[430].ToString(); }
        }

        /// <summary>
        /// Gets the transmision switch.
        /// </summary>
        /// <value>The transmision switch.</value>
        public TransmissionSwitches TransmissionSwitch
        {
            get
            {
                TransmissionSwitches transmissionSwitches = TransmissionSwitches.NoSwitch;
                // Only 'R' and 'T' at character 431 are recognised; any other character reads as
                // NoSwitch.
                switch (_extendedStatus[431])
                {
                    case 'R':
                        transmissionSwitches = TransmissionSwitches.Closed;
                        break;
                    case 'T':
                        transmissionSwitches = TransmissionSwitches.Open;
                        break;
                }
                return transmissionSwitches;
            }
        }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            // Characters 573 to 582 are trimmed. Characters 432 to 572 are not read by any
            // property.
            get { return new string(_extendedStatus.ToCharArray(573, 10)).Trim(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelveRaStatusExtended"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        public SelveRaStatusExtended(string status)
        {
            _extendedStatus = status;
        }

        
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // The text from the basic status comes first, followed by the extended fields, so the
            // basic status parser also runs on this same reply.
            return SelveraStatus +
                "Extended status:\r\n" +
                string.Format("Error code: {0}\r\n", ErrorCode) +
                string.Format("Remaining Calibration Time: {0} minutes\r\n", RemainingCalibrationTime) +
                string.Format("Detected Aperture: {0}\r\n", DetectedAperture) +
                string.Format("Gloss Compensation: {0}\r\n", GlossCompensation) +
                string.Format("5nm Output: {0}\r\n", _5NmOutput) +
                string.Format("Number Of Flashes: {0}\r\n", NumberOfFlashes) +
                string.Format("Gloss: {0}\r\n", Gloss) +
                string.Format("Transmittance: {0}\r\n", Transmittance) +
                string.Format("Gloss Smoothing: {0}\r\n", GlossSmoothing) +
                string.Format("Auto Zoom: {0}\r\n", AutoZoom) +
                string.Format("Calibration Time Interval: {0}\r\n", CalibrationTimeInterval) +
                string.Format("Status Information: {0}\r\n", StatusInformation) +
                string.Format("Last UV Calibration Time: {0}\r\n", LastUVCalibrationTime) +
                string.Format("UV User: {0}\r\n", UVUser) +
                string.Format("P value: {0}\r\n", PValue) +
                string.Format("Q value:{0}\r\n", QValue) +
                string.Format("C value: {0}\r\n", CValue) +
                string.Format("m value: {0}\r\n", mValue) +
                string.Format("n value: {0}\r\n", nValue) +
                string.Format("k value: {0}\r\n", kValue) +
                string.Format("phi value: {0}\r\n", phiValue) +
                string.Format("BB value: {0}\r\n", BBValue) +
                string.Format("D value: {0}\r\n", DValue) +
                string.Format("Nomess value: {0}\r\n", NomessValue) +
                string.Format("Whiteness value: {0}\r\n", WhitenessValues) +
                string.Format("GG UV: {0}\r\n", GGUv) +
                string.Format("GG Last White: {0}\r\n", GGLastWhite) +
                string.Format("GG Calibration Time: {0}\r\n", GGCalibrationTime) +
                string.Format("D65-10 UV: {0}\r\n", D6510Uv) +
                string.Format("D65-10 Last White: {0}\r\n", D6510LastWhite) +
                string.Format("D65-10 Calibration Time: {0}\r\n", D6510CalibrationTime) +
                string.Format("C2 UV: {0}\r\n", C2Uv) +
                string.Format("C2 Last White: {0}\r\n", C2LastWhite) +
                string.Format("C2 Calibration Time: {0}\r\n", C2CalibrationTime) +
                string.Format("ISO UV: {0}\r\n", ISOUv) +
                string.Format("ISO Last White: {0}\r\n", ISOLastWhite) +
                string.Format("ISO Calibration Time: {0}\r\n", ISOCalibrationTime) +
                string.Format("bSpec: {0}\r\n", bSpec) +
                string.Format("bAper: {0}\r\n", bAper) +
                string.Format("Transmision Switch: {0}\r\n", TransmissionSwitch) +
                string.Format("SerialNr: {0}\r\n", SerialNumber);
        }
    }
}
