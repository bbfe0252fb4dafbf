/*
 * Sends a single command for extended instrument status and turns the reply into an
 * ISelveRaStatusExtended. The raw reply goes to SelveRaStatusExtendedFactory, so any parsing rules
 * or failures come from that factory rather than from this class.
 */
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;
using System;

namespace AN.Drivers.SelveRa.Commands
{
    public class GetInstrumentStatusExtendedCommand : SingleCommand, ICommandWithResult <ISelveRaStatusExtended>
    {
        public ISelveRaStatusExtended Result { get; private set; }

        public GetInstrumentStatusExtendedCommand(SelveRaConnection connection, int trials = 50)
            : base(connection, trials)
        {
        }

        public override string CommandDescription
        {
            get { return "This command will return the status of the instrument (DC800 and similar series.)"; }
        }

        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.GetInstrumentInfoExtended; }
        }

        protected override String GetCommandObject()
        {
            // One trailing space pads this code to four characters.
            return "ZTY ";
        }

        protected override void SetResult(string commandResult)
        {
           // Unlike ResetCalibrationCommand, this does no null or length check, and the whole
           // reply string goes to the factory.
           Result = SelveRaStatusExtendedFactory.GetStatusExtended(commandResult);
        }
    }
}
