/*
 * Status object used by SelveRaStatusExtendedFactory when the status string is null or empty. It
 * reports WRONG_INPUT as its error code, Unknown for the enum settings that offer that value,
 * Enabled for every on/off switch and empty strings for the text fields. The two exceptions are
 * the D65-10 last-white and calibration-time fields, which have no value and read as null. The
 * inner basic status comes from SelveRaStatusFactory with the same input, and ToString writes
 * every field on its own line.
 */
using System;
using System.IO.Ports;

using System.Management;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;

namespace AN.Drivers.SelveRa.Info
{
    public class NullSelveRaStatusExtended : ISelveRaStatusExtended
    {
        /// <summary>
        /// Set once in the constructor. For the null or empty strings the factory passes, this is a
        /// NullSelveRaStatus; a non-empty string given to the constructor directly would be parsed
        /// into a SelveRaStatus.
        /// </summary>
        public ISelveRaStatus SelveraStatus { get; }

        /// <summary>
        /// Passing the same status on means a null or empty input yields a NullSelveRaStatus
        /// inside.
        /// </summary>
        public NullSelveRaStatusExtended(string status)
        {
            SelveraStatus = SelveRaStatusFactory.GetStatus(status);
        }

        public ErrorCodes ErrorCode
        {
            // WRONG_INPUT is returned whatever string was passed to the constructor.
            get { return ErrorCodes.WRONG_INPUT; }
        }

        public string RemainingCalibrationTime
        {
            // Because this is empty, ToString prints "Remaining Calibration Time:  minutes".
            get { return String.Empty; }
        }

        public ApertureSetting DetectedAperture
        {
            get { return ApertureSetting.Unknown; }
        }

        public ActivationStatus GlossCompensation
        {
            // The on/off switches all read Enabled, not an unknown value, so code that branches on
            // them sees them as switched on.
            get { return ActivationStatus.Enabled; }
        }

        public ActivationStatus _5NmOutput
        {
            get { return ActivationStatus.Enabled; }
        }

        public string NumberOfFlashes
        {
            // Text like the other counters and values, so it is empty rather than zero.
            get { return String.Empty; }
        }

        public ActivationStatus Gloss
        {
            get { return ActivationStatus.Enabled; }
        }

        public MeasureType Transmittance
        {
            // Unknown is used wherever the enum offers it: here, in DetectedAperture and in
            // TransmissionSwitch.
            get { return MeasureType.Unknown; }
        }

        public ActivationStatus GlossSmoothing
        {
            get { return ActivationStatus.Enabled; }
        }

        public ActivationStatus AutoZoom
        {
            get { return ActivationStatus.Enabled; }
        }

        public string CalibrationTimeInterval
        {
            get { return String.Empty; }
        }

        public ActivationStatus StatusInformation
        {
            get { return ActivationStatus.Enabled; }
        }

        public string LastUVCalibrationTime
        {
            get { return String.Empty; }
        }

        public string UVUser
        {
            get { return String.Empty; }
        }

        public string PValue
        {
            // The coefficient fields from here down to WhitenessValues all read as empty strings.
            get { return String.Empty; }
        }

        public string QValue
        {
            get { return String.Empty; }
        }

        public string CValue
        {
            get { return String.Empty; }
        }

        public string mValue
        {
            get { return String.Empty; }
        }

        public string nValue
        {
            get { return String.Empty; }
        }

        public string kValue
        {
            get { return String.Empty; }
        }

        public string phiValue
        {
            get { return String.Empty; }
        }

        public string BBValue
        {
            get { return String.Empty; }
        }

        public string DValue
        {
            get { return String.Empty; }
        }

        public string NomessValue
        {
            get { return String.Empty; }
        }

        public string WhitenessValues
        {
            get { return String.Empty; }
        }

        public string GGUv
        {
            // Each calibration group (GG, D65-10, C2, ISO) has UV, last-white and calibration-time
            // fields; all of them are empty except the two D65-10 ones noted below.
            get { return String.Empty; }
        }

        public string GGLastWhite
        {
            get { return String.Empty; }
        }

        public string GGCalibrationTime
        {
            get { return String.Empty; }
        }

        public string D6510Uv
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Get-only auto-properties with no initializer, so this one and D6510CalibrationTime stay
        /// null, unlike the other text fields; String.Format prints a null as nothing.
        /// </summary>
        public string D6510LastWhite
        {
            get;
        }

