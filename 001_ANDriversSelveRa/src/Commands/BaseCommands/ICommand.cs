namespace AN.Drivers.SelveRa.Commands.BaseCommands
{
    /// <summary>
    ///   Interface for creating commands to execute on an instrument.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Open, send, parse and close happen together inside Execute.
        /// </summary>
        void Execute();
    }

    /// <summary>
    ///   Interface for creating commands to execute on an instrument.
    /// </summary>
    public interface ICommandWithResult<out T> : ICommand
    {
        /// <summary>
        /// Holds the parsed value only after Execute completes without an exception.
        /// </summary>
        T Result { get; }
    }
}
