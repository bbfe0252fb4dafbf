/*
 * Sets the instrument clock and then verifies it. The requested DateTime is sent as a Unix
 * timestamp and the reply is read as GetTimeCommandData. Success means the device time lies within
 * the tolerance of the requested time, in either direction.
 */
using System;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;


namespace AN.Drivers.Variable.Internal.Commands
{
    internal class SetTimeCommand : SingleCommand<GetTimeCommandData>
    {
        private readonly DateTime _timeStamp;

        /// <summary>
        /// The bound is strict. A 29-second difference is accepted; exactly 30 seconds is rejected.
        /// </summary>
        private const int _TOLERANCE_IN_SECONDS = 30;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "This command sends the command request set the time on the instrument.";
        public override DriverCommand DriverCommand => DriverCommand.SetTime;
        
        protected override BaseCommandData GetCommandData()
        {
            return new SetTimeCommandData { Timestamp = Utils.DateTimeToUnixTimeStamp(_timeStamp) };
        }

        public SetTimeCommand(IVariableConnection connection, DateTime timeStamp) : base(connection)
        {
            _timeStamp = timeStamp;
        }
        protected override bool SetResult(string[] jsonResponse)
        {
            ThrowIfErrorResponse(jsonResponse);
            // Result is stored before the tolerance check, so callers can read the device's time
            // even when this returns false.
            Result = BaseCommandData.DeserializeOneLine<GetTimeCommandData>(jsonResponse);

            // Times must be within _TOLERANCE_IN_SECONDS to be accepted.
            return (Math.Abs((Result.CurrentTime - _timeStamp).TotalSeconds) < _TOLERANCE_IN_SECONDS);
        }
    }
}
