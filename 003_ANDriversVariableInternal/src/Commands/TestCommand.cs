/*
 * Sends any command name and returns the raw reply text. Whether to expect several lines comes
 * from the caller or, when not given, from the list of known multi-line commands. SetResult joins
 * every reply line with newlines into a TestCommandData. It reports success for any reply that is
 * not an error.
 */
using System;
using System.Linq;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class TestCommand : SingleCommand<TestCommandData>
    {
        /// <summary>
        /// This is a get-only auto property, so only the constructor can set it.
        /// </summary>
        public override bool HasMultilineResponse { get; }
        public override string CommandDescription => "This command sends the command request to the instrument and returns the response.";
        public override DriverCommand DriverCommand => DriverCommand.Test;

        private readonly string _cmd;

        protected override BaseCommandData GetCommandData() 
        { 
            // The request carries only the "cmd" field.
            return new BaseCommandData { Cmd = _cmd };
        }

        public TestCommand(
            IVariableConnection connection,
            string command,
            bool? hasMultilineResponse = null,
            int trials = 50) : base(connection, trials: trials)
        {
            _cmd = command;
            
            // An explicit value wins. Null falls back to the lookup, and the early return stops
            // the lookup result from being overwritten by hasMultilineResponse.Value.
            if (hasMultilineResponse == null)
            {
                HasMultilineResponse = InstrumentCommandWord.CommandsWithMultiLineResponse.Contains(command);
                return;
            }

            HasMultilineResponse = hasMultilineResponse.Value;
        }
        protected override bool SetResult(string[] jsonResponse)
        {
            ThrowIfErrorResponse(jsonResponse);
            // Multi-line replies are joined into one string, so callers get the lines in the order
            // received.
            Result = new TestCommandData { Cmd = _cmd, Result = String.Join(Environment.NewLine, jsonResponse) };
            return true;
        }
    }
}
