/*
 * Clears the device worklist. Execute opens the connection and sends a WorklistClearCommandData
 * through the inherited download handling. A reply whose item list is null or empty counts as
 * success. Any exception is wrapped in a CommandException tagged with WorklistClear, and the
 * finally block closes the connection and traces the elapsed time.
 */
using System;
using System.Diagnostics;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;


namespace AN.Drivers.Variable.Internal.Commands
{
    internal class WorklistClearCommand : WorklistBaseCommand<bool>
    {
        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to clear the worklist";
        public override DriverCommand DriverCommand => DriverCommand.WorklistClear;

        public WorklistClearCommand(IVariableConnection connection) : base(connection) { }

        public override bool Execute()
        {
            // Record the start time for tracking command execution
            var startTicks = DateTime.Now.Ticks;

            try
            {
                Open();

                // Clear the work list by sending in an empty dictionary in the delete key.
                var workListClear = new WorklistClearCommandData();

                // Clear the worklist and return result.
                var result = HandleDownloadResult(workListClear);
                // Success means the device reports no items left. A reply that still lists items
                // gives false rather than an exception.
                Result = result.Items.IsNullOrEmpty();

                return Result;
            }
            catch (Exception ex)
            {
                throw new CommandException("An exception occurred during the execution of the command.", DriverCommand, ex);
            }
            finally
            {
                Close();
                // The elapsed time uses DateTime.Now ticks converted to seconds. It is traced on
                // failure too, because it sits in finally.
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - startTicks).TotalSeconds} seconds");
            }
        }
    }
}
