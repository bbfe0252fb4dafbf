using System;
using System.Collections.Generic;
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    /// The class that defines the IP command for calibrating white for SelveRa spectrophotometers.
    /// </summary>
    /// <remarks>
    /// This command will block until the result has been received or an error is found.
    /// </remarks>
	public class CalibrateWhiteCommand : ChainedCommand<int>, ICommandWithResult<SelveRaMeasurement>
	{
        #region Private members
        /// <summary>
        /// Range is not sent to the device; it is only stamped onto the resulting measurement.
        /// </summary>
        private readonly SelveRaRange _range;
        private readonly SpecularComponent _specularComponent;
        #endregion Private members

        #region Constructor
        /// <summary>
        /// Initializes a new CalibrateWhiteCommand instance.
        /// </summary>
        /// <param name="connection">The connection the command will operate on.</param>
        /// <param name="range">The measurement range the calibration is for.</param>
        /// <param name="specularComponent">Specular component setting that the calibration is for.</param>
        public CalibrateWhiteCommand(SelveRaConnection connection, SelveRaRange range, SpecularComponent specularComponent = SpecularComponent.SCI)
            : base(connection)
        {
            // Range is only used when the calibration result is built, after the device has
            // responded.
            _range = range;
            _specularComponent = specularComponent;
        }
        #endregion Constructor

        #region Public properties
        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string CommandDescription
        {
            get { return "Will perform the white calibration on the device."; }
        }

        /// <summary>
        /// Gets the device command associated with the command object.
        /// </summary>
        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.CalibrateWhite; }
        }

        /// <summary>
        /// Returns the commands that must be set one-by-one to perform the complete CalibrateWhite command.
        /// </summary>
        /// <returns>A enumerable of CommandObjects</returns>
        protected override IEnumerable<CommandObject<int>> GetCommandObjects()
        {
            // First set the highest sample area of the desired specular mode
            // I = measurement including specular (SCI), E = measurement excluding specular (SCE)
            const string sci = "I";
            const string sce = "E";
            // Every value other than SCI sends E, so any further SpecularComponent member would be
            // treated as SCE.
            string specularTypeParameter = _specularComponent == SpecularComponent.SCI ? sci : sce;
            // The two trailing spaces pad the command to four characters, like the other command
            // texts in this driver.
            yield return new CommandObject<int>(1, String.Format("G{0}  ", specularTypeParameter));

            // W = White calibration
            // 2R = Calibrate with 2.5 inch aperture port
            yield return new CommandObject<int>(2, "W2R ");
        }

        /// <summary>
        /// Sets the specific command result data.
        /// </summary>
        /// <param name="key">Depends on the source command. Can be used to identify the response from different commands.</param>
        /// <param name="commandResult">The resulting data from the command.</param>
        protected override void SetResult(int key, string commandResult)
        {
            // Check for empty result
            if (String.IsNullOrEmpty(commandResult) || commandResult.Length < 20)
            {
                // Every response must carry at least the 20-character status block; a shorter or
                // empty reply is treated as a failed command.
                throw new SelveRaException(String.Format("The resulting data of command <{0}> did not contained the expected data.", DriverCommand));
            }

            // Only the first 20 characters are parsed as status; the rest of a step-2 reply is
            // kept whole in the measurement.
            ISelveRaStatus status = SelveRaStatusFactory.GetStatus(commandResult.Substring(0, 20));

            // Keys match those yielded by GetCommandObjects; any other key passes without a check
            // and leaves Result unchanged.
            switch (key)
            {
                // Known specular errors abort before the calibration step; unrecognised codes are
                // let through so calibration still proceeds.
                case 1: // Set highest sample area of desired specular
                    // Verify that the measurement succeeded.
                    if (status.SpecPortError != SpecPortErrorCode.NoError)
                    {
                        switch (status.SpecPortError)
                        {
                            case SpecPortErrorCode.NoError:
                                break;
                            case SpecPortErrorCode.PositionNotSupprted:
                                throw new SelveRaException("Selected specular condition not supported");
                            case SpecPortErrorCode.TimeOut:
                                throw new SelveRaException("Timeout occured during setting of specular.");
                            default:
                                // Ignored a not known error was returned
                                break;
                        }
                    }
                    break;
                // Both the error flag and a NotCalibrated state count as failure, so a reply
                // without errors that leaves the device uncalibrated still throws.
                case 2: // Calibrate white
                    // Check if measurement was succesful?
                    if (status.CalibrationError || status.Calibration == CalibrationSetting.NotCalibrated)
                    {
                        throw new SelveRaException("Instrument not calibrated.");
                    }

                    // Unlike the specular step, an unrecognised measurement error code here throws
                    // rather than being ignored.
                    if (status.MeasurementError != MeasurementErrorCode.NoError)
                    {
                        switch (status.MeasurementError)
                        {
                            case MeasurementErrorCode.NoError:
                                break;
                            case MeasurementErrorCode.OutOfRangeReadings:
                                throw new SelveRaException("Data between multiple readings is out of range.");
                            case MeasurementErrorCode.EnergyToLow:
                                throw new SelveRaException("Reference energy of instrument is too low.");
                            default:
                                throw new SelveRaException("Measurement error has occured.");
                        }
                    }

                    // Set the data as the result
                    Result = new SelveRaMeasurement(_range, _specularComponent, commandResult, DateTime.Now);
                    // Result stays null unless step 2 passes all checks; the timestamp is taken
                    // from the local clock when the response is handled.
                    break;
            }
        }

        /// <summary>
        /// Gets the resulting data of the command.
        /// </summary>
        public SelveRaMeasurement Result { get; private set; }
        #endregion Public properties
}
}