        public string D6510CalibrationTime
        {
            get;
        }

        public string C2Uv
        {
            get { return String.Empty; }
        }

        public string C2LastWhite
        {
            get { return String.Empty; }
        }

        public string C2CalibrationTime
        {
            get { return String.Empty; }
        }

        public string ISOUv
        {
            get { return String.Empty; }
        }

        public string ISOLastWhite
        {
            get { return String.Empty; }
        }

        public string ISOCalibrationTime
        {
            get { return String.Empty; }
        }

        public string bSpec
        {
            get { return String.Empty; }
        }

        public string bAper
        {
            get { return String.Empty; }
        }

        public TransmissionSwitches TransmissionSwitch
        {
            get { return TransmissionSwitches.Unknown; }
        }

        public string SerialNumber
        {
            // An empty serial number, so the SerialNr line ends right after the colon and space.
            get { return String.Empty; }
        }

        /// <summary>
        /// The inner status comes first through its ToString. NullSelveRaStatus has no override, so
        /// it prints its full type name. Then come "(null) " and one "label: value" line per field,
        /// each ending in "\r\n".
        /// </summary>
        public override string ToString()
        {
            return SelveraStatus + "(null) " + "Extended status:\r\n" +
                   String.Format("Error code: {0}\r\n", ErrorCode) +
                   String.Format("Remaining Calibration Time: {0} minutes\r\n", RemainingCalibrationTime) +
                   String.Format("Detected Aperture: {0}\r\n", DetectedAperture) +
                   String.Format("Gloss Compensation: {0}\r\n", GlossCompensation) +
                   String.Format("5nm Output: {0}\r\n", _5NmOutput) +
                   String.Format("Number Of Flashes: {0}\r\n", NumberOfFlashes) +
                   String.Format("Gloss: {0}\r\n", Gloss) +
                   String.Format("Transmittance: {0}\r\n", Transmittance) +
                   String.Format("Gloss Smoothing: {0}\r\n", GlossSmoothing) +
                   String.Format("Auto Zoom: {0}\r\n", AutoZoom) +
                   String.Format("Calibration Time Interval: {0}\r\n", CalibrationTimeInterval) +
                   String.Format("Status Information: {0}\r\n", StatusInformation) +
                   String.Format("Last UV Calibration Time: {0}\r\n", LastUVCalibrationTime) +
                   String.Format("UV User: {0}\r\n", UVUser) +
                   String.Format("P value: {0}\r\n", PValue) +
                   String.Format("Q value:{0}\r\n", QValue) +
                   String.Format("C value: {0}\r\n", CValue) +
                   String.Format("m value: {0}\r\n", mValue) +
                   String.Format("n value: {0}\r\n", nValue) +
                   String.Format("k value: {0}\r\n", kValue) +
                   String.Format("phi value: {0}\r\n", phiValue) +
                   String.Format("BB value: {0}\r\n", BBValue) +
                   String.Format("D value: {0}\r\n", DValue) +
                   String.Format("Nomess value: {0}\r\n", NomessValue) +
                   String.Format("Whiteness value: {0}\r\n", WhitenessValues) +
                   String.Format("GG UV: {0}\r\n", GGUv) +
                   String.Format("GG Last White: {0}\r\n", GGLastWhite) +
                   String.Format("GG Calibration Time: {0}\r\n", GGCalibrationTime) +
                   String.Format("D65-10 UV: {0}\r\n", D6510Uv) +
                   String.Format("D65-10 Last White: {0}\r\n", D6510LastWhite) +
                   String.Format("D65-10 Calibration Time: {0}\r\n", D6510CalibrationTime) +
                   String.Format("C2 UV: {0}\r\n", C2Uv) +
                   String.Format("C2 Last White: {0}\r\n", C2LastWhite) +
                   String.Format("C2 Calibration Time: {0}\r\n", C2CalibrationTime) +
                   String.Format("ISO UV: {0}\r\n", ISOUv) +
                   String.Format("ISO Last White: {0}\r\n", ISOLastWhite) +
                   String.Format("ISO Calibration Time: {0}\r\n", ISOCalibrationTime) +
                   String.Format("bSpec: {0}\r\n", bSpec) +
                   String.Format("bAper: {0}\r\n", bAper) +
                   String.Format("Transmision Switch: {0}\r\n", TransmissionSwitch) +
                   String.Format("SerialNr: {0}\r\n", SerialNumber);
        }
    }
}
