/*
 * Downloads a calibration measurement in checksummed chunks and converts the gathered bytes into a
 * CallabexMeasurement. Execute sends one download request, then answers each reply with an
 * acknowledgement whose value is 1 after an accepted chunk and 0 after a checksum mismatch.
 * HandleResult checks each reply and appends good payloads to the shared byte list. It reports
 * back through the _retryLastChunk and _retrievedAllData flags, which steer the loop in Execute.
 * The loop ends one acknowledgement after the last chunk, or after two mismatches in a row.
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
    internal class DownloadCalibrationMeasurementCommand : BaseCommand<CallabexMeasurement>
    {
        /// <summary>
        ///     All response will is stored in one list. In the end this list will be serialized.
        /// </summary>
        private readonly List<byte> _totalBytesPayload = new List<byte>();

        /// <summary>
        /// Cast to int and sent as the Id of the download request.
        /// </summary>
        private readonly DownloadCalibrationType _downloadCalibrationType;
        private readonly IVariableInstrumentStatus _instrumentStatus;
        /// <summary>
        /// Set by HandleResult on a checksum mismatch; Execute then leaves index unchanged, counts
        /// a retry and sends Acknowledge 0.
        /// </summary>
        private bool _retryLastChunk;

        /// <summary>
        /// Set once the chunk with IsLast equal to 1 is accepted; it makes the next pass send a
        /// final acknowledgement and break, and Execute returns it.
        /// </summary>
        private bool _retrievedAllData;

        /// <summary>
        ///     Initializes a new instance of the Download command class.
        /// </summary>
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
        /// <param name="connection">The connection to execute on.</param>
#pragma warning restore CS1572 // XML comment has a param tag, but there is no parameter by that name
        public DownloadCalibrationMeasurementCommand(IVariableConnection connection, DownloadCalibrationType downloadCalibrationType, IVariableInstrumentStatus instrumentStatus) : base(connection)
        {
            _downloadCalibrationType = downloadCalibrationType;
            _instrumentStatus = instrumentStatus;
        }

        public override string CommandDescription => "Command to download a calibration measurement";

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
                // index stays 1 until a chunk is accepted, so a mismatch on the first reply
                // resends the download request rather than an acknowledgement.
                var index = 1;
                var downloadCommand = new DownloadSendCommandData
                {
                    DownloadType = DownloadType.Calibration,
                    Id = (int)_downloadCalibrationType,
                    Histogram = 0,
                    Last = 0
                };

                // The first request is sent as serialized JSON through Execute, while the later
                // acknowledgements are passed as objects to ExecuteCommand.
                var downloadCommandJson = JsonConvert.SerializeObject(downloadCommand);
                var abort = false;
                do
                {
                    // Checked before sending, so after the last chunk one more acknowledgement
                    // still goes out, with its second argument !abort now false, before the loop
                    // breaks.
                    if (_retrievedAllData) { abort = true; }
                    string[] result;
                    if (index == 1)
                    {
                        result = SerialJsonDeviceDriver.Instance.Execute(downloadCommandJson, true, HasMultilineResponse);
                    }
                    else
                    {
                        result = SerialJsonDeviceDriver.Instance.ExecuteCommand(acknowledgeCommandData, !abort, HasMultilineResponse);
                    }

                    if (abort) { break; }

                    HandleResult(result);
                    if (!_retryLastChunk)
                    {
                        index++;
                        retryCounter = 0;
                    }
                    else
                    {
                        // retryCounter counts mismatches in a row and every accepted chunk resets
                        // it; for example good, bad, good, bad, bad ends the loop on the last bad
                        // reply with _retrievedAllData still false.
                        retryCounter++;
                    }
                    acknowledgeCommandData.Acknowledge = _retryLastChunk ? 0 : 1;

                } while (retryCounter < 2);

                Close();
                // Built from every accepted byte, even when the loop stopped on mismatches before
                // the last chunk arrived.
                Result = MeasurementConverter.SerializedMeasurementFromCompactPayload(_totalBytesPayload.ToArray(), _instrumentStatus);
                if (Result.MotionFault == true)
                {
                    Trace.TraceWarning("Measurement had a motion fault.");
                }

                if (Result.PanelContactOkay == false)
                {
                    Trace.TraceWarning("Measurement had a contact fault.");
                }
                
                // Ticks are 100 ns each, so a difference of 25,000,000 ticks is traced as 2.5
                // seconds.
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - sw).TotalSeconds} seconds");
                return _retrievedAllData;
            }
            catch (Exception e)
            {
                // Any failure, including one thrown by ThrowIfErrorResponse or by Base64 decoding,
                // reaches the caller as a CommandException for DriverCommand.Download with the
                // original as inner exception.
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
                // The checksum covers the Base64 text as received, before it is decoded.
                var checksum = Utils.CalculateChecksum(downloadResultCommandData.Payload);
                if (downloadResultCommandData.Checksum != checksum)
                {
                    _retryLastChunk = true;
                    return; 
                }

                // Only an accepted chunk clears the flag, so an empty reply leaves both flags as
                // they were.
                _retryLastChunk = false;
                var byteArrayPayLoad = Convert.FromBase64String(downloadResultCommandData.Payload);
                _totalBytesPayload.AddRange(byteArrayPayLoad);
                if (downloadResultCommandData.IsLast == 1)
                {
                    _retrievedAllData = true;
                    return;
                }
            }
        }
    }
}
