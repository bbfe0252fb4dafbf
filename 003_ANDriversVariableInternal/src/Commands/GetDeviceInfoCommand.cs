using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;
using AN.Drivers.Variable.Interfaces.Extensions;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    /// <summary>
    ///     The get device information command class.
    /// </summary>
    internal class GetDeviceInfoCommand : SingleCommand<GetDeviceInfoCommandData>
    {
        /// <summary>
        /// Reads the device information in one request and reply; the reply is one payload line or
        /// seven lines, ended by a blank line.
        /// </summary>
        public override bool HasMultilineResponse => true;

        public override string CommandDescription => "This command sends the command request fetch the device info.";

        public override DriverCommand DriverCommand => DriverCommand.GetStatus;

        /// <summary>
        ///     Gets the command data to be send.
        /// </summary>
        /// <returns>Data to be send.</returns>
        protected override BaseCommandData GetCommandData()
        {
            // The request carries only the command name "dev_info".
            return new BaseCommandData("dev_info");
        }

        /// <summary>
        ///     Initializes a new instance of the get device information command class.
        /// </summary>
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
        /// <param name="connection">The connection to execute on.</param>
#pragma warning restore CS1572 // XML comment has a param tag, but there is no parameter by that name
        public GetDeviceInfoCommand(IVariableConnection connection) : base(connection, 2)
        { }

        /// <summary>
        ///     Sets the result when the actual command execution is successful. The command will return the device information.
        /// </summary>
        /// <param name="jsonResponse">The un-deserialized response.</param>
        /// <returns>
        ///     Returns true.
        /// </returns>
        protected override bool SetResult(string[] jsonResponse)
        {
            // An error reply is one line, so the first line is checked before the reply is read as
            // device information.
            ThrowIfErrorResponse(jsonResponse[0]);
            // Uses the type's own JSON deserializer instead of DeserializeOneLine, which the other
            // read commands use.
            Result = GetDeviceInfoCommandData.DeserializeFromJson(jsonResponse);
            return true;
        }
    }
}
