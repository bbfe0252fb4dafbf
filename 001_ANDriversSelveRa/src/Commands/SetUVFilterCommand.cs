using System;
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    /// The class that defines the IP command for setting the UV filter of SelveRa spectrophotometers.
    /// </summary>
    /// <remarks>
    /// This command will block until the result has been received or an error is found.
    /// </remarks>
    public class SetUVFilterCommand : SingleCommand, ICommandWithResult<string>
    {
        /// <summary>
        /// Only assigned in GetCommandObject; it holds the text that was last built.
        /// </summary>
        private string _command;
        /// <summary>
        /// Unsigned, so negative positions cannot be passed; 0 is the default.
        /// </summary>
        private readonly ushort _filterPosition;

        /// <summary>
        /// Contains the current UV filter setting.
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// Initializes a new SetUVFilterCommand instance.
        /// </summary>
        /// <param name="connection">Connection containing details for connecting to the instrument.</param>
        /// <param name="filterPosition">Final position of the filter.</param>
        /// <param name="trials">The number of time to verify if the data is available.</param>
        public SetUVFilterCommand(SelveRaConnection connection, ushort filterPosition = 0, int trials = 50)
            : base(connection, trials)
        {
            _filterPosition = filterPosition;
        }
        
        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string CommandDescription
        {
            get { return "This command set UV filer settings flag."; }
        }

        /// <summary>
        /// Gets the device command associated with the command object.
        /// </summary>
        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.SetUVFilter; }
        }

        /// <summary>
        /// Returns the text of the command object.
        /// </summary>
        /// <returns>The command text to send to the device.</returns>
        protected override string GetCommandObject()
        {
            // Positions 0 to 3 are sent zero-padded to four characters, for example 2 becomes
            // "F002".
            switch (_filterPosition)
            {
                case 0: //Clean the current filter.
                    _command = "F000";
                    break;
                case 1: // Flips the filter to the first position.
                    _command = "F001";
                    break;
                case 2: // Flips the filter to the second position.
                    _command = "F002";
                    break;
                case 3: // Flips the filter to the third position.
                    _command = "F003";
                    break;

                // Positions from 4 upward are zero-padded the same way, for example 7 becomes
                // "F007" and 12 becomes "F012"; 1000 becomes "F1000".
                default:
                    string filterIndex = _filterPosition.ToString().PadLeft(3, '0');
                    _command = String.Format("F{0}", filterIndex);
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
			// Check for empty result
			if (String.IsNullOrEmpty(commandResult) || commandResult.Length < 20)
			{
				// Every response must carry at least the 20-character status block.
				throw new SelveRaException(String.Format("The resulting data of command <{0}> did not contained the expected data.", DriverCommand));
			}

			ISelveRaStatus status = SelveRaStatusFactory.GetStatus(commandResult.Substring(0, 20));

			// Check for filter positioning error
			if (status.FilterError != FilterErrorCode.NoError)
			{
				switch (status.FilterError)
				{
					case FilterErrorCode.NoError:
						break;
					case FilterErrorCode.TimeOut:
						throw new SelveRaException("Timeout occured during moving filter.");
					case FilterErrorCode.FilterNotSupported:
						throw new SelveRaException("Selected UV filter is not supported");
					default:
						// Unlike the other checks, an unrecognised filter code throws
						// ArgumentOutOfRangeException, not SelveRaException.
						throw new ArgumentOutOfRangeException("Unknown filter error code");
				}
			}

            // Set the result with the status
            Result = status.ToString();
        }
    }
}
