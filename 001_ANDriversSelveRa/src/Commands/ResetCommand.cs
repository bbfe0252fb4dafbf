using System;
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    /// The class that defines the IP command for resetting the calibrations of SelveRa spectrophotometers.
    /// </summary>
    /// <remarks>
    /// This command will block until the result has been received or an error is found.
    /// </remarks>
    public class ResetCommand : SingleCommand, ICommandWithResult<string>
    {
        /// <summary>
        /// Only assigned in GetCommandObject; it holds the text that was last built.
        /// </summary>
        private string _command;

        private readonly ResetCalibrationType _resetType;

        /// <summary>
        /// Contains the response of the reset command.
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// Initializes a new ResetCommand instance.
        /// </summary>
        /// <param name="connection">Connection containing details for connecting to the instrument.</param>
        /// <param name="resetType">Type of calibration to reset.</param>
        /// <param name="trials">The number of time to verify if the data is available.</param>
        public ResetCommand(SelveRaConnection connection, ResetCalibrationType resetType, int trials = 50)
            : base(connection, trials)
        {
            _resetType = resetType;
        }
        
        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string CommandDescription
        {
            get { return "This command reset instrument calibrated flag status."; }
        }

        /// <summary>
        /// Gets the device command associated with the command object.
        /// </summary>
        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.Reset; }
        }

        /// <summary>
        /// Returns the text of the command object.
        /// </summary>
        /// <returns>The command text to send to the device.</returns>
        protected override string GetCommandObject()
        {
            // Every command text is padded with spaces to four characters.
            switch (_resetType)
            {
                case ResetCalibrationType.AllCalibrations:
                    _command = "R   ";
                    break;
                case ResetCalibrationType.ReflectionCalibrations:
                    _command = "RR  ";
                    break;
                case ResetCalibrationType.TransmissionCalibrations:
                    _command = "RT  ";
                    break;
                // Unrecognised reset types fall back to resetting all calibrations.
                default:
                    _command = "R   ";
                    break;
            }

           return _command;
        }

        /// <summary>
        /// Sets the specific command result data.
        /// </summary>
        /// <param name="commandResult">The resulting data from the command.</param>
        protected override void SetResult(string commandResult)
        {
            // Store the result
            Result = commandResult;
        }
    }
}
