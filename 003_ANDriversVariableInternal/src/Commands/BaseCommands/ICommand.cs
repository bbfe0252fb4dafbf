namespace AN.Drivers.Variable.Internal.Commands.BaseCommands
{
    /// <summary>
    /// An interface for a command that we use to communicate with the instrument.
    /// </summary>
    internal interface ICommand
    {
        /// <summary>
        /// Gets the error message of the command.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Pass notice to the driver
        /// to perform the command and get the result.
        /// </summary>
        /// <returns>True if the execution was successfully completed, otherwise - false.</returns>
        bool Execute();
    }
}
