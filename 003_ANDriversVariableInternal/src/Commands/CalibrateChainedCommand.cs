/*
 * Runs a calibration as two keyed steps, "first" and then "repeat", each a CalibrateCommand on the
 * same connection. The white or green field measurement types are chosen once, at construction.
 * Commands() supplies the steps in that order, and CommandResult turns each finished step into a
 * bool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Enums;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class CalibrateChainedCommand : ChainedCommand<bool>
    {
        private const string _firstCalibration = "first";
        private const string _repeatCalibration = "repeat";

        /// <summary>
        /// Chosen once in the constructor and applied to both steps, so a single chain never mixes
        /// white and green measurements.
        /// </summary>
        private readonly bool _isWhiteCalibration;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to calibrate";
        public override DriverCommand DriverCommand => DriverCommand.CalibrateDevice;

        public CalibrateChainedCommand(IVariableConnection connection, bool isWhiteCalibration) : base(connection)
        {
            _isWhiteCalibration = isWhiteCalibration;
        }
        
        protected override IEnumerable<KeyValuePair<string, ICommand>> Commands()
        {
            // List order gives the run order: the first measurement, then the repeat. The keys
            // appear only in the failure trace in CommandResult.
            return new List<KeyValuePair<string, ICommand>>
            {
                new KeyValuePair<string, ICommand>(_firstCalibration, new CalibrateCommand(InstrumentConnection,
                    _isWhiteCalibration ? MeasurementType.FieldWhiteFirst : MeasurementType.FieldGreenFirst)),
                new KeyValuePair<string, ICommand>(_repeatCalibration, new CalibrateCommand(InstrumentConnection,
                    _isWhiteCalibration ? MeasurementType.FieldWhiteRepeat : MeasurementType.FieldGreenRepeat))
            };
        }

        protected override bool CommandResult(string key, ICommand command)
        {
            var calibrate = command as CalibrateCommand;
            if (calibrate == null)
            {
                throw new InvalidOperationException("CalibrateChainedCommand received something other than a CalibrateCommand.");
            }
            // Copied from each handled step, so the chain holds the error message of the most
            // recent step, even when that step succeeded.
            ErrorMessage = command.ErrorMessage;
            if (!calibrate.Result)
            {
                Trace.TraceError($"Calibrate {(_isWhiteCalibration ? "white" : "green")} {key} failed.");
            }

            // Passes the step's own outcome straight through; a false from a 275 threshold failure
            // is reported here and not thrown.
            return calibrate.Result;
        }
    }
}
