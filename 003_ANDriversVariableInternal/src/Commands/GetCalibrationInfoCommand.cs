using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;
using AN.Drivers.Variable.Interfaces.Extensions;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    /// <summary>
    ///     The get calibration information command class.
    /// </summary>
    internal class GetCalibrationInfoCommand : SingleCommand<GetCalibrationInfoCommandData>
    {
        /// <summary>
        /// Reads the calibration information from the device in a single-line request and reply.
        /// </summary>
        public override bool HasMultilineResponse => false;

        public override string CommandDescription => "This command sends the command request fetch the calibration information.";

        public override DriverCommand DriverCommand => DriverCommand.GetCalibrationStatus;

        /// <summary>
        ///     Gets the command data to be send.
        /// </summary>
        /// <returns>Data to be send.</returns>
        protected override BaseCommandData GetCommandData()
        {
            // The request carries only the command name "cal".
            return new BaseCommandData("cal");
        }

        /// <summary>
        ///     Initializes a new instance of the get calibration information command class.
        /// </summary>
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
        /// <param name="connection">The connection to execute on.</param>
#pragma warning restore CS1572 // XML comment has a param tag, but there is no parameter by that name
        public GetCalibrationInfoCommand(IVariableConnection connection) : base(connection, 2)
        { }

        /// <summary>
        ///     Sets the result when the actual command execution is successful. The command will return the calibration information.
        /// </summary>
        /// <param name="jsonResponse">The un-deserialized response.</param>
        /// <returns>
        ///     Returns true.
        /// </returns>
        protected override bool SetResult(string[] jsonResponse)
        {
            // Error replies throw here, before the reply is deserialized as calibration data.
            ThrowIfErrorResponse(jsonResponse);
            Result = BaseCommandData.DeserializeOneLine<GetCalibrationInfoCommandData>(jsonResponse);
            return true;
        }
    }
}
