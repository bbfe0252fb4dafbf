/*
 * Sends a single command that resets the current calibration, then checks the reply. The first 20
 * characters are parsed as an ISelveRaStatus, and a reported calibration error is raised as a
 * SelveRaException. On success the result is the status object's string form, not the raw reply.
 */
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using System;

namespace AN.Drivers.SelveRa.Commands
{
    public class ResetCalibrationCommand : SingleCommand, ICommandWithResult<String>
    {
        public String Result { get; private set; }

        public ResetCalibrationCommand(AN.Drivers.SelveRa.Info.SelveRaConnection connection, int trials = 50)
            : base(connection, trials)
        {
        }

        public override string CommandDescription
        {
            get { return "This command reset current calibration condition."; }
        }

        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.ResetCurrentCalibration; }
        }

        protected override String GetCommandObject()
        {
            return "ZYRC";
        }

        protected override void SetResult(string commandResult)
        {
            // This guards the Substring call below. Without it, a reply of 12 characters would
            // make Substring(0, 20) throw. Characters after the 20th are ignored.
            if (String.IsNullOrEmpty(commandResult) || commandResult.Length < 20)
            {
                throw new SelveRaException(String.Format("The resulting data of command <{0}> did not contained the expected data.", this.DriverCommand));
            }

            ISelveRaStatus status =  SelveRaStatusFactory.GetStatus(commandResult.Substring(0, 20));
            
            // If this throws, Result is not assigned by this call.
            if (status.CalibrationError)
            {
                throw new SelveRaException("An error occured during reseting current calibration.");
            }
            // The string format comes from the status type's ToString override.
            Result = status.ToString();

        }
    }
}
