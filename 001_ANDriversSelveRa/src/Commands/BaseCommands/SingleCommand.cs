/*
 * Sends exactly one instrument command per Execute: the subclass supplies the command text, the
 * shared driver returns the reply, and SetResult receives it. The connection is opened before and
 * closed after, and errors are wrapped in a CommandException.
 */
using System;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using AN.Drivers.SelveRa.Driver;
using System.Diagnostics;

namespace AN.Drivers.SelveRa.Commands.BaseCommands
{
    public abstract class SingleCommand : BaseCommand
    {
        /// <summary>
        /// Trial count from the constructor, 50 unless the caller passes another value.
        /// </summary>
        protected readonly int CommandTrials;

        protected SingleCommand(SelveRaConnection connection, int trials = 50) : base(connection)
        {
            CommandTrials = trials;
        }

        public override void Execute()
        {
            var commandExecutionticks = DateTime.Now.Ticks;

            try
            {
                Open();

                var command = GetCommandObject();
                var commandResult = SerialDeviceDriver.Instance.ExecuteCommand(command);

                // SetResult runs while the connection is still open, and an exception it throws is
                // wrapped like a send failure.
                SetResult(commandResult);
                Trace.WriteLine(string.Format("Command execution took: {0} seconds",
                                 new TimeSpan(DateTime.Now.Ticks - commandExecutionticks).TotalSeconds));
            }
            catch (Exception e)
            {
                throw new CommandException(DriverCommand, "An exception occured during the execution of the commnand.",
                                           e);
            }
            finally
            {
                // Runs after success or failure, so the port is closed either way.
                Close();
                Trace.WriteLine(string.Format("Command execution took: {0} seconds",
                                 new TimeSpan(DateTime.Now.Ticks - commandExecutionticks).TotalSeconds));
            }
        }

        protected abstract string GetCommandObject();

        protected abstract void SetResult(string commandResult);
    }
}
