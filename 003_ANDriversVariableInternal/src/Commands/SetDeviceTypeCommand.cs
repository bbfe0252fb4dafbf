using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;
using AN.Drivers.Variable.Interfaces.Extensions;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    /// <summary>
    ///     The set device type command class.
    /// </summary>
    internal class SetDeviceTypeCommand : SingleCommand<bool>
    {
        private readonly CallabexDeviceType _deviceType;
        /// <summary>
        /// Sent with the device type in the request; it is not checked locally.
        /// </summary>
        private readonly long _token;

        public override bool HasMultilineResponse => false;

        public override string CommandDescription => "This command sends the command request sets the device type";

        public override DriverCommand DriverCommand => DriverCommand.SetDeviceType;

        /// <summary>
        ///     Gets the command data to be send.
        /// </summary>
        /// <returns>The device type and token to be send.</returns>
        protected override BaseCommandData GetCommandData()
        {
            // The same data type that GetDeviceTypeCommand reads back is used here to send the new
            // type and token.
            return new DeviceTypeCommandData()
            {
                DeviceType = _deviceType,
                Token = _token,
            };
        }
        
        /// <summary>
        ///     Initializes a new instance of the set device type command class.
        /// </summary>
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
        /// <param name="connection">The connection to execute on.</param>
#pragma warning restore CS1572 // XML comment has a param tag, but there is no parameter by that name
        public SetDeviceTypeCommand(IVariableConnection connection, CallabexDeviceType deviceType, long token) : base(connection, 2)
        {
            _deviceType = deviceType;
            _token = token;
        }

        /// <summary>
        ///     Sets the result when the actual command execution is successful.
        /// </summary>
        /// <param name="jsonResponse">The un-deserialized response.</param>
        /// <returns>
        ///     Returns whether the device reports the requested device type.
        /// </returns>
        protected override bool SetResult(string[] jsonResponse)
        {
            // An error reply throws instead of returning false.
            ThrowIfErrorResponse(jsonResponse);
            var deviceTypeData = BaseCommandData.DeserializeOneLine<DeviceTypeCommandData>(jsonResponse);
            // Success means the device echoes the requested type back. A different echoed type
            // returns false without throwing.
            return deviceTypeData.DeviceType == _deviceType;
        }
    }
}
