/*
 * Runs a sequence of keyed instrument commands inside one open connection. Subclasses yield
 * CommandObject pairs, and each command is sent in order. Each reply goes to SetResult with the
 * matching key, so the subclass knows which step answered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using AN.Drivers.SelveRa.Driver;

namespace AN.Drivers.SelveRa.Commands.BaseCommands
{
    public abstract class ChainedCommand<T> : BaseCommand
    {
        protected ChainedCommand(SelveRaConnection connection) : base(connection)
        {}

        public override void Execute()
        {
            var commandExecutionticks = DateTime.Now.Ticks;

            try
            {
                Open();

                // Enumeration is lazy, so if SetResult throws on one reply, later commands are
                // never built or sent.
                foreach (var commandObject in GetCommandObjects())
                {
                    var cmdResult = SerialDeviceDriver.Instance.ExecuteCommand(commandObject.Command);
                    SetResult(commandObject.Key, cmdResult);
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from Open or SetResult, surfaces as a
                // CommandException tagged with this command's DriverCommand.
                throw new CommandException(DriverCommand, "An exception occured during the execution of the commnand.", e);
            }
            finally
            {
                // Close and the timing trace run on every path, even when Open failed.
                Close();
                Trace.WriteLine(string.Format("Command execution took: {0} seconds",
                    new TimeSpan(DateTime.Now.Ticks - commandExecutionticks).TotalSeconds));
            }
        }

        protected abstract IEnumerable<CommandObject<T>> GetCommandObjects();

        protected abstract void SetResult(T key, string commandResult);
    }

    public class CommandObject<T>
    {
        public string Command { get; private set; }

        public CommandObject(T key, string command)
        {
            Command = command;
            Key = key;
        }

        public T Key { get; private set; }
    }
}
