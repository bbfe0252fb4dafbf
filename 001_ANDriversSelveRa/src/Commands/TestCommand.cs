/*
 * Sends a caller-supplied command string unchanged and keeps the raw reply as Result, with no
 * status decoding.
 */
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    public class TestCommand : SingleCommand, ICommandWithResult<string>
    {
        private readonly string _cmd;

        /// <summary>
        /// The trials value is only passed on to SingleCommand.
        /// </summary>
        public TestCommand(SelveRaConnection connection, string command, int trials = 50) : base(connection, trials)
        {
            _cmd = command;
        }

        public override string CommandDescription
        {
            get { return "This command will return the status of the instrument"; }
        }

        public override DriverCommand DriverCommand
        {
            // Failures are reported with the GetInstrumentStatus value, whatever text was actually
            // sent.
            get { return DriverCommand.GetInstrumentStatus; }
        }

        protected override string GetCommandObject()
        {
            return _cmd;
        }

        protected override void SetResult(string commandResult)
        {
            Result = commandResult;
        }

        public string Result { get; private set; }
    }
}
