/*
 * Downloads worklist records from the device in checksummed chunks. Execute sends one download
 * request, then keeps sending acknowledgements, passing each reply to HandleResult. HandleResult
 * verifies each chunk's checksum, decodes its Base64 payload into a shared byte buffer and turns
 * the buffer into a WorklistRecord when a chunk ends a record. A failed checksum sets a flag that
 * makes Execute send ack 0 and count the retry. Two failures in a row stop the download, and the
 * return value says whether the last record arrived.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Driver;
using AN.Serialization.Instruments.Variable;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Enums;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class WorklistItemDownloadCommand : BaseCommand<List<WorklistRecord>>
    {
        /// <summary>
        /// This optional item id is copied into the download request. When it has a value, the
        /// record list starts with room for one record.
        /// </summary>
        private readonly int? _id;
        private readonly IVariableInstrumentStatus _instrumentStatus;
        /// <summary>
        /// Holds the decoded bytes of the record being built across chunks. It is cleared after
        /// each completed record.
        /// </summary>
        private readonly List<byte> _totalBytesPayload = new List<byte>();
        /// <summary>
        /// HandleResult sets this when a chunk's checksum fails and clears it on a good chunk.
        /// Execute reads it to pick the ack value and update the retry counters.
        /// </summary>
        private bool _retryLastChunk;
        /// <summary>
        /// Set only when a chunk marked both chunk end and last has become a record. Execute
        /// returns this flag.
        /// </summary>
        private bool _retrievedAllData;
        private readonly List<WorklistRecord> _workRecords;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to download a worklist measurement.";
        public override DriverCommand DriverCommand => DriverCommand.WorklistItemDownload;


        public WorklistItemDownloadCommand(IVariableConnection connection, int? id, IVariableInstrumentStatus instrumentStatus) : base(connection)
        {
            _id = id;
            _instrumentStatus = instrumentStatus;
            _workRecords = id.HasValue ? new List<WorklistRecord>(1) : new List<WorklistRecord>();
        }

        public override bool Execute()
        {
            // Record the start time for tracking command execution
            var startTicks = DateTime.Now.Ticks;

            try
            {
                Open();

                // Begin the download process
                var acknowledgeCommandData = new AcknowledgeCommandData("download");
                // numberOfTrials counts failed checksums in a row and resets to 0 on each good
                // reply. totalTrials counts good replies and decides whether the next message is
                // the original request or an acknowledgement.
                var numberOfTrials = 0;
                var totalTrials = 0;

                var jsonCommand = JsonConvert.SerializeObject(new DownloadSendCommandData { DownloadType = DownloadType.WorklistItem, Id = _id, Histogram = 0, Last = 0 });

                var retry = false;

                do
                {
                    // If we retrieved the data then expect an unknown amount of responses.
                    if (_retrievedAllData)
                    {
                        retry = true;
                    }

                    // Example: if the very first reply fails its checksum, totalTrials stays 0, so
                    // the next pass re-sends the original download request instead of an
                    // acknowledgement.
                    var response = (totalTrials == 0)
                        ? SerialJsonDeviceDriver.Instance.Execute(jsonCommand, true, HasMultilineResponse)
                        : SerialJsonDeviceDriver.Instance.ExecuteCommand(acknowledgeCommandData, !retry, HasMultilineResponse);

                    if (retry)
                    {
                        break;
                    }

                    HandleResult(response);

                    // Two failures in a row end the loop: numberOfTrials goes 1, then 2, and the
                    // while condition fails. Execute then returns false because _retrievedAllData
                    // was never set.
                    if (!_retryLastChunk)
                    {
                        ++totalTrials;
                        numberOfTrials = 0;
                    }
                    else
                    {
                        ++numberOfTrials;
                    }

                    // An ack of 1 follows a good reply and 0 follows a failed checksum, so the
                    // next message tells the device which case occurred.
                    acknowledgeCommandData.Acknowledge = !_retryLastChunk ? 1 : 0;

                } while (numberOfTrials < 2);

                Close();

                // Result holds every record completed so far, even when the download stopped
                // early.
                Result = _workRecords;
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - startTicks).TotalSeconds} seconds");
                return this._retrievedAllData;
            }
            catch (Exception ex)
            {
                // Any failure, including an error reply thrown by HandleResult, is wrapped in a
                // CommandException tagged with WorklistItemDownload.
                throw new CommandException("An exception occurred during the execution of the command.", DriverCommand, ex);
            }
            finally
            {
                Close();
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - startTicks).TotalSeconds} seconds");
            }

        }
        /// <summary>
        /// Processes each reply line in order and updates the shared buffer, record list and the
        /// two flags Execute reads.
        /// </summary>
        private void HandleResult(IEnumerable<string> result)
        {
            // JSON containing the payload is split over several lines. We first need to combine all the results in the payload.
            foreach (var response in result)
            {
                // An error line throws before any parsing. The exception reaches Execute's catch.
                ThrowIfErrorResponse(response);

                var returnedResults = BaseCommandData.DeserializeOneLine<DownloadResultCommandData>(response);

                // Start calculating the checksum for the payload and comparing with checksum sent by instrument
                var checksum = Utils.CalculateChecksum(returnedResults.Payload);
                // The checksum is computed on the Base64 text, before decoding. On a mismatch the
                // remaining lines of this reply are skipped, and nothing from the bad chunk enters
                // the buffer.
                if (returnedResults.Checksum != checksum)
                {
                    Trace.TraceWarning("Checksum for chunk failed, retrying downloading chunk.");
                    _retryLastChunk = true;
                    return;
                }

                // Checksum passed, adding contributing download.
                _retryLastChunk = false;

                var payloadChunk = Convert.FromBase64String(returnedResults.Payload);
                // Chunks already added for the current record stay in the buffer across a retry,
                // so the resent chunk is appended after them.
                _totalBytesPayload.AddRange(payloadChunk);

                // If I have the full payload then create a measurement and continue
                if (returnedResults.IsChunkEnd == 1)
                {
                    // The accumulated bytes are decoded only when IsChunkEnd is 1, using the
                    // instrument status passed to the constructor.
                    var workRecord = MeasurementConverter.WorklistItemFromCompactPayload(_totalBytesPayload.ToArray(), _instrumentStatus);
                    
                    // Motion and contact faults only log warnings; the record is still added. The
                    // null-conditional checks skip both when there is no measurement.
                    if (workRecord.Measurement?.MotionFault == true)
                    {
                        Trace.TraceWarning($"Measurement {workRecord.Id} had a motion fault.");
                    }

                    if (workRecord.Measurement?.PanelContactOkay == false)
                    {
                        Trace.TraceWarning($"Measurement {workRecord.Id} had a contact fault.");
                    }

                    _workRecords.Add(workRecord);
                    // Clearing here starts the next record with an empty buffer.
                    _totalBytesPayload.Clear();

                    // Returning at the last record ignores any lines after it in this reply.
                    if (returnedResults.IsLast == 1)
                    {
                        _retrievedAllData = true;
                        return;
                    }
                }
            }
        }
    }
}
