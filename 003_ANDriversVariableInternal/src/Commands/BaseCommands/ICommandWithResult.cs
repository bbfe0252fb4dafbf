namespace AN.Drivers.Variable.Internal.Commands.BaseCommands
{
    /// <summary>
    /// An interface for a command that we use to communicate with the instrument.
    /// </summary>
    internal interface ICommandWithResult<out T> : ICommand
    {
        /// <summary>
        /// Result of command execution.
        /// </summary>
        /// <returns>Result of command execution, if nothing was returned - null;</returns>
        T Result { get; }

        /// <summary>
        /// Determines whether a command has a multi-line response (for example, like <c>HELP</c> command).
        /// </summary>
        bool HasMultilineResponse { get; }
    }
}
