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
    /// SelveRa SF600 implementation
    /// </summary>
    public sealed class DriverSF600 : BaseDriver
    {
        private const string Model = "600";
        protected override string DeviceModel => Model;

        /// <summary>
        /// Only the read timeout (20 ms) is set; every other port setting keeps the class default.
        /// </summary>
        protected override SelveRaPortSettings PortSettingsSerial { get; set; } = new SelveRaPortSettingsSerial { ReadTimeout = 20 };
        protected override SelveRaPortSettings PortSettingsUsb { get; set; } = new SelveRaPortSettingsUSB { ReadTimeout = 20 };

        public DriverSF600(string dataPath = null, SelveRaPortSettings portSettings = null) : base(dataPath, portSettings)
        {
            Trace.TraceInformation($"Initialized port settings and data path for {DeviceModel}.");
        }

        /// <summary>
        /// Only calls the base; the device model filtering happens there, unlike DriverDF110, which
        /// filters by model itself.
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

            // Works only while a connection is open; without one the check above throws before
            // anything is sent.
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

            var command = new SetServiceLEDCommand(CurrentConnection, service, 50);
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                // Exceptions are reported through InvokeCommandExecutionFailed, so the returned
                // bool does not show whether the command threw.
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

            // Stores a white measurement on the instrument EEPROM, which ZRC can later use as a
            // calibration reference.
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
        /// Unlike the public LED setters, this has no connection check of its own before sending
        /// the LED command.
        /// </summary>
        public override bool CalibrateWhite(SpecularComponent specularComponent)
        {
            var result = base.CalibrateWhite(specularComponent);
            // Green after a successful white calibration, red after a failed one, so the LED
            // always shows the latest outcome.
            var cdl = result ? DC200CalibrationLED.Green : DC200CalibrationLED.Red;

            // Sent after the calibration has finished; an error here goes only to the failed event
            // and leaves the returned calibration result unchanged.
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

            return result;
        }
    }
}
