/*
 * Uploads a byte payload to the instrument in three phases: a start frame with the total size and
 * checksum, then data frames of up to 256 payload bytes each with its own checksum, then an end
 * frame. Each frame goes through SendCommandAndHandleErrors, which resends on nack up to three
 * times, and any unexpected reply ends Execute with false. When the end reply is bgm_dfu, further
 * lines are read until one reports status 1. Exceptions are wrapped in CommandException, and the
 * finally block logs timing and closes the connection on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Driver;

namespace AN.Drivers.Variable.Internal.Commands.BaseCommands
{
    /// <inheritdoc cref="BaseCommand{T}"/>
    /// <summary>
    /// Class that represent a base command for the instrument communication protocol that has a `dfu` response.
    /// </summary>
    internal abstract class DfuBaseCommand : BaseCommand<bool>
    {
        private const int TransmissionRetries = 3;

        /// <summary>
        /// Bytes not yet sent; Execute reassigns it to the remainder after each chunk, so it is
        /// empty once the data phase completes.
        /// </summary>
        private List<byte> _totalBytesPayload;

        /// <summary>
        /// Gets the name of the transmission command.
        /// </summary>
        protected abstract string DfuTransmissionCmdName { get; }

        /// <inheritdoc />
        public override bool HasMultilineResponse => false;

        /// <inheritdoc/>
        protected DfuBaseCommand(
            IVariableConnection connection,
            IEnumerable<byte> payload) : base(connection)
        {
            _totalBytesPayload = new List<byte>(payload);
        }

        /// <inheritdoc />
        public override bool Execute()
        {
            var startTimer = DateTime.Now.Ticks;
            try
            {
                Open();

                // The start frame's size and checksum cover the whole payload, so they must be
                // computed before the loop below consumes the list.
                var startDfuCommand = new DfuCommandData(DfuTransmissionCmdName)
                {
                    Start = 1,
                    Size = _totalBytesPayload.Count,
                    Checksum = Utils.CalculateChecksum(_totalBytesPayload)
                };

                var response = SendCommandAndHandleErrors(startDfuCommand);

                // Any reply other than start_ack, including null, returns false without setting
                // Result; the finally block still closes the connection.
                if (response?.Response != InstrumentResponseWord.Start_ack)
                {
                    return false;
                }

                var transmissionCommand = new DfuCommandData(DfuTransmissionCmdName);

                // The do-while sends at least one data frame, even for an empty payload; for
                // example, 600 bytes give three frames, leaving 344, then 88, then 0 bytes.
                do
                {
                    var chunk = _totalBytesPayload.PadRight(256).ToArray();
                    _totalBytesPayload = _totalBytesPayload.Skip(256).ToList();

                    transmissionCommand.Data = Utils.ConvertToPayload(chunk);
                    // The checksum is computed over the chunk array as sent, not over the
                    // remaining list.
                    transmissionCommand.Checksum = Utils.CalculateChecksum(chunk);
                    response = SendCommandAndHandleErrors(transmissionCommand);

                    if (response.Response != InstrumentResponseWord.Ack)
                    {
                        return false;
                    }
                } while (_totalBytesPayload.Count > 0);

                var endDfuCommand = new DfuCommandData(DfuTransmissionCmdName)
                {
                    End = 1
                };

                response = SendCommandAndHandleErrors(endDfuCommand);

                // bgm_dfu makes the command wait: lines are read directly from the driver, without
                // retries, until one has Status 1 or reports end_nack.
                if (response.Response == InstrumentResponseWord.Bgm_dfu)
                {
                    var endAckReceived = false;

                    while (!endAckReceived)
                    {
                        response = BaseCommandData.DeserializeOneLine<DfuResultCommandData>(
                            SerialJsonDeviceDriver.Instance.Read(DfuTransmissionCmdName, HasMultilineResponse));
                        if (response.Status == 1)
                        {
                            endAckReceived = true;
                        }

                        // Checked after the status test, so a line with Status 1 and end_nack
                        // still fails.
                        if (response.Response == InstrumentResponseWord.End_nack)
                        {
                            Trace.TraceWarning($"Received a '{InstrumentResponseWord.Nack}' from the device.");
                            return false;
                        }
                    }
                }

                // After the wait loop, response is the last line read, so its word must also be
                // end_ack or bgm_dfu for success.
                if (response.Response != InstrumentResponseWord.End_ack &&
                    response.Response != InstrumentResponseWord.Bgm_dfu)
                {
                    return false;
                }

                Result = true;

                return Result;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                throw new CommandException("An exception occurred during the execution of the command.",
                    DriverCommand, e);
            }
            finally
            {
                Trace.WriteLine($"Command {DriverCommand}.{DfuTransmissionCmdName} (success: {Result}) execution took: " +
                                $"{new TimeSpan(DateTime.Now.Ticks - startTimer).TotalSeconds} seconds");

                // The 25-second pause runs only for the "dfu" name and on every exit path,
                // including exceptions, before the port is closed.
                if (DfuTransmissionCmdName == "dfu")
                {
                    Thread.Sleep(25000);
                }

                Close();
                Trace.WriteLine($"The serial port successfully closed.");
            }
        }

        private DfuResultCommandData SendCommandAndHandleErrors(BaseCommandData transmission)
        {
            DfuResultCommandData response = null;

            // Example: nack, nack, ack returns the ack after two warnings; three nacks log an
            // error and return the last nack, which Execute treats as failure.
            for (var i = 0; i < TransmissionRetries; i++)
            {
                var result = SerialJsonDeviceDriver.Instance.ExecuteCommand(transmission, checkForResponse: true, checkMultiLineResponse: HasMultilineResponse);
                ThrowIfErrorResponse(result);
                response = BaseCommandData.DeserializeOneLine<DfuResultCommandData>(result);

                if (response.Response != InstrumentResponseWord.Nack)
                    return response;

                if (i < TransmissionRetries - 1)
                {
                    Trace.TraceWarning($"Received a '{InstrumentResponseWord.Nack}' from the device. Attempting to try again...({i + 1}/{TransmissionRetries})");
                }
            }

            Trace.TraceError($"{transmission.Cmd} failed after {TransmissionRetries} attempts.");
            return response;
        }
    }
}
