/*
 * Downloads the whole worklist. Execute opens the connection, sends a bare WorklistBaseCommandData
 * request through the inherited download handling and stores the returned WorklistGetCommandData
 * as Result. Exceptions are wrapped in a CommandException for WorklistRetrieve, and the finally
 * block closes the connection and traces the elapsed time.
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
    internal class WorklistGetCommand : WorklistBaseCommand<WorklistGetCommandData>
    {
        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to retrieve the worklist";
        public override DriverCommand DriverCommand => DriverCommand.WorklistRetrieve;

        public WorklistGetCommand(IVariableConnection connection) : base(connection) { }

        public override bool Execute()
        {
            // Record the start time for tracking command execution
            var startTicks = DateTime.Now.Ticks;

            try
            {
                Open(); 

                var getWorkList = new WorklistBaseCommandData();
                var result = HandleDownloadResult(getWorkList);
                Result = result;
                // Returning the inherited completeness flag means a partial download shows up as
                // false. The partial list stays available in Result.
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
