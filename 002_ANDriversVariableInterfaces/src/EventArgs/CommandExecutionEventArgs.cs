/*
 * Carries the command name and, when a command fails, its exception, for the driver's command
 * start, failure and finish events.
 */
using System;

namespace AN.Drivers.Variable.Interfaces.EventArgs {
  public class CommandExecutionEventArgs: InstrumentEventArgs {

    #region Public Properties
    public string Command { get; }
    public Exception Exception { get; }

    #endregion Public Properties


    #region Public Constructors
    /// <summary>
    /// The exception argument defaults to null, so Exception stays null unless the caller passes a
    /// failure.
    /// </summary>
    public CommandExecutionEventArgs(IVariableConnection connection, string commandName, Exception exception = null): base(connection) {
      Command = commandName;
      Exception = exception;
    }

    #endregion Public Constructors
  }
}
