/*
 * Builds the instrument-status request for the base command and parses the returned string into an
 * ISelveRaStatus through SelveRaStatusFactory, exposed as Result.
 */
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    public class GetInstrumentStatusCommand : SingleCommand, ICommandWithResult<ISelveRaStatus>
    {

        public GetInstrumentStatusCommand(SelveRaConnection connection, int trials = 50) : base(connection, trials) { }

        public override string CommandDescription
        {

            get { return "This command will return the status of the instrument"; }

        }

        public override DriverCommand DriverCommand
        {
            get { return Enums.DriverCommand.GetInstrumentStatus; }
        }


        protected override string GetCommandObject()
        {
            return "S   ";

        }

        protected override void SetResult(string commandResult)
        {
            this.Result = SelveRaStatusFactory.GetStatus(commandResult);
        }

        /// <summary>
        /// Result stays null until SetResult receives a response, so read it only after the command
        /// has completed.
        /// </summary>
        public ISelveRaStatus Result { get; private set; }

    }


}
