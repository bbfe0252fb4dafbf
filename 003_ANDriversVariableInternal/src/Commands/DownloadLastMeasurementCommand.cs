/*
 * Downloads the last stored measurement from the device, optionally with its histogram, and
 * converts the gathered bytes into a CallabexMeasurement. Execute sends one download request and
 * then one acknowledgement per reply: 1 after an accepted chunk and 0 after a checksum mismatch.
 * HandleResult validates each reply and appends its decoded payload to the shared byte list. The
 * flags _retryLastChunk and _retrievedAllData carry HandleResult's outcome back to the loop. The
 * histogram flag sets both the request field and the converter, so the two stay in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CALLABEX.Utils;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;
using AN.Drivers.Variable.Interfaces.Extensions;
using AN.Drivers.Variable.Interfaces.Structs;
using AN.Drivers.Variable.Interfaces.Structs.Calibration;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Driver;
using AN.Drivers.Variable.Internal.Enums;
using AN.Serialization.Instruments.Variable;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands
{
    /// <summary>
    ///     The Download command class.
    /// </summary>
    internal class DownloadLastMeasurementCommand : BaseCommand<CallabexMeasurement>
    {
        private readonly IVariableInstrumentStatus _instrumentStatus;
        /// <summary>
        /// Gives Histogram 1 or 0 in the request and picks the histogram or compact converter for
        /// the result.
        /// </summary>
        private readonly bool _downloadHistogram;
        /// <summary>
        /// When true, the measurement's Date is replaced by the PC clock after conversion,
        /// overwriting whatever the converter produced.
        /// </summary>
        private readonly bool _takeLocalPcTime;

        /// <summary>
        ///     All response will is stored in one list. In the end this list will be serialized.
        /// </summary>
        private readonly List<byte> _totalBytesPayload = new List<byte>();
        /// <summary>
        /// Set on a checksum mismatch and cleared by the next accepted chunk; Execute reads it to
        /// choose between advancing and retrying.
        /// </summary>
        private bool _retryLastChunk;

        /// <summary>
        /// Becomes true when the chunk with IsLast equal to 1 is accepted, and is the value Execute
        /// returns.
        /// </summary>
        private bool _retrievedAllData;

        /// <summary>
        ///     Initializes a new instance of the Download command class.
        /// </summary>
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
        /// <param name="connection">The connection to execute on.</param>
#pragma warning restore CS1572 // XML comment has a param tag, but there is no parameter by that name
        public DownloadLastMeasurementCommand(IVariableConnection connection, IVariableInstrumentStatus instrumentStatus, bool downloadHistogram, bool takeLocalPcTime) : base(connection)
        {
            _instrumentStatus = instrumentStatus;
            _downloadHistogram = downloadHistogram;
            _takeLocalPcTime = takeLocalPcTime;
        }

        public override string CommandDescription => "Command to download a measurement";

        public override bool HasMultilineResponse => false;

        public override DriverCommand DriverCommand => DriverCommand.Download;

        public override bool Execute()
        {
            var sw = DateTime.Now.Ticks;

            try
            {
                Open();
                var acknowledgeCommandData = new AcknowledgeCommandData("download");
                var retryCounter = 0;
                // The request is sent only while index is 1, which lasts until the first chunk is
                // accepted; a mismatch on the first reply therefore resends the request.
                var index = 1;
                var downloadCommand = new DownloadSendCommandData
                {
                    DownloadType = DownloadType.Measurement,
                    Last = 1,
                    Histogram = _downloadHistogram ? 1 : 0 
                };

                var abort = false;
                do
                {
                    if (_retrievedAllData) { abort = true; }
                    string[] result;
                    if (index == 1)
                    {
                        result = SerialJsonDeviceDriver.Instance.ExecuteCommand(downloadCommand, true, HasMultilineResponse);
                    }
                    else
                    {
                        result = SerialJsonDeviceDriver.Instance.ExecuteCommand(acknowledgeCommandData, !abort, HasMultilineResponse);
                    }

                    // The break comes after the send, so once all data is in, one last
                    // acknowledgement goes out with its second argument !abort set to false.
                    if (abort) { break; }

                    HandleResult(result);
                    if (!_retryLastChunk)
                    {
                        index++;
                        retryCounter = 0;
                    }
                    else
                    {
                        // Two mismatches in a row end the loop, since an accepted chunk resets the
                        // count: good, bad, bad stops with _retrievedAllData still false.
                        retryCounter++;
                    }
                    // Sent with the next acknowledgement: 1 accepts the chunk, 0 follows a
                    // mismatch.
                    acknowledgeCommandData.Acknowledge = _retryLastChunk ? 0 : 1;

                } while (retryCounter < 2);

                Close();
                // Both converters receive all accepted bytes, even a partial set left when the
                // loop stopped on mismatches.
                Result = _downloadHistogram ? MeasurementConverter.SerializedMeasurementFromHistogramPayload(_totalBytesPayload.ToArray(), _instrumentStatus) : MeasurementConverter.SerializedMeasurementFromCompactPayload(_totalBytesPayload.ToArray(), _instrumentStatus);
                if (_takeLocalPcTime)
                {
                    Result.Date = DateTime.Now;
                }

                if (Result.MotionFault == true)
                {
                    Trace.TraceWarning("Measurement had a motion fault.");
                }

                if (Result.PanelContactOkay == false)
                {
                    Trace.TraceWarning("Measurement had a contact fault.");
                }
                
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - sw).TotalSeconds} seconds");
                return _retrievedAllData;
            }
            catch (Exception e)
            {
                // Wraps every exception, including any thrown by ThrowIfErrorResponse, as a
                // CommandException for DriverCommand.Download with the original inside.
                throw new CommandException("An exception occurred during the execution of the command.", DriverCommand, e);
            }
            finally
            {
                Close();
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - sw).TotalSeconds} seconds");
            }
        }

        private void HandleResult(IEnumerable<string> result)
        {
            foreach (var item in result)
            {
                ThrowIfErrorResponse(item);
                var downloadResultCommandData = BaseCommandData.DeserializeOneLine<DownloadResultCommandData>(item);
                var checksum = Utils.CalculateChecksum(downloadResultCommandData.Payload);
                // Compared against a checksum computed over the Base64 text before decoding.
                if (downloadResultCommandData.Checksum != checksum)
                {
                    _retryLastChunk = true;
                    // Returns without adding bytes, so a rejected chunk contributes nothing to the
                    // payload.
                    return; 
                }

                _retryLastChunk = false;
                var byteArrayPayLoad = Convert.FromBase64String(downloadResultCommandData.Payload);
                _totalBytesPayload.AddRange(byteArrayPayLoad);
                // Stops at the chunk marked last; any lines after it in the same reply are
                // ignored.
                if (downloadResultCommandData.IsLast == 1)
                {
                    _retrievedAllData = true;
                    return;
                }
            }
        }
    }
}
