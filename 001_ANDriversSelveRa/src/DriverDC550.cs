using AN.Drivers.SelveRa.Commands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using System;
using System.Diagnostics;

namespace AN.Drivers.SelveRa
{

    /// <summary>
    /// SelveRa 550 implementation
    /// </summary>
    public sealed class DriverDC550 : BaseDriver
    {
        /// <summary>
        /// Model number this driver reports as DeviceModel in the setup information built for each
        /// instrument found.
        /// </summary>
        private const string Model = "550";
        protected override string DeviceModel => Model;
        /// <summary>
        /// Command sent to each port during scanning; the trailing space is part of the string and
        /// is sent as is.
        /// </summary>
        protected override string ScanCommand => "ZTY ";

        /// <summary>
        /// 115200 baud with a 200 ms read timeout, ten times the 20 ms used by the DC800 at the
        /// same baud rate.
        /// </summary>
        protected override SelveRaPortSettings PortSettingsSerial { get; set; } = new SelveRaPortSettingsSerial { BaudRate = 115200, ReadTimeout = 200 };
        protected override SelveRaPortSettings PortSettingsUsb { get; set; } = new SelveRaPortSettingsUSB { BaudRate = 115200, ReadTimeout = 200 };

        /// <summary>
        /// Constructor (With user settins and include data path)
        /// </summary>
        /// <param name="dataPath">The data path (Include Instrument setting csv files)</param>
        /// <param name="portSettings">The communication port Settings</param>
        public DriverDC550(string dataPath = null, SelveRaPortSettings portSettings = null) : base(dataPath, portSettings)
        {
            Trace.TraceInformation($"Initialized port settings and data path for {DeviceModel}.");
        }

        /// <summary>
        /// Builds the setup information from the raw scan reply; firmware version and instrument
        /// status come from the parsed SelveraStatus, the serial number from the extended status.
        /// </summary>
        protected override SelveRaSetupInformation GetConnectedInstrumentInfo(string result, SelveRaPortSettings portSettings)
        {
            var status = SelveRaStatusExtendedFactory.GetStatusExtended(result);
            Trace.TraceInformation($"DC550:\r\n{status}");

            return new SelveRaSetupInformation
            {
                DeviceModel = DeviceModel,
                DeviceName = "Selvera",
                FirmwareVersion = status.SelveraStatus.FirmwareVersion,
                SerialNumber = status.SerialNumber,
                InstrumentStatus = status.SelveraStatus,
                PortSettings = portSettings
            };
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

            // The 50 passed here is used by every command in these drivers; keep it in step if it
            // changes.
            var command = new ExtractWhiteReferenceCommand(CurrentConnection, specularComponent, 50);
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                // A failure is reported through the failed event and not rethrown, so the caller
                // still gets command.Result and the finished event still fires.
                command.Execute();
            }
            catch (Exception ex)
            {
                InvokeCommandExecutionFailed(ex);
            }
            InvokeCommandExecutionFinished();

            // Returned even when Execute threw, so it may hold whatever the command held before it
            // failed.
            return command.Result;
        }

        /// <summary>
        /// Gets the instrument status extended.
        /// </summary>
        /// <returns>The information about the instrument</returns>
        /// <exception cref="SelveRaException">No connection with instrument.</exception>
        public ISelveRaStatusExtended GetInstrumentStatusExtended()
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // Same Started, Failed, Finished sequence as the other commands; a throw in Execute
            // never reaches the caller.
            var command = new GetInstrumentStatusExtendedCommand(CurrentConnection, 50);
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
    }
}
