/*
 * Opens or closes the SPEC port by sending a four-character command chosen from the requested
 * setting. It then parses the instrument's status reply and throws a SelveRaException for any
 * reported SPEC port error.
 */
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    public class SetGlossComponent : SingleCommand, ICommandWithResult<bool>
    {
        private readonly SpecPortSetting _specPort;
        private string _command;
        public bool Result { get; private set; }
        public SetGlossComponent(SelveRaConnection connection, SpecPortSetting specPort) : base(connection)
        {
            _specPort = specPort;
        }

        public override string CommandDescription => "This command opens or closes the instrument's SPEC port.";

        public override DriverCommand DriverCommand => DriverCommand.SetGlossComponent;

        protected override string GetCommandObject()
        {
            // Excluded sends 'GE  '; Included and any other value send 'GI  '.
            switch (_specPort)
            {
                case SpecPortSetting.Excluded:
                    _command = "GE  ";
                    break;
                case SpecPortSetting.Included:
                    _command = "GI  ";
                    break;
                default:
                    _command = "GI  ";
                    break;
            }

            return _command;
        }
        protected override void SetResult(string commandResult)
        {
            // The reply must be at least 20 characters long before it is handed to
            // SelveRaStatusFactory.
            if (string.IsNullOrEmpty(commandResult) || commandResult.Length < 20)
                throw new SelveRaException($"The resulting data of command <{DriverCommand}> did not contain the expected data.");
            var status = SelveRaStatusFactory.GetStatus(commandResult);

            if (status.SpecPortError != SpecPortErrorCode.NoError)
            {
                switch (status.SpecPortError)
                {
                    case SpecPortErrorCode.PositionNotSupprted:
                        throw new SelveRaException("Selected SPEC port setting not supported");
                    case SpecPortErrorCode.TimeOut:
                        throw new SelveRaException("Timeout occured during setting of SPEC port.");
                    default:
                        throw new SelveRaException("Instrument error has occured while opening or closing the SPEC port.");
                }
            }

            // Every error code throws above, so Result is true whenever this method returns
            // normally.
            Result = status.SpecPortError == SpecPortErrorCode.NoError;
        }
    }
}
