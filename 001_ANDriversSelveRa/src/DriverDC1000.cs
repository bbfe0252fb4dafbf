using System;
using System.Diagnostics;
using AN.Drivers.SelveRa.Commands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa
{
    /// <summary>
    /// Represents a SelveRa DC1000 driver instance.
    /// </summary>
    public sealed class DriverDC1000:BaseDriver
    {
        /// <summary>The Instrument Model number</summary>
        public const string Model = "1000";
        /// <inheritdoc />
        protected override string DeviceModel => Model;

        /// <inheritdoc />
        protected override string ScanCommand => "ZTY  ";

        /// <summary>
        /// Gets or sets port settings for serial port instruments
        /// Override values if needed, or just take what is here for serial ports.
        /// </summary>
        /// <value>
        /// Serial port settings.
        /// </value>
        protected override SelveRaPortSettings PortSettingsSerial { get; set; } = new SelveRaPortSettingsSerial
        {
            BaudRate = 115200,
            ReadTimeout = 20,
            SyncTimeout = 0
        };

        /// <summary>
        /// Gets or sets port settings for USB port instruments
        /// Override values if needed, or just take what is here for USB ports.
        /// </summary>
        /// <value>
        /// USB port settings.
        /// </value>
        protected override SelveRaPortSettings PortSettingsUsb { get; set; } = new SelveRaPortSettingsUSB
        {
            BaudRate = 115200,
            ReadTimeout = 20,
            SyncTimeout = 0
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverDC1000"/> class.
        /// Constructor for use with UI and other situations where required <see cref="BaseDriver.DataPath"/> is not known (or not important) when driver is initialized.
        /// <returns>New instance of <see cref="DriverDC1000"/>.</returns>
        /// </summary>
        public DriverDC1000(string? dataPath = null, SelveRaPortSettings? portSettings = null) : base(dataPath, portSettings)
        {
            Trace.TraceInformation("Initialized port settings and data path for " + DeviceModel + ".");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverDC1000"/> class.
        /// Constructor for use when connection to instrument is already known and connection established e.g. when another application has enumerated/selected instrument.
        /// <returns>New instance of <see cref="DriverDC1000"/>.</returns>
        /// </summary>
        public DriverDC1000(SelveRaConnection connection) : base(connection)
        {
            Trace.TraceInformation("Initialized with connection for '" + connection?.InstrumentSetupInformation?.DeviceName + "' and " + DeviceModel + ".");
        }

        /// <inheritdoc />
        protected override SelveRaSetupInformation? GetConnectedInstrumentInfo(string result, string capabilities, SelveRaPortSettings portSettings)
        {
            // The same status factory as for calibration status parses the scan response; only an
            // extended status carries a model number and a serial number.
            var status = SelveRaStatusFactory.CreateStatus(result);

            Trace.TraceInformation($"DC1000:\r\n{status}");

            // A non-extended status cannot be checked for its model, so it is accepted as this
            // model.
            if (status is SelveRaStatusExtended statusExtended && !statusExtended.ModelNumber.Contains(Model,StringComparison.OrdinalIgnoreCase))
            {
                Trace.TraceWarning("Model from instrument: " + statusExtended.ModelNumber.Trim() + " does not contain expected: " + DeviceModel.Trim() + ", so it's not a DC1000!" );
                return null; 
            }

            // SerialNumber is null for a non-extended status, and AddSelveRaConnection then
            // rejects that device.
            return new SelveRaSetupInformation
            {
                DeviceModel = DeviceModel,
                DeviceName = "Selvera",
                FirmwareVersion = status.FirmwareVersion,
                SerialNumber = (status as SelveRaStatusExtended)?.SerialNumber,
                InstrumentStatus = status,
                PortSettings = portSettings,
                InstrumentCapabilities = new SelveRaCapabilities(capabilities),
                ExtendedSupport = true
            };
        }

        /// <inheritdoc />
        protected override void AddSelveRaConnection(SerialPortInfo portInfo)
        {
            var inst = TryGetInstrument(portInfo);
            // Devices with no serial number, or one containing "----", are skipped and no
            // connection is created for them.
            if (string.IsNullOrEmpty(inst?.SerialNumber) || inst.SerialNumber.Contains("----"))
            {
                return;
            }

            CreateConnection(inst);
        }

        /// <summary>
        /// Extract a new white reference.
        /// </summary>
        /// <returns>Returns the measurement.</returns>
        /// <param name="specularComponent">The specular component.</param>
        /// <exception cref="SelveRaException">Throws if no connection with instrument.</exception>
        public SelveRaMeasurement? ExtractWhiteReference(SpecularComponent specularComponent)
        {
            // A connection must already exist; this is the only exception the method raises to its
            // caller.
            if (CurrentConnection == null)
            {
                throw new SelveRaException("No connection with instrument.");
            }
            var action = new ExtractWhiteReferenceCommand(CurrentConnection, specularComponent);
            InvokeCommandExecutionStarted(action.DriverCommand);
            try
            {
                // Execution errors are reported through the failure event instead of being thrown;
                // the finished event still fires, and the result may be null.
                action.Execute();
            }
            catch (Exception ex)
            {
                InvokeCommandExecutionFailed(ex);
            }
            InvokeCommandExecutionFinished();
            return action.Result;
        }
    }
}
