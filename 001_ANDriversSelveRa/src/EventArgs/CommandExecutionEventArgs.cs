using AN.Drivers.SelveRa.Info;
using System;

namespace AN.Drivers.SelveRa.EventArgs
{
    /// <summary>
    /// Event arguments for command execution, which could be inherited for specific commands
    /// </summary>
    /// <seealso cref="AN.Drivers.SelveRa.EventArgs.InstrumentEventArgs" />
    public class CommandExecutionEventArgs : InstrumentEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandExecutionEventArgs"/> class.
        /// </summary>
        /// <param name="connection">The <see cref="SelveRaConnection"/> instance.</param>
        /// <param name="commandName">The name of the command.</param>
        /// <param name="exception">The exception if it was raised during the command execution.</param>
        public CommandExecutionEventArgs(SelveRaConnection connection, string commandName, Exception exception = null) : base(connection)
        {
            // Name of the command that was run.
            Command = commandName;
            // Null unless the command failed.
            Exception = exception;
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public string Command { get; private set; }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
