using AN.Drivers.SelveRa.Commands;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using System;
using System.Diagnostics;

namespace AN.Drivers.SelveRa
{

    /// <summary>
    /// SelveRa DC800 implementation
    /// </summary>
    public sealed class DriverDC800 : BaseDriver
    {
        private const string Model = "800";
        protected override string DeviceModel => Model;
        /// <summary>
        /// Same scan command as the DC550, including the trailing space.
        /// </summary>
        protected override string ScanCommand => "ZTY ";

        /// <summary>
        /// 115200 baud with a 20 ms read timeout; the DC550 uses the same baud rate with a 200 ms
        /// timeout.
        /// </summary>
        protected override SelveRaPortSettings PortSettingsSerial { get; set; } = new SelveRaPortSettingsSerial { BaudRate = 115200, ReadTimeout = 20 };
        protected override SelveRaPortSettings PortSettingsUsb { get; set; } = new SelveRaPortSettingsUSB { BaudRate = 115200, ReadTimeout = 20 };

        /// <summary>
        /// Constructor (With user settins and include data path)
        /// </summary>
        /// <param name="dataPath">The data path (Include Instrument setting csv files)</param>
        /// <param name="portSettings">The communication port Settings</param>
        public DriverDC800(string dataPath = null, SelveRaPortSettings portSettings = null) : base(dataPath, portSettings)
        {
            Trace.TraceInformation($"Initialized port settings and data path for {DeviceModel}.");
        }

        /// <summary>
        /// Builds the setup information from the parsed extended status, as the DC550 does; only
        /// the trace label differs.
        /// </summary>
        protected override SelveRaSetupInformation GetConnectedInstrumentInfo(string result, SelveRaPortSettings portSettings)
        {
            var status = SelveRaStatusExtendedFactory.GetStatusExtended(result);
            Trace.TraceInformation($"DC800:\r\n{status}");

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

            // If Execute throws, the failure goes to the failed event and the finished event still
            // fires before Result is returned.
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
        /// Gets the instrument status extended.
        /// </summary>
        /// <returns>The information about the instrument</returns>
        /// <exception cref="SelveRaException">No connection with instrument.</exception>
        public ISelveRaStatusExtended GetInstrumentStatusExtended()
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // Fails before sending anything when CurrentConnection is null.
            var command = new GetInstrumentStatusExtendedCommand(CurrentConnection, 50);
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                // Swallowed after being reported; callers must listen for the failed event to see
                // errors.
                InvokeCommandExecutionFailed(ex);
            }
            InvokeCommandExecutionFinished();

            return command.Result;
        }
    }
}
