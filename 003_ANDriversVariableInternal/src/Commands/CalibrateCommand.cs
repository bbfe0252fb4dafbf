/*
 * Runs one calibration measurement. It sends the measurement request once through the shared
 * serial driver, then keeps reading replies until a line flagged as last arrives or five polls in
 * a row bring no new line. HandleResult parses each batch of lines: it turns device errors into
 * exceptions or a false return, counts faulted stages, and sets Result from the final status. A
 * second fault aborts the run. The connection is closed in the finally block on every path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Driver;
using AN.Drivers.Variable.Internal.Enums;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class CalibrateCommand : BaseCommand<bool>
    {
        private readonly MeasurementType _measurementType;
        /// <summary>
        /// Counts reply lines with Status 0 at Stage 1; once it reaches 2, Execute throws instead
        /// of polling further.
        /// </summary>
        private int _amountOfFaults;
        /// <summary>
        /// Set by the first line flagged IsLast; it ends the polling loop and becomes the return
        /// value of Execute.
        /// </summary>
        private bool _retrievedAllData;
        /// <summary>
        /// Raw text of the last line handled, compared before and after each read to tell whether
        /// the instrument sent anything new.
        /// </summary>
        private string _lastResponse;

        public override bool HasMultilineResponse => false;

        // Command info
        public override string CommandDescription => "Command to calibrate";
        public override DriverCommand DriverCommand => DriverCommand.CalibrateDevice;

        public CalibrateCommand(IVariableConnection connection, MeasurementType measurementType) : base(connection)
        {
            _measurementType = measurementType;
        }

        public override bool Execute()
        {
            var start = DateTime.Now.Ticks;
            try
            {
                Open();
                var measurement = new MeasurementSendCommandData(_measurementType);
                // Counts consecutive polls without a new line, not the total number of polls; any
                // change resets it to 0.
                var retries = 0;
                var firstRun = true;

                do
                {
                    // The first time we execute the command, the next time we'll be executing a read.
                    var result = firstRun ? 
                        SerialJsonDeviceDriver.Instance.ExecuteCommand(measurement, true, HasMultilineResponse) : 
                        SerialJsonDeviceDriver.Instance.Read(DriverCommand.ToString(), HasMultilineResponse);
                    firstRun = false;

                    // Snapshot taken before HandleResult overwrites _lastResponse, so the
                    // comparison below sees whether this batch changed it.
                    var lastResponse = _lastResponse;
                    if (!HandleResult(result))
                    {
                        return false;
                    }

                    // A plain string comparison, so a line identical to the previous one counts as
                    // no new data. Five unchanged reads in a row end the loop with
                    // _retrievedAllData still false.
                    if (lastResponse == _lastResponse) // No new data
                    {
                        retries++;
                    }
                    else // We got new data, let's reset the retry count
                    {
                        retries = 0;
                    }

                    // Checked after each batch, so the error is raised as soon as a second Status
                    // 0 / Stage 1 line has been counted.
                    if (_amountOfFaults > 1)
                    {
                        throw new CommandException("The instrument has contact/motion issues", DriverCommand);
                    }

                    // Skips the sleep; the while condition is then false and the loop ends at
                    // once.
                    if (_retrievedAllData)
                    {
                        continue;
                    }
                    // A 200 ms pause between polls. Each poll also waits up to the read timeout
                    // for its first line.
                    Thread.Sleep(200);

                } while (!_retrievedAllData && retries < 5);

                if (!_retrievedAllData)
                {
                    Trace.TraceError($"Instrument is still busy after some time of trying for {measurement}.");
                }
                
                // The finally block logs the duration as well, so a normal return writes two
                // duration lines.
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - start).TotalSeconds} seconds");

                return _retrievedAllData;
            }
            catch (Exception e)
            {
                // Device errors from HandleResult reach the caller unchanged. Everything else is
                // wrapped in a new CommandException, including the contact/motion CommandException
                // thrown above.
                if(e is DeviceErrorException) // If the error is a device error we want to pass that up to the user.
                {
                    throw;
                }
                throw new CommandException("An exception occurred during the execution of the command.", DriverCommand, e);
            }
            finally
            {
                Close();
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - start).TotalSeconds} seconds");
            }
        }

        /// <returns>If the result is correct.</returns>
        private bool HandleResult(IEnumerable<string> result)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            foreach (var line in result)
            {
                // Every line is first parsed as error data; only a line with code NO_ERROR is then
                // parsed again as a measurement result.
                var error = BaseCommandData.DeserializeOneLine<ErrorCommandData>(line);
                if (error.Code != CALLABEXErrorCodes.NO_ERROR)
                {
                    // Code 275 makes HandleResult return false, so Execute returns false without
                    // throwing.
                    if ((int)error.Code == 275)
                    {
                        // 275 is handled as a regular error
                        ErrorMessage = "Calibration failed. Outside of Threshold.";
                        Trace.WriteLine("Calibration failed. Outside of Threshold.");
                        return false;
                    }
                    ErrorMessage = $"{error.Code} - {error.Message}";
                    Trace.TraceError($"Calibrate encountered an error: {error.Code} - {error.Message}");
                    // Execute rethrows this exception unwrapped, and Close still runs in its
                    // finally block.
                    throw new DeviceErrorException(error.Title, error.Message, error.Code);
                }

                var results = BaseCommandData.DeserializeOneLine<MeasurementResultCommandData>(line);

                if (results.Status == 0 && results.Stage == 1)
                {
                    _amountOfFaults++;
                }
                 
                if (results.IsLast)
                {
                    _retrievedAllData = true;
                    // Any status other than 1 on the last line yields false.
                    Result = results.Status == 1;
                }

                // Updated for each line, so only the final line of a batch takes part in the
                // change check in Execute.
                _lastResponse = line;
            }

            return true;
        }
    }
}
