using System;
using System.Collections.Generic;
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    /// The class that defines the IP command for calibrating black for SelveRa spectrophotometers.
    /// </summary>
    /// <remarks>
    /// This command will block until the result has been received or an error is found.
    /// </remarks>
	public class CalibrateBlackCommand : ChainedCommand<int>, ICommandWithResult<bool>
    {
        #region Private members
        private readonly SpecularComponent _specularComponent;
        #endregion Private members

        #region Constructor
        /// <summary>
        /// Initializes a new CalibrateBlackCommand instance.
        /// </summary>
        /// <param name="connection">The connection the command will operate on.</param>
        /// <param name="specularComponent">Specular component setting that the calibration is for.</param>
        public CalibrateBlackCommand(SelveRaConnection connection, SpecularComponent specularComponent)
            : base(connection)
        {
            _specularComponent = specularComponent;
        }
        #endregion Constructor

        #region Public properties
        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string CommandDescription
        {
            get { return "Will perform the black calibration on the device."; }
        }

        /// <summary>
        /// Gets the device command associated with the command object.
        /// </summary>
        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.CalibrateBlack; }
        }

        /// <summary>
        /// Returns the commands that must be set one-by-one to perform the complete CalibrateBlack command.
        /// </summary>
        /// <returns>A enumerable of CommandObjects</returns>
        protected override IEnumerable<CommandObject<int>> GetCommandObjects()
        {
            // Lock the port
            yield return new CommandObject<int>(1, "R  y");

            // First set the highest sample area of the desired specular mode
            // I = measurement including specular (SCI), E = measurement excluding specular (SCE)
            const string sci = "I";
            // Sent after the port lock; any value other than SCI is sent as E.
            const string sce = "E";
            string specularTypeParameter = _specularComponent == SpecularComponent.SCI ? sci : sce;
            // Key 2 follows the port lock, so the key numbers are one higher than in
            // CalibrateWhiteCommand.
            yield return new CommandObject<int>(2, String.Format("G{0}  ", specularTypeParameter));

            // B4R = Calibrate with beam control and 2.5 inch aperture port
            yield return new CommandObject<int>(3, "B4R ");
        }

        /// <summary>
        /// Sets the specific command result data.
        /// </summary>
        /// <param name="key">Depends on the source command. Can be used to identify the response from different commands.</param>
        /// <param name="commandResult">The resulting data from the command.</param>
        protected override void SetResult(int key, string commandResult)
        {
            // Set method to failed result to start with
            Result = false;

            // Check for empty result
            if (String.IsNullOrEmpty(commandResult) || commandResult.Length < 20)
            {
                // Result has already been reset to false, so a short reply leaves it false before
                // the exception is thrown.
                throw new SelveRaException(String.Format("The resulting data of command <{0}> did not contained the expected data.", DriverCommand));
            }

            // Only the first 20 characters are read as status; the rest of the reply is not used.
            ISelveRaStatus status = SelveRaStatusFactory.GetStatus(commandResult.Substring(0, 20));

            // Key 1 (the port lock) has no case, so its reply only needs to pass the length check.
            switch (key)
            {
                // Unrecognised specular error codes are ignored, so black calibration still goes
                // ahead.
                case 2: // Set highest sample area of desired specular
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
                // Only the error flag is checked; unlike white calibration, a NotCalibrated state
                // does not count as failure here.
                case 3: // Black calibration command
                    // Check if measurement was succesful?
                    if (status.CalibrationError)
                    {
                        throw new SelveRaException("Instrument not calibrated.");
                    }

                    // Any measurement error code that is not NoError throws, including
                    // unrecognised ones.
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
                    // Every key that reaches this point, including key 1, sets Result back to
                    // true.
                    break;
            }

            // Set that the command succeeded
            Result = true;
        }

        /// <summary>
        /// Gets a value indicating whether the command was executed
        /// successfully
        /// </summary>
        public bool Result { get; private set; }
        #endregion Public properties
    }
}
