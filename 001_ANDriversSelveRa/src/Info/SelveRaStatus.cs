using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// Documented on page 7-22 to 7-24 of SP-6 Interface Instruction Sep 2008
    /// 
    /// ?SPEC
    ///R96720,E,U,U,XXX,aTTns032010####RE
    /// 
    ///Position Description
    ///1-?---- (1AH) Command.
    ///2-R---- (52H) Echo "R", Reset.
    ///3-96720 (3936373230) Echo "96720", command.
    ///4-E(45H) or I(49H) Status- SIP E= Excluded, I = Included.
    ///5-U(55H),S(53H),N(4EH),X(58H),M(4DH) Status- AIM U=USAV, S=SAV, N=LAV, X=XLAV/MAV, M=MAV.
    ///6-R(52H),T(54H),B(42H),W(57H),E(45H) Status- CAL R=Reflection, T= Transmission, B=Black,
    /// W= White, E=Error.
    ///7-XXX(##H)Status- FLT See Note 1.
    ///8-a(61H),x(78H),s(73H),m(6DH),r(72H),e(65H),f(66H),d(64H),z(7AH),h(68H),p(70H),q(71H),
    ///t(74H) The Device Type see Note 2 the Display Type(see #MKS query note 2 below, for
    ///differences between a(61H) and g(67H))
    ///b(62H),c(63H),g(67H),i(69H),j(6AH),k(6BH),l(6CH),n(6EH),o(6FH)Unused (Reserved).
    ///10-T(54H) or F(46H) Status- M/R see Note 3.
    ///11-G(47H) Status- GEO See Note 4.
    ///12-Eor x (Esc,78H) spare for expansion (V2.7 and later).
    ///13-E(45H) or x(78H) Status-????
    ///14-DF80: C(43H) or S(53H) Cal Error- ERR see Note 5.
    ///15-E(45H) or x(78H) Status- VW see Note 6.
    ///16-x(78H) spare for expansion (V2.70 and later).
    ///17-E(45H) or x(78H) spare for expansion.
    ///18-E(45H) or x(78H) spare for expansion.
    ///19-x(78H) spare for expansion.
    ///20-x(78H) spare for expansion.
    ///21-x(78H) spare for expansion.
    ///22-x(78H) spare for expansion.
    ///23-x(78H) spare for expansion.
    ///24-x(78H) spare for expansion.
    ///25-x(78H) spare for expansion.
    ///26-x(78H) spare for expansion (V2.7 and later).
    ///27-x(78H) spare for expansion (V2.7 and later).
    ///28-x(78H) spare for expansion (V2.95 and later).
    ///    continued on page 6-23
    ///29-SP96UV instruments type 'a' only: x(78H) SP26/96UV bit is not set,
    ///           (7DH) = set but only single chip has UV, (79H) = SP26/96UV is set,
    ///           this bit is also set in response to all queries.
    ///           Type 'x' includes type 'a' and can have the bit set.
    ///            (V2.98 and later).
    ///           New devices based on firmware version EW- 20FEB02 will always
    ///           set this status, present units can be patched by software from
    ///           SelveRa INTL. (Service Dept) at a charge. Previous bit was
    ///           used in old firmware. Bit has no meaning on other device types t,r,p,h,
    ///           consider type 'x' or above (but replaces old DC300 'z').
    ///30-LN(0AH) or CR(0DH) Terminator (V2.7 and later).
    ///31-refer to main menu or QMT,QMR,QMN (V2.8 and later).
    ///32-n(6EH) or b(62H) Do not use zero report if EN= t. (TS).
    ///    n(236EH) or b(236DH) If EN= b.
    ///33-m(2D32H-6DH or X32H-78H) Do not use zero report and SAV averaging
    ///             if EN= tM.
    ///34-u/z(2D31H-75H or X31H-7AH) Do not use zero report and USAV averaging
    ///             if EN= tN.
    ///35-3(33H) or l (1 of l) (6CH)do M only if measure button press (V3.2 and later).
    ///36-[next firmware version- currently in Rom0L version EW-16SEP03]---
    ///30/31-(if "re" in command) Header if setting changed "RE"
    ///30/31-(if "lc" in command) Header if LCD data sent "LC".
    ///30/31-(if "cu" in command) Header if custom data sent "CU".
    /// </summary>
    public sealed class SelveRaStatus : ISelveRaStatus
    {
        #region Fields

        /// <summary>
        /// The status reply with the command echo already removed, so index 0 holds the SIP flag;
        /// every property indexes into it directly and throws IndexOutOfRangeException if the
        /// string is too short.
        /// </summary>
        private readonly string _status;

        #endregion
        #region Constructors

        /// <summary>
        /// No validation is done here; a null or short string only fails when a property is first
        /// read.
        /// </summary>
        public SelveRaStatus(string status)
        {
            _status = status;
        }

        #endregion
        #region Properties

        public SpecPortSetting SpecPort
        {
            get
            {
                // Any character other than 'E' or 'I' reports Unknown rather than failing.
                var port = SpecPortSetting.Unknown;
                switch (_status[0])
                {
                    case 'E':
                    port = SpecPortSetting.Excluded;
                        break;
                    case 'I':
                    port = SpecPortSetting.Included;
                        break;
                }
                return port;
            }
        }

        public ApertureSetting Aperture
        {
            get
            {
                // Any unlisted aperture character falls back to Variable.
                var aperture = ApertureSetting.Variable;

                switch (_status[1])
                {
                    case 'U':
                        aperture = ApertureSetting.USAV;
                        break;
                    case 'S':
                        aperture = ApertureSetting.SAV;
                        break;
                    case 'N':
                        aperture = ApertureSetting.LAV;
                        break;
                    case 'X':
                        aperture = ApertureSetting.XLAV;
                        break;
                    case 'M':
                        aperture = ApertureSetting.MAV;
                        break;
                }

                return aperture;
            }
        }

        public CalibrationSetting Calibration
        {
            get
            {
                // An unrecognised calibration character is reported as NotCalibrated, not as
                // Error.
                var calibration = CalibrationSetting.NotCalibrated;

                switch (_status[2])
                {
                    case 'T':
                        calibration = CalibrationSetting.Transmission;
                        break;
                    case 'R':
                        calibration = CalibrationSetting.Reflection;
                        break;
                    case 'B':
                        calibration = CalibrationSetting.BlackCalibrationMeasurement;
                        break;
                    case 'W':
                        calibration = CalibrationSetting.WhiteCalibrationMeasurement;
                        break;
                    case 'E':
                        calibration = CalibrationSetting.Error;
                        break;
                }

                return calibration;
            }
        }

        public FilterSetting Filter
        {
            get
            {
                // The filter field is three characters at indexes 3 to 5; any code other than
                // "000" to "003" is read as the calibrator position.
                var filter = FilterSetting.CalibratorPosition;

                // ToCharArray(3, 3) throws ArgumentOutOfRangeException if the string has fewer
                // than six characters.
                switch (new string(_status.ToCharArray(3, 3)))
                {
                    case "000":
                        filter = FilterSetting.NoFiltering;
                        break;
                    case "001":
                        filter = FilterSetting.Cutoff400nm;
                        break;
                    case "002":
                        filter = FilterSetting.Cutoff420nm;
                        break;
                    case "003":
                        filter = FilterSetting.Cutoff460nm;
                        break;
                }

                return filter;
            }
        }

        public MeasureRemoteTriggerSetting MeasureRemoteTrigger
        {
            get
            {
                // Index 6 follows the three-character filter field; unlisted characters mean the
                // button was not pressed.
                var trigger = MeasureRemoteTriggerSetting.MeasureButtonNotPressed;

                switch (_status[6])
                {
                    case 'F':
                        trigger = MeasureRemoteTriggerSetting.MeasureButtonPressed;
                        break;
                    case 'T':
                        trigger = MeasureRemoteTriggerSetting.LocalModeNoPendingCommand;
                        break;
                    case '3':
                        trigger = MeasureRemoteTriggerSetting.LocalModePressedMeasured;
                        break;
                }

                return trigger;
            }
        }

        public GeometrySetting Geometry
        {
            get
            {
                // Anything other than '1', '2' or '3' at index 7 is taken as the default diffuse/8
                // geometry.
                var geometry = GeometrySetting.Diff8;
                char ch = _status[7];
                switch (ch)
                {
                    case '1':
                        geometry = GeometrySetting.Diff0;
                        break;
                    case '2':
                        geometry = GeometrySetting.Light45observer0;
                        break;
                    case '3':
                        geometry = GeometrySetting.Light0observer45;
                        break;
                }
                return geometry;
            }
        }

        public bool CalibrationError
        {
            get
            {
                // Only an exact 'E' counts as a calibration error; every other character reads as
                // no error.
                var isError = (_status[8] == 'E');
                return isError;
            }
        }

        public FirmwareErrorCode FirmwareError
        {
            get
            {
                var errorCode = FirmwareErrorCode.NoError;
                char ch = _status[9];
                if (ch == 'C')
                    errorCode = FirmwareErrorCode.CoefficientDataNotLoaded;
                else if (ch == 'S')
                    errorCode = FirmwareErrorCode.SensorDataNotLoaded;
                return errorCode;
            }
        }

        public ViewerErrorCode ViewerError
        {
            get
            {
                var errorCode = ViewerErrorCode.NoError;

                // Unlisted viewer characters, including '0', report NoError.
                switch (_status[10])
                {
                    case '1':
                        errorCode = ViewerErrorCode.NotInUse;
                        break;
                    case '2':
                        errorCode = ViewerErrorCode.InUse;
                        break;
                    case '3':
                        errorCode = ViewerErrorCode.PositionIndeterminate;
                        break;
                    case '4':
                        errorCode = ViewerErrorCode.SensorError;
                        break;
                }

                return errorCode;
            }
        }

        public MeasurementErrorCode MeasurementError
        {
            get
            {
                var errorCode = MeasurementErrorCode.NoError;
                char ch = _status[11];
                if (ch == 'E')
                    errorCode = MeasurementErrorCode.Error;
                else if (ch == 'T')
                    errorCode = MeasurementErrorCode.OutOfRangeReadings;
                else if (ch == 'F')
                    errorCode = MeasurementErrorCode.EnergyToLow;
                return errorCode;
            }
        }

        public SpecPortErrorCode SpecPortError
        {
            get
            {
                var errorCode = SpecPortErrorCode.NoError;
                char ch = _status[12];
                if (ch == 'E')
                    errorCode = SpecPortErrorCode.PositionNotSupprted;
                else if (ch == 'T')
                    errorCode = SpecPortErrorCode.TimeOut;
                return errorCode;
            }
        }

        public ApertureErrorCode ApertureError
        {
            get
            {
                var errorCode = ApertureErrorCode.NoError;
                char ch = _status[13];
                if (ch == 'E')
                    errorCode = ApertureErrorCode.SizeNotSupprted;
                else if (ch == 'T')
                    errorCode = ApertureErrorCode.TimeOut;
                return errorCode;
            }
        }

        public FilterErrorCode FilterError
        {
            get
            {
                var errorCode = FilterErrorCode.NoError;
                char ch = _status[14];
                if (ch == 'E')
                    errorCode = FilterErrorCode.FilterNotSupported;
                else if (ch == 'T')
                    errorCode = FilterErrorCode.TimeOut;
                return errorCode;
            }
        }

        /// <summary>
        /// SF300 == 'a', SF500 == 'x', DC800/SF600 == 's',
        /// Micro == 'm', Data100 Check == 'r', Elrepho3000 == 'e',
        /// SF450 == 'f', DF80 == 'd', DF250 == 'z',
        /// Masters == 'h', R9800 == 'p', 45G/45S == 'q', 400 == 't',
        /// not explicitly shown ModelType is default Unknown
        /// </summary>
        public ModelType ModelType
        {
            get
            {
                // Type letters without a case here, such as the reserved ones, give Unknown.
                var modelType = ModelType.Unknown;

                switch (_status[15])
                {
                    case 'a':
                        modelType = ModelType.SF300;
                        break;
                    case 'x':
                        modelType = ModelType.SF500;
                        break;
                    case 's':
                        modelType = ModelType.DC800OrSF600;
                        break;
                    case 'm':
                        modelType = ModelType.MicroFlash;
                        break;
                    case 'r':
                        modelType = ModelType.DataFlash100Check;
                        break;
                    case 'e':
                        modelType = ModelType.Elrepho3000;
                        break;
                    case 'f':
                        modelType = ModelType.SF450;
                        break;
                    case 'd':
                        modelType = ModelType.DF80;
                        break;
                    case 'z':
                        modelType = ModelType.DF250;
                        break;
                    case 'h':
                        modelType = ModelType.Masters;
                        break;
                    case 'p':
                        modelType = ModelType.R9800;
                        break;
                    case 'q':
                        modelType = ModelType.Selvera45G_45S;
                        break;
                    case 't':
                        modelType = ModelType.Selvera400;
                        break;
                }
                return modelType;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                // Four characters from index 16; needs at least 20 characters in the status
                // string.
                return new string(_status.ToCharArray(16, 4));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads every property, so a status string shorter than 20 characters throws here.
        /// </summary>
        public override string ToString()
        {
            var calError = CalibrationError ? "Error" : "NoError";
            return string.Format("Model type: {0}\r\n", ModelType) + string.Format("Spec port: {0}\r\n", SpecPort) +
                   string.Format("Aperture: {0}\r\n", Aperture) + string.Format("Calibration: {0}\r\n", Calibration) +
                   string.Format("Filter: {0}\r\n", Filter) + string.Format("Geometry: {0}\r\n", Geometry) +
                   string.Format("Firmware Error: {0}\r\n", FirmwareError) + string.Format("Calibration Error: {0}\r\n", calError) +
                   string.Format("Viewer Error:{0}\r\n", ViewerError) + string.Format("Measurement Error:{0}\r\n", MeasurementError) +
                   string.Format("Spec Port Error:{0}\r\n", SpecPortError) + string.Format("Aperture Error: {0}\r\n", ApertureError) +
                   string.Format("Firmware Version: {0}\r\n", FirmwareVersion) + string.Format("Measure/Remote Trigger {0}\r\n", MeasureRemoteTrigger);
        }

        #endregion
    }
}
