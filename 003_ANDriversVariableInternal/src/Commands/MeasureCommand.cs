/*
 * Starts a measurement on the device and polls its progress replies until one is marked last,
 * returning whether that happened. Execute sends the measure request once and afterwards only
 * reads, sleeping 200 ms between polls. HandleResult inspects each reply line, counts fault
 * replies and records the latest raw line. Execute compares that line with the previous one to
 * detect replies that no longer change, and gives up after five unchanged polls in a row. A second
 * fault reply aborts with a CommandException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;
using AN.Drivers.Variable.Interfaces.Extensions;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Driver;
using AN.Drivers.Variable.Internal.Enums;

namespace AN.Drivers.Variable.Internal.Commands
{
    /// <summary>
    ///     Gets the result from the MEASURE command class.
    /// </summary>
    internal class MeasureCommand : BaseCommand<bool>
    {
        /// <summary>
        ///     The type of measurement to perform.
        /// </summary>
        private readonly MeasurementType _measurementType;

        /// <summary>
        /// Passed together with the measurement type to MeasurementSendCommandData; defaults to 0.
        /// </summary>
        private readonly int _id;

        /// <summary>
        /// Counts replies with Status 0 and Stage 1; it is not reset in Execute, so it carries
        /// across executions of the same instance.
        /// </summary>
        private int _amountOfFaults;

        private bool _retrievedAllData;

        /// <summary>
        /// Raw text of the latest reply line, which Execute uses to tell whether the device's reply
        /// has changed.
        /// </summary>
        private string _lastResponse;

        /// <summary>
        ///     Gets a value indicating whether there is a multi-line response expected.
        /// </summary>
        public override bool HasMultilineResponse => false;

        /// <summary>
        ///     Gets the command description.
        /// </summary>
        public override string CommandDescription => "Command to measure.";

        /// <summary>
        ///     Gets the connection type.
        /// </summary>
        public override DriverCommand DriverCommand => DriverCommand.Measure;

        /// <summary>
        ///     Initializes a new instance of the Measure command class.
        /// </summary>
#pragma warning disable CS1572 // XML comment has a param tag, but there is no parameter by that name
        /// <param name="connection">The connection to execute on.</param>
#pragma warning restore CS1572 // XML comment has a param tag, but there is no parameter by that name
        public MeasureCommand(IVariableConnection connection, MeasurementType measurementType, int id = 0) : base(connection)
        {
            _measurementType = measurementType;
            _id = id;
        }

        /// <summary>
        ///     Executes the command.
        /// </summary>
        /// <returns>The result.</returns>
        public override bool Execute()
        {
            var sw = DateTime.Now.Ticks;

            try
            {
                Open();
                var data = new MeasurementSendCommandData(_measurementType, _id);

                var index = 0;
                var flag = true;
                do
                {
                    // Only the first pass sends the request; later passes read further replies
                    // without sending anything.
                    var jsonResponse = flag ? SerialJsonDeviceDriver.Instance.ExecuteCommand(data, true, HasMultilineResponse) : SerialJsonDeviceDriver.Instance.Read(DriverCommand.ToString(), HasMultilineResponse);
                    flag = false;
                    var id = _lastResponse;
                    HandleResult(jsonResponse);

                    // Strings compare by content, so an identical reply, or a pass that read no
                    // lines, counts as unchanged; for example replies A, A, A, A, A, A reach index
                    // 5 on the sixth pass and end the loop.
                    if (id == _lastResponse)
                    {
                        index++;
                    }
                    else
                    {
                        index = 0;
                    }

                    // One fault reply is tolerated; the second throws, and that exception then
                    // goes through the catch below.
                    if (_amountOfFaults > 1) { throw new CommandException("The instrument has contact/motion issues", DriverCommand); }

                    if (!_retrievedAllData) { Thread.Sleep(200); }

                }
                while (!_retrievedAllData && index < 5);
                if (!_retrievedAllData)
                {
                    Trace.TraceError($"Instrument is still busy after some time of trying for {data}.");
                }

                // false here means the loop stopped on unchanged replies, not on an error.
                Result = _retrievedAllData ;
                Trace.WriteLine($"Command execution took: {new TimeSpan(DateTime.Now.Ticks - sw).TotalSeconds} seconds");
                return _retrievedAllData;
            }
            catch (Exception e)
            {
                // A DeviceErrorException passes through unchanged; anything else is wrapped in a
                // CommandException for DriverCommand.Measure.
                if (e is DeviceErrorException) { throw; }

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
                var data = BaseCommandData.DeserializeOneLine<MeasurementResultCommandData>(item);

                if (data.Status == 0 && data.Stage == 1) 
                {
                    _amountOfFaults++;
                }

                // The flag is only ever set, so lines after the last one in the same reply still
                // update the fault count and _lastResponse.
                if (data.IsLast) 
                {
                    _retrievedAllData = true;
                }

                _lastResponse = item;
            }
        }
    }
}
