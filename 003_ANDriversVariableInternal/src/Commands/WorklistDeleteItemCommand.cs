/*
 * Deletes a worklist item by id and keeps the worklist the device sends back. Execute opens the
 * connection, puts the id in WorklistDeleteItemCommandData.Delete and runs it through the
 * inherited download handling. It stores the result and returns the inherited isAllDataRetrieved
 * flag. Failures become a CommandException, and the finally block closes the connection and traces
 * the elapsed time.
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
    internal class WorklistDeleteItemCommand : WorklistBaseCommand<WorklistGetCommandData>
    {
        private readonly int _id;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to delete a worklist item.";
        public override DriverCommand DriverCommand => DriverCommand.WorklistDeleteItem;


        public WorklistDeleteItemCommand(IVariableConnection connection, int id) : base(connection)
        {
            _id = id;
        }

        public override bool Execute()
        {
            // Record the start time for tracking command execution
            var startTicks = DateTime.Now.Ticks;

            try
            {
                Open();

                var deleteItemCommandData = new WorklistDeleteItemCommandData {Delete = _id};
                    

                // The returned WorklistGetCommandData becomes Result, so the caller sees the list
                // as the device reports it after the delete.
                var result = HandleDownloadResult(deleteItemCommandData);
                Result = result;
                // The return value reflects whether the list download completed. It does not check
                // that the id is gone from the list.
                return this.isAllDataRetrieved;
            }
            catch (Exception ex)
            {
                throw new CommandException("An exception occurred during the execution of the command.", DriverCommand, ex);
            }
            finally
            {
                Close();
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - startTicks).TotalSeconds} seconds");
            }
        }
    }
}
