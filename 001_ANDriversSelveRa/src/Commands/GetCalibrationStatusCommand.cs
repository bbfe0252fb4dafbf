/*
 * Sends a single device command and keeps the raw reply text as its result, with no parsing or
 * checking.
 */
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using System;

namespace AN.Drivers.SelveRa.Commands
{
    public class GetCalibrationStatusCommand : SingleCommand, ICommandWithResult<String>
    {
        public String Result { get; private set; }

        /// <summary>
        /// The trials count is passed unchanged to SingleCommand and defaults to 50.
        /// </summary>
        public GetCalibrationStatusCommand(AN.Drivers.SelveRa.Info.SelveRaConnection connection, int trials = 50)
            : base(connection, trials)
        {
        }

        public override string CommandDescription
        {
            get { return "This command return calibration status."; }
        }

        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.GetCalibrationStatus; }
        }

        protected override String GetCommandObject()
        {
            // The two trailing spaces keep this code four characters long, the same length as the
            // other command strings here.
            return "HC  ";
        }

        protected override void SetResult(string commandResult)
        {
            Result = commandResult;
        }
    }
}
