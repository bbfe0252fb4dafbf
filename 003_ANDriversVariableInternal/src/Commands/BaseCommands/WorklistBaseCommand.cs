/*
 * Downloads worklist items from the instrument in chunks: the caller's first command requests
 * data, then each reply is answered with a "download" acknowledge frame whose value is 1 for a
 * good chunk and 0 to ask for a resend after a checksum mismatch. Decoded bytes collect until a
 * chunk-end marker and are then turned into items. Fields hold the byte buffer, items and flags
 * across loop iterations; HandleDownloadResult closes the connection when done but does not open
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Driver;

namespace AN.Drivers.Variable.Internal.Commands.BaseCommands
{
    /// <inheritdoc cref="BaseCommand{T}"/>
    /// <summary>
    /// Class that represent a base class that handles a worklist download command.
    /// </summary>
    internal abstract class WorklistBaseCommand<T> : BaseCommand<T>
    {
        private readonly List<byte> _totalBytesPayload = new List<byte>();
        /// <summary>
        /// Grows across all chunks; the returned result's Items refers to this same list.
        /// </summary>
        private readonly List<WorklistGetCommandData.WorklistItem> _worklistItems =  new List<WorklistGetCommandData.WorklistItem>();

        private bool _retryLastChunk;
        /// <summary>
        /// Set when a line marks the last chunk and never reset here, so it tells the next loop
        /// iteration to send a final acknowledge.
        /// </summary>
        protected bool isAllDataRetrieved;

        /// <inheritdoc />
        public override bool HasMultilineResponse => false;

        /// <inheritdoc />
        protected WorklistBaseCommand(IVariableConnection connection) : base(connection) { }

        /// <summary>
        /// Handled the download result.
        /// </summary>
        /// <param name="firstCommand">First command to send to get the first chunk of data.</param>
        protected WorklistGetCommandData HandleDownloadResult(BaseCommandData firstCommand)
        {
            var startTimer = DateTime.Now.Ticks;
            var isSucceed = false;

            try
            {
                var ackCmd = new AcknowledgeCommandData("download");
                // Counts consecutive bad chunks; two in a row end the loop, and the items gathered
                // so far are still returned as a success.
                var retryCounter = 0;
                var reqCount = 1;
                var isDataCompleted = false;

                do
                {
                    // Example: chunk A good, chunk B last. Iteration 1 sends firstCommand and
                    // stores A; iteration 2 acknowledges and stores B; iteration 3 sends the final
                    // acknowledge without waiting for a reply and breaks before HandleResult.
                    if (isAllDataRetrieved)
                    {
                        isDataCompleted = true;
                    }

                    var result = reqCount == 1
                        ? SerialJsonDeviceDriver.Instance.ExecuteCommand(firstCommand, checkForResponse: true,
                            checkMultiLineResponse: HasMultilineResponse)
                        : SerialJsonDeviceDriver.Instance.ExecuteCommand(ackCmd, checkForResponse: !isDataCompleted,
                            checkMultiLineResponse: HasMultilineResponse);

                    if (isDataCompleted)
                        break;

                    HandleResult(result);

                    if (!_retryLastChunk)
                    {
                        reqCount++;
                        retryCounter = 0;
                    }
                    else
                    {
                        retryCounter++;
                    }
                    ackCmd.Acknowledge = _retryLastChunk ? 0 : 1;

                } while (retryCounter < 2);

                var worklistResult = new WorklistGetCommandData
                {
                    Items = _worklistItems
                };
                isSucceed = true;
                return worklistResult;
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

        /// <summary>
        /// Processes reply lines in order; a checksum mismatch or a last-chunk marker returns at
        /// once, so any following lines in the same reply are ignored.
        /// </summary>
        private void HandleResult(IEnumerable<string> result)
        {
            foreach (var resultStr in result)
            {
                ThrowIfErrorResponse(resultStr);

                var element = BaseCommandData.DeserializeOneLine<DownloadResultCommandData>(resultStr);
                // The checksum is taken over the Base64 text as received, before decoding.
                var checksum = Utils.CalculateChecksum(element.Payload);

                if (element.Checksum != checksum)
                {
                    _retryLastChunk = true;
                    return;
                }
                _retryLastChunk = false;

                var byteChunk = Convert.FromBase64String(element.Payload);
                _totalBytesPayload.AddRange(byteChunk);

                if (element.IsChunkEnd == 1)
                {
                    // Cleared after each chunk end, so the next items' bytes do not join these.
                    _worklistItems.AddRange(ConvertBytesToWorklistItems(_totalBytesPayload.ToArray()));
                    _totalBytesPayload.Clear();
                }

                if (element.IsLast == 1)
                {
                    isAllDataRetrieved = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Each converter call returns the index after the item it read; the loop stops once that
        /// index reaches the array length, so an empty array yields an empty list.
        /// </summary>
        internal static IList<WorklistGetCommandData.WorklistItem> ConvertBytesToWorklistItems(byte[] workListBytes)
        {
            var chunkIndex = 0; // Index
            var worklistItems = new List<WorklistGetCommandData.WorklistItem>();

            while (chunkIndex < workListBytes.Length)
            {
                var (index, worklistItem) =
                    WorklistItemConverter.WorklistItemFromCompactPayload(workListBytes, chunkIndex);
                chunkIndex = index;
                worklistItems.Add(worklistItem);
            }

            return worklistItems;
        }
    }
}
