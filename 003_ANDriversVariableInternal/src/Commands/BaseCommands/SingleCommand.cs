using System;
using System.Diagnostics;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Driver;

namespace AN.Drivers.Variable.Internal.Commands.BaseCommands
{
    /// <inheritdoc cref="BaseCommand{T}"/>
    /// <summary>
    /// Class that represent a base for the commands used to communicate with the instrument.
    /// </summary>
    /// <typeparam name="T">
    /// Generic type parameter that represents the type of data that is expected to returned from the command.
    /// </typeparam>
    internal abstract class SingleCommand<T> : BaseCommand<T>
    {
        /// <summary>
        /// The number of trials for the command execution.
        /// </summary>
        protected readonly int CommandTrials;

        /// <summary>
        /// Returns the data of the command.
        /// </summary>
        /// <returns>
        /// Instance of <see cref="BaseCommandData"/> that represents the data of the command.
        /// </returns>
        protected abstract BaseCommandData GetCommandData();

        /// <summary>
        /// Sets the result of the command execution.
        /// </summary>
        /// <param name="jsonResponse">Response from the driver.</param>
        /// <returns>
        /// True value if the result is successfully set otherwise false.
        /// </returns>
        protected abstract bool SetResult(string[] jsonResponse);

        /// <summary>
        /// Gets the read-timeout used when receiving a command response.
        /// </summary>
        protected virtual int? ReadTimeout => null;

        /// <summary>
        /// Gets the write-timeout used when sending the command.
        /// </summary>
        protected virtual int? WriteTimeout => null;

        /// <inheritdoc/>
        protected SingleCommand(IVariableConnection connection, int trials = 2) : base(connection)
        {
            // With trials at zero or below the command is never sent and Execute returns false.
            CommandTrials = trials;
        }

        /// <inheritdoc />
        public override bool Execute()
        {
            // Elapsed time is measured from before Open, so the logged duration includes opening
            // and closing the port.
            var startTimer = DateTime.Now.Ticks;
            var isSucceed = false;

            try
            {
                // The port is opened before the first try and closed only in finally, so all
                // trials share one open connection.
                Open();

                var command = GetCommandData();

                // Retries run only when SetResult rejects the reply; an exception from the driver
                // or SetResult ends the loop at once and is wrapped in CommandException.
                for (var i = 0; i < CommandTrials; i++)
                {
                    var message = SerialJsonDeviceDriver.Instance.ExecuteCommand(command, checkForResponse: true,
                        checkMultiLineResponse: HasMultilineResponse, readTimeOutOverwrite: ReadTimeout, writeTimeOutOverwrite: WriteTimeout);

                    if (SetResult(message))
                    {
                        isSucceed = true;
                        break;
                    }

                    if (i < CommandTrials - 1)
                    {
                        Trace.TraceWarning($"Command {command} failed. Attempting to try again...({i + 1}/{CommandTrials})");
                    }
                }

                return isSucceed;
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                throw new CommandException("An exception occurred during the execution of the command.",
                    DriverCommand, exception);
            }
            finally
            {
                Close();
                Trace.WriteLine($"Command (success: {isSucceed}) execution took: {new TimeSpan(DateTime.Now.Ticks - startTimer).TotalSeconds} seconds");
            }
        }
    }
}
