using AN.Drivers.SelveRa.Commands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AN.Drivers.SelveRa
{
    /// <summary>
    /// SelveRa DC200 implementation
    /// </summary>
    public sealed class DriverDC200 : BaseDriver
    {
        private const string Model = "200";
        protected override string DeviceModel => Model;

        /// <summary>
        /// The 2 given as SyncTimeout is set only for this model.
        /// </summary>
        protected override SelveRaPortSettings PortSettingsUsb { get; set; } = new SelveRaPortSettingsUSB { ReadTimeout = 20, SyncTimeout = 2 };
        /// <summary>
        /// The serial property also gets a SelveRaPortSettingsUSB object, not
        /// SelveRaPortSettingsSerial, so both transports share USB-type settings.
        /// </summary>
        protected override SelveRaPortSettings PortSettingsSerial { get; set; } = new SelveRaPortSettingsUSB { ReadTimeout = 20, SyncTimeout = 2 };

        public DriverDC200(string dataPath = null, SelveRaPortSettings portSettings = null) : base(dataPath, portSettings)
        {
            Trace.TraceInformation($"Initialized port settings and data path for {DeviceModel}.");
        }

        /// <summary>
        /// Only forwards to the base scan; kept as an override point.
        /// </summary>
        public override IEnumerable<SelveRaConnection> GetInstruments(bool rescan = false)
        {
            return base.GetInstruments(rescan);
        }

        public override IEnumerable<SelveRaConnection> GetInstrumentByPort(ushort portNumber, bool rescan = false)
        {
            return base.GetInstrumentByPort(portNumber, rescan);
        }

        /// <summary>
        /// Sets the calibration led green or red
        /// </summary>
        /// <param name="calibration">The color of the led</param>
        /// <returns>TRUE, if the result is correct</returns>
        /// <exception cref="SelveRaException">No connection with instrument.</exception>
        public bool SetCalibrationLED(DC200CalibrationLED calibration)
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // Controls the calibration LED directly; CalibrateWhite also sets it after each
            // calibration.
            var command = new SetCalibrationLEDCommand(CurrentConnection, calibration, 50);
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                InvokeCommandExecutionFailed(ex);
            }
            InvokeCommandExecutionFinished();

            return command.Result;
        }

        /// <summary>
        /// Sets the service led attached to the port 1.
        /// </summary>
        /// <param name="service">The service led.</param>
        /// <returns>TRUE, if the result is correct</returns>
        /// <exception cref="SelveRaException">No connection with instrument.</exception>
        public bool SetServiceLED(DC200ServiceLED service)
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // The service LED is the one on port 1 of the instrument.
            var command = new SetServiceLEDCommand(CurrentConnection, service, 50);
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                InvokeCommandExecutionFailed(ex);
            }
            InvokeCommandExecutionFinished();

            return command.Result;
        }

        /// <summary>
        /// Extracts the white reference factors in reflection mode and saves the emulated white tile measurement on
        /// the instrument EEPROM for further use either in the transmission calibration sequence, or to serve as a new calibration
        /// reference for the ZRC command.
        /// </summary>
        /// <param name="specularComponent">The specular component.</param>
        /// <exception cref="SelveRaException">No connection with instrument.</exception>
        public SelveRaMeasurement ExtractWhiteReference(SpecularComponent specularComponent)
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // Writes the emulated white tile measurement to the instrument EEPROM.
            var command = new ExtractWhiteReferenceCommand(CurrentConnection, specularComponent, 50);
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                InvokeCommandExecutionFailed(ex);
            }
            InvokeCommandExecutionFinished();

            return command.Result;
        }

        /// <summary>
        /// Sets the calibration LED from the calibration result, even when that result is false.
        /// </summary>
        public override bool CalibrateWhite(SpecularComponent specularComponent)
        {
            var result = base.CalibrateWhite(specularComponent);
            var cdl = result ? DC200CalibrationLED.Green : DC200CalibrationLED.Red;

            // Does not check CurrentConnection; a null connection reaches the command constructor.
            var command = new SetCalibrationLEDCommand(CurrentConnection, cdl, 50);
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                InvokeCommandExecutionFailed(ex);
            }
            InvokeCommandExecutionFinished();

            // Returns the calibration result, not the LED command's result.
            return result;
        }
    }
}
