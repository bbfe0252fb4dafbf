/*
 * Takes one spectral measurement and corrects it against stored reference and calibration
 * measurements. The constructor checks that the requested range and specular component match both
 * stored measurements. Execute then sends a specular-port command followed by a measurement
 * command. The first 20 characters of each reply are decoded into a status and checked. Only the
 * measurement reply is then parsed, scaled point by point and stored in Result.
 */
using System;
using System.Collections.Generic;
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    ///   Driver Command: Take measurement.
    /// </summary>
    public class TakeMeasurementSpectroCommand : ChainedCommand<int>, ICommandWithResult<SelveRaMeasurement>
    {
        readonly SpecularComponent _specularComponent;
        readonly SelveRaRange _range;
        readonly int _nrFlashes;
        readonly SelveRaMeasurement _referenceMeasurement;
        readonly SelveRaMeasurement _calibrationMeasurement;

        public TakeMeasurementSpectroCommand(SelveRaConnection connection,
                                             int nrFlashes,
                                             SelveRaRange range,
                                             SpecularComponent specularComponent,
                                             SelveRaMeasurement referenceMeasurement,
                                             SelveRaMeasurement calibrationMeasurement)
            : base(connection)
        {
            _range = range;
            _nrFlashes = nrFlashes;
            _specularComponent = specularComponent;
            _referenceMeasurement = referenceMeasurement;
            _calibrationMeasurement = calibrationMeasurement;

            // These checks dereference both stored measurements, so neither may be null. A
            // mismatch throws before anything is sent to the instrument.
            if ((_calibrationMeasurement.Range.Step != _referenceMeasurement.Range.Step)
                || (_calibrationMeasurement.Range.Width != _referenceMeasurement.Range.Width))
                throw new CommandException(DriverCommand.TakeMeasurementSpectro,
                                           "Range of CalibrationReflections and ReferenceReflections must be the same.");

            if (_calibrationMeasurement.SpecularComponent != _referenceMeasurement.SpecularComponent)
                throw new CommandException(DriverCommand.TakeMeasurementSpectro,
                                           "SpecularComponent of CalibrationReflections and ReferenceReflections must be the same.");

            // The requested range is compared with the calibration measurement. Together with the
            // check above, this makes all three agree on Step and Width.
            if ((range.Step != _calibrationMeasurement.Range.Step)
                || (range.Width != _calibrationMeasurement.Range.Width))
                throw new CommandException(DriverCommand.TakeMeasurementSpectro,
                                           "Range of Measurement and ReferenceReflections must be the same.");

            // The requested specular component must equal the calibration one, and therefore the
            // reference one too.
            if (_specularComponent != _calibrationMeasurement.SpecularComponent)
                throw new CommandException(DriverCommand.TakeMeasurementSpectro,
                                           "SpecularComponent of CalibrationReflections and ReferenceReflections must be the same.");
        }


        public override string CommandDescription
        {
            get { return "Will take spectro measurement on the device."; }
        }

        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.TakeMeasurementSpectro; }
        }

        /// <summary>
        /// Keys 1 and 2 tell SetResult which reply it is handling. With 3 flashes and a range
        /// Interval of 10, the second command reads "M3@R10".
        /// </summary>
        protected override IEnumerable<CommandObject<int>> GetCommandObjects()
        {
            //Set SpecPort to SCI or SCE
            var specComponent = ((_specularComponent == SpecularComponent.SCI) ? "I" : "E");
            yield return new CommandObject<int>(1, string.Format("G{0}  ", specComponent));

            //Take measurement with specified number of flashes at specified range
            yield return new CommandObject<int>(2, string.Format("M{0}@R{1}", _nrFlashes, _range.Interval));
        }

        protected override void SetResult(int key, string commandResult)
        {
            // Replies shorter than 20 characters cannot hold the status block and are rejected,
            // and Execute wraps this in a CommandException.
            if (string.IsNullOrEmpty(commandResult) || commandResult.Length < 20)
                throw new SelveRaException(string.Format("The resulting data of command <{0}> did not contained the expected data.", DriverCommand));

            var status = SelveRaStatusFactory.GetStatus(commandResult.Substring(0, 20));

            switch (key)
            {
                case 1:
                    // Spec port errors not listed here, such as Unknown, fall through and the step
                    // is accepted.
                    switch (status.SpecPortError)
                    {
                        case SpecPortErrorCode.NoError:
                            break;
                        case SpecPortErrorCode.PositionNotSupprted:
                            throw new SelveRaException("Selected specular condition not supported");
                        case SpecPortErrorCode.TimeOut:
                            throw new SelveRaException("Timeout occured during setting of specular.");
                    }
                    break;
                // The calibration flag is checked before the measurement code, so an uncalibrated
                // instrument reports that even if a measurement error is also set.
                case 2:
                    if (status.CalibrationError)
                        throw new SelveRaException("Instrument not calibrated.");
                    switch (status.MeasurementError)
                    {
                        case MeasurementErrorCode.NoError:
                            break;
                        case MeasurementErrorCode.OutOfRangeReadings:
                            throw new SelveRaException("Data between multiple readings is out of range.");
                        case MeasurementErrorCode.EnergyToLow:
                            throw new SelveRaException("Reference energy of instrument is too low.");
                        default:
                            throw new SelveRaException("Measurement error has occured.");
                    }

                    // The whole reply, status block included, is handed to the parser.
                    ParseAndCorrect(commandResult);
                    break;
            }
        }

        private void ParseAndCorrect(string result)
        {
            var sample = new SelveRaMeasurement(_range, _specularComponent, result, DateTime.Now);
            var sampleData = sample.Data;
            var calData = _calibrationMeasurement.Data;
            var refData = _referenceMeasurement.Data;
            var correctedData = new double[sampleData.Length];

            // The loop follows the sample's length, so the reference and calibration arrays must
            // have at least as many points.
            for (var i = 0; i < sampleData.Length; i++)
            {
                // Each point is scaled by reference over calibration: for reference 90,
                // calibration 100 and sample 50, the corrected value is 45. A zero calibration
                // point yields infinity or NaN rather than an exception.
                correctedData[i] = (refData[i] / calData[i]) * sampleData[i];
                System.Diagnostics.Trace.TraceInformation(string.Format("correctedData[{0}]: {1}, referenceData[{2}]: {3}, calibrationData[{4}]: {5}", i, correctedData[i], i, refData[i], i, calData[i]));
            }

            // Result is assigned only here, so a failed measurement step leaves it unchanged.
            Result = new SelveRaMeasurement(_range, _specularComponent, correctedData, DateTime.Now);
        }

        /// <summary>
        ///   The result of the command.
        /// </summary>
        public SelveRaMeasurement Result { get; private set; }
    }
}
