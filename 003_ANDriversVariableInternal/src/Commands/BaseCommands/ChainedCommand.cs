/*
 * Runs an ordered chain of sub-commands as one command. Execute walks Commands() in order, runs
 * each one and passes it with its key to CommandResult, where the subclass collects the
 * sub-result. The first false from either call stops the chain, and Execute returns false. Any
 * exception is stored in ErrorMessage and rethrown wrapped in a CommandException. The elapsed time
 * is traced in every case.
 */
using System;
using System.Collections.Generic;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Internal.Commands.Interface;

namespace AN.Drivers.Variable.Internal.Commands.BaseCommands
{
    internal abstract class ChainedCommand<T> : BaseCommand<T>
    {
        protected ChainedCommand(IVariableConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// The sequence is enumerated once per Execute, and its order is the run order.
        /// </summary>
        protected abstract IEnumerable<KeyValuePair<string, ICommand>> Commands();

        /// <summary>
        /// Return false to stop the chain and make Execute return false.
        /// </summary>
        protected abstract bool CommandResult(string key, ICommand command);

        public override bool Execute()
        {
            // Ticks are 100-nanosecond units, so the difference can be turned straight into a
            // TimeSpan in the finally block.
            long startTime = DateTime.Now.Ticks;
            try
            {
                var hasError = false;
                foreach (var keyValue in Commands())
                {
                    if (!keyValue.Value.Execute())
                    {
                        hasError = true;
                        break;
                    }

                    if (!CommandResult(keyValue.Key, keyValue.Value))
                    {
                        hasError = true;
                        break;
                    }
                }

                return !hasError;

            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                throw new CommandException("An exception occurred during the execution of the command.", DriverCommand, e);
            }
            finally
            {
                // Runs on success, on a false result and on an exception alike.
                System.Diagnostics.Trace.WriteLine(
                    $"Command execution took: {new TimeSpan(DateTime.Now.Ticks - startTime).TotalSeconds} seconds");
            }
        }
    }
}
