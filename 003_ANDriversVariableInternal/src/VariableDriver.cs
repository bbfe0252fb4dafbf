/*
 * Implements the driver interface over serial-connected instruments. Discovery probes ports with a
 * device info command and caches the connections that answer; Connect only selects one of them.
 * Each public operation then builds a command for the selected connection and passes it to Run,
 * which brackets it with the Started, Failed and Finished events and turns failures into false,
 * null or default results when a Failed handler is subscribed, otherwise letting the exception
 * reach the caller. Compound operations chain several Run calls, for example Measure checks
 * calibration, measures and then downloads. The Last properties keep the most recent status,
 * calibration, settings and statistics reads, and Status reuses LastStatus to label downloaded
 * measurements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.EventArgs;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Internal.Commands;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Driver;
using AN.Drivers.Variable.Internal.Info;
using AN.Drivers.Variable.Internal.Validators;
using AN.Serialization.Instruments.Variable;

namespace AN.Drivers.Variable.Internal
{
    /// <summary>
    /// The CALLABEX driver: every member runs its command on the current connection and reports it
    /// through the command execution events.
    /// </summary>
    public sealed class VariableDriver : IVariableBaseDriver
    {
        /// <summary>
        /// Static, so every driver instance shares one lock around scans of the shared serial driver.
        /// </summary>
        private static readonly object SyncObject = new object();

        /// <summary>
        /// Set by InvokeCommandExecutionStarted and cleared by Failed or Finished, so it names a
        /// command only between those events. Being one instance field, it holds a single active
        /// command per driver.
        /// </summary>
        private DriverCommand? _activeCommand;
        /// <summary>
        /// Null until Connect and again after Disconnect; the Connection property throws while it
        /// is null.
        /// </summary>
        private IVariableConnection _currentConnection;
        /// <summary>
        /// Backing field that lets the setter start or stop the monitor only on a real change.
        /// </summary>
        private bool _enableInstrumentAutoDetection;

        /// <summary>
        /// Without settings, USB port settings are used. They act as a template that AddConnection
        /// clones for each probed port.
        /// </summary>
        public VariableDriver(IVariablePortSettings portSettings = null)
        {
            PortSettingsUsb = portSettings ?? new VariablePortSettingsUSB();
        }

        #region Properties

        private IVariablePortSettings PortSettingsUsb { get; }

        /// <summary>
        /// Connection cache filled by GetInstruments and GetInstrument. It is null before the first
        /// scan and after Dispose.
        /// </summary>
        private List<IVariableConnection> Connections { get; set; }

        /// <summary>
        /// Each Get method overwrites its property, setting it to null when the command fails.
        /// </summary>
        public IVariableInstrumentStatus LastStatus { get; private set; }
        public IVariableCalibrationStatus LastCalibrationStatus { get; private set; }
        public IVariableDeviceSettings LastDeviceSettings { get; private set; }
        public IVariableDeviceStatistics LastDeviceStatistics { get; private set; }

        public IVariableConnection CurrentConnection => _currentConnection;

        /// <summary>
        /// Starts or stops the port monitor; port changes are passed on through ConnectionChanged.
        /// </summary>
        public bool EnableInstrumentAutoDetection
        {
            get => _enableInstrumentAutoDetection;
            set
            {
                // Setting the same value again does nothing, so this setter never starts the
                // service twice or stops it when it is not running.
                if (value == _enableInstrumentAutoDetection) return;
                if (value)
                {
                    SerialPortMonitorService.Instance.StartService();
                    // The scanner relays the monitor's changes with a fresh port list once it exists.
                    PortScanner.Instance.ScanAll();
                    PortScanner.PortsChanged += OnPortsChanged;
                }
                else
                {
                    // Unsubscribes before stopping the service, the reverse of the enabling
                    // branch.
                    PortScanner.PortsChanged -= OnPortsChanged;
                    SerialPortMonitorService.Instance.StopService();
                }
                // The flag is stored only after the service calls return, so if StartService
                // throws it stays false.
                _enableInstrumentAutoDetection = value;
            }
        }

        #endregion

        #region Instruments and connection

        /// <summary>
        /// Only wraps the setup information; no port is opened or probed here.
        /// </summary>
        public IVariableConnection CreateConnection(ISetupInformation setupInfo)
        {
            Trace.TraceInformation($"Creating connection for {setupInfo}.");
            return new VariableConnection(setupInfo);
        }

        public IEnumerable<IVariableConnection> GetInstruments(bool rescan = false)
        {
            return GetInstruments(rescan, EnableInstrumentAutoDetection, null);
        }

        public IEnumerable<IVariableConnection> GetInstruments(bool rescan, bool enableAutoDetection, string portNameFilter)
        {
            // Every call applies the auto-detection setting. The one-argument overload passes the
            // current value, so only this overload can switch it.
            EnableInstrumentAutoDetection = enableAutoDetection;
            // The cache is used only when rescan is false and it holds at least one connection.
            if (!rescan && Connections != null && Connections.Count > 0) return Connections;

            // The static lock serializes scans across all driver instances. The cache is replaced
            // inside it, so a rescan starts from an empty list.
            lock (SyncObject)
            {
                Connections = new List<IVariableConnection>();
                PortScanner.Instance.ScanAll();

                // ToList takes a snapshot of the port list before probing. The filter is a
                // case-sensitive substring match on the port name: for example, "USB" keeps
                // "ttyUSB0" but not "ttyACM0", and a null or empty filter keeps every port.
                foreach (var port in PortScanner.Instance.SerialPorts
                             .Where(p => string.IsNullOrEmpty(portNameFilter) || (p.Name?.Contains(portNameFilter) ?? false)).ToList())
                {
                    // Ports that fail the probe add nothing, so the returned list can be empty.
                    AddConnection(port);
                }
            }

            // Returned outside the lock. A later scan assigns a new list, so earlier callers keep
            // the old one.
            return Connections;
        }

        /// <summary>
        /// Uses the cache unless rescan is set. On a miss or a rescan, the cached entry for that
        /// port number is dropped and only that port is probed. The method returns null when the
        /// scanner finds no port or the probe fails, and the old entry then stays removed.
        /// </summary>
        public IVariableConnection GetInstrument(ushort portNumber, bool rescan = false)
        {
            if (!rescan && Connections != null)
            {
                var known = Connections.FirstOrDefault(c => c.PortSettings.PortNumber == portNumber);
                if (known != null) return known;
            }

            lock (SyncObject)
            {
                // Creates the cache when no scan has run yet.
                Connections ??= new List<IVariableConnection>();
                Connections.RemoveAll(c => c.PortSettings.PortNumber == portNumber);
                var port = PortScanner.Instance.ScanByPortNumber(portNumber);
                return port == null ? null : AddConnection(port);
            }
        }

        /// <summary>
        /// A port that does not answer as a CALLABEX is logged and skipped.
        /// </summary>
        private IVariableConnection AddConnection(SerialPortInfo port)
        {
            // Any exception, including one from the probe command, is logged and turned into null,
            // so one bad port cannot stop a scan loop.
            try
            {
                // The probe and the final connection share one clone of the template, so the
                // template itself never gets a port number.
                var portSettings = PortSettingsUsb.Clone();
                portSettings.UpdatePort(port.PortNumber, port.Name);
                var command = new GetDeviceInfoCommand(new VariableConnection(new SetupInformation { PortSettings = portSettings }));
                // A probe that does not succeed returns null without adding anything.
                if (!command.Execute()) return null;

                var info = command.Result;
                // The model name depends on IsCallabexLite, and the firmware text joins main and
                // sub; for example, "2" and "7" give "2:7".
                var connection = CreateConnection(new SetupInformation
                {
                    Manufacturer = "Variable",
                    DeviceModel = info.IsCallabexLite ? "CALLABEX Lite" : "CALLABEX",
                    ModelNumber = info.ModelNumber,
                    DeviceFullModelName = info.DeviceFullModelName,
                    SerialNumber = info.SerialNumber,
                    FirmwareVersion = Utils.FirmwareStringFromMainSub(info.FirmwareMain, info.FirmwareSub),
                    PortSettings = portSettings
                });
                // Added only after a successful probe.
                Connections.Add(connection);
                Trace.TraceInformation($"Added connection: {connection}");
                return connection;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Error in adding connection on port {port.Name}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Only stores the connection; each command opens and closes the port itself.
        /// </summary>
        public void Connect(IVariableConnection connection)
        {
            _currentConnection = connection;
        }

        public void Disconnect(IVariableConnection connection = null)
        {
            // Any other non-null connection leaves the current one selected; null always clears
            // it.
            if (connection == null || connection == _currentConnection) _currentConnection = null;
        }

        public bool IsConnected()
        {
            // Only reports that a connection is selected. No port or device is checked.
            return _currentConnection != null;
        }

        public bool IsCalibrated()
        {
            // Each call runs a fresh calibration info command. A failed command gives null here
            // only when a Failed handler swallowed the error, and that becomes a
            // VariableException.
            var calibrationStatus = GetCalibrationStatus();
            if (calibrationStatus == null) throw new VariableException("Calibration status cannot be retrieved.");
            return calibrationStatus.IsCalibrated();
        }

        /// <summary>
        /// The command members read this while building their command, so calling one before
        /// Connect throws CommunicationException before any event is raised.
        /// </summary>
        private IVariableConnection Connection =>
            _currentConnection ?? throw new CommunicationException("No instrument was connected, use Connect() command to initialize instrument.");

        /// <summary>
        /// Runs a device info command only when no status has been read or the last read failed.
        /// That command raises its own event sequence before the command that needed the status.
        /// </summary>
        private IVariableInstrumentStatus Status => LastStatus ?? GetInstrumentStatus();

        #endregion

        #region Events

        public event InstrumentConnectionHandler CommandExecutionStarted;
        public event InstrumentConnectionHandler CommandExecutionFailed;
        public event InstrumentConnectionHandler CommandExecutionFinished;
        public event EventHandler<PortsChangedEventArgs> ConnectionChanged;

        private void OnPortsChanged(object sender, PortsChangedEventArgs e)
        {
            // Relays the scanner's event with this driver as the sender.
            ConnectionChanged?.Invoke(this, e);
        }

        private void InvokeCommandExecutionStarted(DriverCommand commandBeingExecuted)
        {
            _activeCommand = commandBeingExecuted;
            CommandExecutionStarted?.Invoke(new CommandExecutionEventArgs(_currentConnection, _activeCommand.ToString()));
        }

        /// <summary>
        /// With no subscriber, the exception is thrown from here to the caller of the driver member.
        /// </summary>
        private void InvokeCommandExecutionFailed(Exception exception)
        {
            // The name is captured before clearing so the Failed arguments still carry it.
            var cmd = _activeCommand?.ToString();
            _activeCommand = null;

            // When rethrown here from Run's catch block, Run skips InvokeCommandExecutionFinished,
            // and _activeCommand has already been cleared.
            if (CommandExecutionFailed == null)
                throw exception;

            CommandExecutionFailed.Invoke(new CommandExecutionEventArgs(_currentConnection, cmd, exception));
        }

        private void InvokeCommandExecutionFinished()
        {
            // After a handled failure the Failed handler has already cleared _activeCommand, so
            // Finished then reports a null command name.
            var cmd = _activeCommand?.ToString();
            _activeCommand = null;
            CommandExecutionFinished?.Invoke(new CommandExecutionEventArgs(_currentConnection, cmd));
        }

        /// <summary>
        /// Runs one command between the Started and Finished events; false when it failed.
        /// </summary>
        private bool Run<T>(BaseCommand<T> command)
        {
            // Stays false when Execute throws and a Failed handler swallowed the exception.
            var result = false;
            InvokeCommandExecutionStarted(command.DriverCommand);
            try
            {
                result = command.Execute();
            }
            catch (Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }
            InvokeCommandExecutionFinished();
            return result;
        }

        #endregion

        #region Device state

        public IVariableInstrumentStatus GetInstrumentStatus()
        {
            var command = new GetDeviceInfoCommand(Connection);
            // The status combines the connection's setup information with the device info. On
            // failure LastStatus becomes null, so Status queries again next time.
            return LastStatus = Run(command) ? new CallabexInstrumentStatus(Connection.InstrumentSetupInformation, command.Result) : null;
        }

        public IVariableCalibrationStatus GetCalibrationStatus()
        {
            var command = new GetCalibrationInfoCommand(Connection);
            return LastCalibrationStatus = Run(command) ? new CALLABEXCalibrationStatus(command.Result) : null;
        }

        public DateTime GetTime()
        {
            var command = new GetTimeCommand(Connection);
            // A failed read gives DateTime.MinValue rather than null.
            return Run(command) ? command.Result.CurrentTime : DateTime.MinValue;
        }

        public bool SetTime(DateTime localTime)
        {
            return Run(new SetTimeCommand(Connection, localTime));
        }

        public bool SetDeviceType(CallabexDeviceType callabexDeviceType, long token)
        {
            return Run(new SetDeviceTypeCommand(Connection, callabexDeviceType, token));
        }

        public CallabexDeviceType GetDeviceType()
        {
            var command = new GetDeviceTypeCommand(Connection);
            Run(command);
            // With no result, the enum's default value is returned.
            return command.Result?.DeviceType ?? default;
        }

        public bool ArePinsPressed()
        {
            var command = new GetContactInfoCommand(Connection);
            // Result is read only when Run succeeded, thanks to short-circuit evaluation.
            return Run(command) && command.Result.ArePinsPressed;
        }

        /// <summary>
        /// The diagnostics pass when the device reports "ok".
        /// </summary>
        public bool GetAreDeviceDiagnosticsOk(out string diagnosticsResult)
        {
            var command = new GetDiagnosticsCommand(Connection);
            Run(command);
            diagnosticsResult = command.Result?.Result;
            // The comparison ignores case, so "OK" passes, while "ok, warning" and a null result
            // fail.
            return string.Equals(diagnosticsResult, "ok", StringComparison.OrdinalIgnoreCase);
        }

        public IVariableDeviceStatistics GetDeviceStatistics()
        {
            var command = new GetDeviceStatisticsCommand(Connection);
            // Same pattern as GetInstrumentStatus: success wraps the result, failure resets the
            // cached value to null.
            return LastDeviceStatistics = Run(command) ? new CALLABEXDeviceStatistics(command.Result) : null;
        }

        public IVariableDeviceSettings GetDeviceSettings()
        {
            var command = new GetSettingsCommand(Connection);
            return LastDeviceSettings = Run(command) ? new CALLABEXDeviceSettings(command.Result) : null;
        }

        public bool SetWorklistItemLabelsSetting(string worklistItemLabel1, string worklistItemLabel2)
        {
            // Each settings setter passes only its own named arguments to SetSettingsCommand.
            return Run(new SetSettingsCommand(Connection, worklistItemLabel1: worklistItemLabel1, worklistItemLabel2: worklistItemLabel2));
        }

        public bool SetCalibrationDurationSettings(int? calibrationValidPeriodInMinutes, int? greenCheckValidPeriodInMinutes)
        {
            // Null periods are passed through as null.
            return Run(new SetSettingsCommand(Connection, userCalibrationLimit: calibrationValidPeriodInMinutes,
                userVerificationLimit: greenCheckValidPeriodInMinutes));
        }

        public bool SetSilentModeSetting(bool silentMode)
        {
            return Run(new SetSettingsCommand(Connection, silentMode: silentMode));
        }

        public bool SetForceNoStrictModeSetting(bool noStrictMode)
        {
            return Run(new SetSettingsCommand(Connection, forceNoStrict: noStrictMode));
        }

        public bool SetScanOnContactSetting(bool scanOnContact)
        {
            return Run(new SetSettingsCommand(Connection, scanOnContact: scanOnContact));
        }

        #endregion

        #region Calibration and measurement

        public bool CalibrateWhiteFirst()
        {
            var command = new CalibrateCommand(Connection, Enums.MeasurementType.FieldWhiteFirst);
            // Both a successful run and a true command result are needed.
            return Run(command) && command.Result;
        }

        public bool CalibrateWhiteRepeat(out CallabexMeasurement calibrationMeasurement)
        {
            return CalibrateRepeat(Enums.MeasurementType.FieldWhiteRepeat, DownloadCalibrationType.FieldWhite, out calibrationMeasurement);
        }

        public bool CalibrateGreenFirst()
        {
            var command = new CalibrateCommand(Connection, Enums.MeasurementType.FieldGreenFirst);
            return Run(command) && command.Result;
        }

        public bool CalibrateGreenRepeat(out CallabexMeasurement calibrationMeasurement)
        {
            return CalibrateRepeat(Enums.MeasurementType.FieldGreenRepeat, DownloadCalibrationType.FieldGreen, out calibrationMeasurement);
        }

        /// <summary>
        /// A passed repeat is followed by the download of the calibration measurement it took.
        /// </summary>
        private bool CalibrateRepeat(Enums.MeasurementType measurementType, DownloadCalibrationType downloadType, out CallabexMeasurement calibrationMeasurement)
        {
            calibrationMeasurement = null;
            var command = new CalibrateCommand(Connection, measurementType);
            // calibrationMeasurement stays null whenever the calibration run fails or reports
            // false.
            if (!Run(command) || !command.Result) return false;
            // The download is a separate Run with its own events; a failed download makes the
            // whole call return false.
            calibrationMeasurement = DownloadCalibrationMeasurement(downloadType);
            return calibrationMeasurement != null;
        }

        public CallabexMeasurement DownloadCalibrationMeasurement(DownloadCalibrationType downloadCalibrationType)
        {
            // Evaluating Status may first run a device info command.
            var command = new DownloadCalibrationMeasurementCommand(Connection, downloadCalibrationType, Status);
            Run(command);
            return command.Result;
        }

        public CallabexMeasurement DownloadLastMeasurement(bool downloadHistogram = false)
        {
            var command = new DownloadLastMeasurementCommand(Connection, Status, downloadHistogram, false);
            Run(command);
            return command.Result;
        }

        public CallabexMeasurement Measure(bool downloadHistogram = false, bool requireCalibration = true)
        {
            // With requireCalibration false, no calibration command runs at all.
            ThrowIfNotCalibrated(requireCalibration);
            // Two separate runs: null when the measurement fails, otherwise the download result,
            // which can itself be null.
            return Run(new MeasureCommand(Connection, Enums.MeasurementType.Regular)) ? DownloadLastMeasurement(downloadHistogram) : null;
        }

        public IWorklistRecord PerformWorklistMeasurement(int worklistItemId, bool requireCalibration = true)
        {
            ThrowIfNotCalibrated(requireCalibration);
            // Measures into the given item, then downloads only that item and returns the first
            // record of the result.
            if (!Run(new MeasureCommand(Connection, Enums.MeasurementType.Worklist, worklistItemId))) return null;
            var command = new WorklistItemDownloadCommand(Connection, worklistItemId, Status);
            Run(command);
            return command.Result?.FirstOrDefault();
        }

        private void ThrowIfNotCalibrated(bool requireCalibration)
        {
            if (requireCalibration && !IsCalibrated())
                throw new CommandException("The instrument is not calibrated.", DriverCommand.Measure);
        }

        #endregion

        #region Worklist

        public IWorklistRecord CreateWorklistItem(string name)
        {
            return CreateWorklistItem(name, null, null);
        }

        public IWorklistRecord CreateWorklistItem(string name, string label1, string label2)
        {
            // Validation runs before Connection is read, so bad input throws even when nothing is
            // connected.
            WorklistInputValidator.ValidateAndThrowCreateWorklistItem(name, label1, label2);
            var command = new WorklistCreateItemCommand(Connection, name, label1, label2);
            return Run(command) ? ToRecord(command.Result) : null;
        }

        public IWorklist SetWorklist(string[] worklistItems)
        {
            WorklistInputValidator.ValidateAndThrowSetWorklist(worklistItems);
            // After a successful set, the list is read back with a separate command, so the
            // returned items are the ones the device holds.
            return Run(new WorklistSetDfuCommand(Connection, worklistItems)) ? GetWorklistWithoutMeasurements() : null;
        }

        public IWorklist GetWorklistWithoutMeasurements()
        {
            var command = new WorklistGetCommand(Connection);
            return Run(command) ? ToWorklist(command.Result) : null;
        }

        /// <summary>
        /// The list, with the measurements of the items that have one downloaded and attached.
        /// </summary>
        public IWorklist GetWorklist()
        {
            var worklist = GetWorklistWithoutMeasurements();
            // A null list passes through, and the download is skipped when no item has a
            // measurement.
            if (worklist == null || !worklist.Any(r => r.HasMeasurement)) return worklist;

            // A null id downloads every item in one command.
            var command = new WorklistItemDownloadCommand(Connection, null, Status);
            // A failed download returns null even though the plain list was read.
            if (!Run(command)) return null;
            // Each record is replaced by the downloaded one with the same Id, or kept as read when
            // none matches; the order follows the plain list.
            return new Worklist(worklist.InstrumentSerial,
                worklist.Select(r => (IWorklistRecord)command.Result.FirstOrDefault(m => m.Id == r.Id) ?? r));
        }

        public IWorklistRecord GetWorkListItem(int id)
        {
            var command = new WorklistGetItemCommand(Connection, id);
            return Run(command) ? ToRecord(command.Result) : null;
        }

        public IWorklistRecord UpdateWorklistItem(int id, int? newOrder, string newName, string newLabel1, string newLabel2)
        {
            WorklistInputValidator.ValidateAndThrowUpdateWorklistItem(newName, newLabel1, newLabel2);
            var command = new WorklistUpdateItemCommand(Connection, id, newOrder, newName, newLabel1, newLabel2);
            return Run(command) ? ToRecord(command.Result) : null;
        }

        public IWorklist DeleteWorklistItem(int id)
        {
            var command = new WorklistDeleteItemCommand(Connection, id);
            // Returns the list the device reports after the delete.
            return Run(command) ? ToWorklist(command.Result) : null;
        }

        public bool ClearWorklist()
        {
            var command = new WorklistClearCommand(Connection);
            return Run(command) && command.Result;
        }

        private IWorklist ToWorklist(WorklistGetCommandData data)
        {
            // The serial comes from the connection's setup information, else from the last status
            // read; it can be null when neither has one.
            return new Worklist(Connection.InstrumentSetupInformation.SerialNumber ?? LastStatus?.SerialNumber,
                data.Items.Select(i => (IWorklistRecord)new WorklistRecord
                {
                    Id = i.Id, Order = i.Order, Name = i.Name, Label1 = i.Label1, Label2 = i.Label2, HasMeasurement = i.HasMeasurement == 1
                }));
        }

        private static IWorklistRecord ToRecord(WorklistGetItemResultCommandData data)
        {
            // Static because a single record needs no instrument serial.
            return new WorklistRecord
            {
                Id = data.Id, Order = data.Order, Name = data.Name, Label1 = data.Label1, Label2 = data.Label2, HasMeasurement = data.HasMeasurement == 1
            };
        }

        #endregion

        #region Firmware

        public bool UpdateMainFirmware(IList<byte> mainFirmwareBytes)
        {
            // The whole image goes to one DFU command inside a single Run, so Started and Finished
            // bracket the entire transfer.
            return Run(new UpdateMainFirmwareDfuCommand(Connection, mainFirmwareBytes));
        }

        public bool UpdateSecondaryFirmware(IList<byte> secondaryFirmwareBytes)
        {
            return Run(new UpdateSecondaryFirmwareDfuCommand(Connection, secondaryFirmwareBytes));
        }

        #endregion

        public void Dispose()
        {
            // Goes through the property so the event handler is removed and the service stopped. A
            // second Dispose finds the flag false and skips this step.
            if (_enableInstrumentAutoDetection) EnableInstrumentAutoDetection = false;
            Disconnect();
            Connections = null;
        }
    }
}
