/*
 * Finds instruments on serial and USB ports, keeps a list of connections, and runs commands
 * against one chosen connection. Reference and calibration measurements are kept as XML or DAT
 * files in a data folder. Scanning runs from ScanDevices to AddSelveRaConnection to
 * TryGetInstrument, which sends the scan command through the shared SerialDeviceDriver and parses
 * the fixed-column reply into setup information; CreateConnection then loads any stored files for
 * that serial number. After Connect, every command method needs CurrentConnection and wraps its
 * work in the started, failed and finished events. Derived classes supply the model string and the
 * two port setting templates, and a UV filter change resets calibration through a handler the
 * constructor subscribes.
 */
using AN.Drivers.SelveRa.Commands;
using AN.Drivers.SelveRa.Driver;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.EventArgs;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AN.Drivers.SelveRa
{
    public abstract class BaseDriver : IDisposable
    {
        /// <summary>
        /// Static, so one lock is shared by every driver instance and every derived class; it
        /// serializes scans, the port open and send in TryGetInstrument, and disposal. C# locks are
        /// reentrant, so TryGetInstrument can take it again while ScanDevices already holds it on
        /// the same thread without blocking.
        /// </summary>
        private static readonly object SyncObject = new object();

        /// <summary>
        /// Holds the command that sits between its started event and its failed or finished event.
        /// It is a single slot, not a stack: a command started while another is active replaces it,
        /// and failed or finished clears it to null.
        /// </summary>
        private DriverCommand? _activeCommand;
        /// <summary>
        /// Backing store for DataPath, set by Initialize and left null when Initialize threw.
        /// CreateConnection, the file helpers and SaveWhiteReference read this field directly
        /// rather than through DataPath, so they don't trigger the lazy folder creation in the
        /// getter.
        /// </summary>
        private string _dataPath;
        private SelveRaConnection _currentConnection;

        /// <summary>
        /// Optional port settings are routed to the USB or serial template by Initialize; without
        /// them the derived class's own templates stay in use.
        /// </summary>
        protected BaseDriver(string dataPath, SelveRaPortSettings portSettings = null)
        {
            // Subscribed before Initialize, so the reset handler is in place for the object's
            // whole life and runs whenever a derived class raises UVFilteringChanged.
            UVFilteringChanged += OnUVFilteringChanged;

            Initialize(dataPath, portSettings);
        }

        #region Properties

        protected abstract string DeviceModel { get; }
        protected abstract SelveRaPortSettings PortSettingsSerial { get; set; }
        protected abstract SelveRaPortSettings PortSettingsUsb { get; set; }

        public string DataPath
        {
            get
            {
                // Lazily falls back to the per-user ApplicationData folder when no path was set or
                // Initialize failed, creating that folder if it is missing.
                if (string.IsNullOrEmpty(_dataPath)) _dataPath = EnsureDataFolder();
                return _dataPath;
            }
            set { _dataPath = value; }
        }

        /// <summary>
        /// Replaced by a fresh list at the start of each scan and set to null by Dispose. A
        /// filtered enumerable a caller got earlier still reads the old list, not the new one.
        /// </summary>
        public List<SelveRaConnection> Connections { get; private set; }

        #endregion

        private SelveRaConnection CreateConnection(SelveRaSetupInformation setupInfo)
        {
            Trace.TraceInformation($"Creation connection for selvera {DeviceModel}.");
            var connection = new SelveRaConnection(setupInfo);
            // Files are only loaded when a data path exists; otherwise the connection starts with
            // no reference or calibration data, and ExistReferenceFiles tries loading again before
            // a measurement.
            if (!string.IsNullOrEmpty(_dataPath)) LoadReferenceFiles(setupInfo, connection);

            return connection;
        }

        protected virtual IEnumerable<SelveRaConnection> ScanDevices(bool reScan = true)
        {
            // The cached list is returned only when no rescan is asked for and the list has
            // entries; a null or empty list always triggers a scan. So GetInstruments with its
            // default rescan=false scans on the first call and reuses that result afterwards.
            if (!reScan && Connections != null && Connections.Count > 0) return Connections;

            lock (SyncObject)
            {
                // Rebuilt inside the static lock, so a concurrent scan from another thread or
                // driver instance waits instead of interleaving port access with this one.
                Connections = new List<SelveRaConnection>();

                var scanner = new PortScanner();
                scanner.ScanAll();

                foreach (var port in scanner.SerialPorts)
                    try
                    {
                        Trace.TraceInformation($"{port}");
                        // A failure on one port is logged here and the loop moves on, so one
                        // unresponsive port does not stop discovery on the remaining ports.
                        AddSelveRaConnection(port);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"Error in adding connection on port {port.PortNumber}", ex);
                    }
            }

            return Connections;
        }

        protected virtual IEnumerable<SelveRaConnection> ScanDevices(ushort portNumber, bool reScan = true)
        {
            // Same caching rule as the full scan; a cached list is returned whatever port it was
            // built from, not only for portNumber.
            if (!reScan && Connections != null && Connections.Count > 0) return Connections;

            lock (SyncObject)
            {
                Connections = new List<SelveRaConnection>();

                var scanner = new PortScanner();
                var port = scanner.ScanByPortNumber(portNumber);

                // A null port means nothing with that number was found, which leaves the freshly
                // created connection list empty.
                if (port != null)
                    try
                    {
                        Trace.TraceInformation(
                            $"Manufacturer {port.Manufacturer}, Name: {port.Name}, portNr: {port.PortNumber}");
                        AddSelveRaConnection(port);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"Error in adding connection on port {port.PortNumber}", ex);
                    }
            }

            return Connections;
        }

        public virtual IEnumerable<SelveRaConnection> GetInstruments(bool rescan = false)
        {
            // The model test is a substring match on the model parsed from the scan reply, so any
            // reported model string that contains DeviceModel passes the filter.
            return ScanDevices(rescan).Where(c => c.InstrumentSetupInformation.DeviceModel.Contains(DeviceModel));
        }

        public virtual IEnumerable<SelveRaConnection> GetInstrumentByPort(ushort portNumber, bool rescan = false)
        {
            // Create connection list if not created
            return ScanDevices(portNumber, rescan)
                .Where(c => c.InstrumentSetupInformation.DeviceModel.Contains(DeviceModel));
        }

        /// <summary>
        /// Saves reference using data measurement argument.
        /// </summary>
        /// <param name="measurement">Valid measurement object.</param>
        public void SaveWhiteReference(SelveRaMeasurement measurement)
        {
            // Needs an active connection, since the serial number comes from CurrentConnection.
            if (measurement == null) return;

            // Set file name for white reference file component for SCI or SCE
            var filename = measurement.SpecularComponent == SpecularComponent.SCI
                ? $"REFERENCESI{CurrentConnection.InstrumentSetupInformation.SerialNumber}.xml"
                : $"REFERENCESE{CurrentConnection.InstrumentSetupInformation.SerialNumber}.xml";

            // SCI writes REFERENCESI plus the serial, any other component REFERENCESE plus the
            // serial; these are names LoadReferenceFiles probes. File.Create overwrites an
            // existing file of that name.
            using (var file = File.Create(Path.Combine(_dataPath, filename)))
                SelveRaMeasurement.Save(measurement, file);
        }

        /// <summary>
        /// Saves reference using white reference filename argument.
        /// Converts the file to xml.
        /// </summary>
        /// <param name="serialNumber">Serial number of the DC unit.</param>
        /// <param name="whiteReferenceFileName">White reference filename.</param>
        public void SaveWhiteReference(string serialNumber, string whiteReferenceFileName)
        {
            // The path is used as given, not combined with the data folder. LoadMeasurement picks
            // XML or DAT parsing from its extension, so a .dat file ends up rewritten as XML under
            // the data folder.
            if (!new FileInfo(whiteReferenceFileName).Exists) return;

            var referenceMeasurement = LoadMeasurement(whiteReferenceFileName, false);
            // Null means the file could not be read or parsed; LoadMeasurement has already logged
            // why.
            if (referenceMeasurement == null) return;

            // Set file name for white reference file component for SCI or SCE
            var filename = referenceMeasurement.SpecularComponent == SpecularComponent.SCI
                ? $"REFERENCESI{serialNumber}.xml"
                : $"REFERENCESE{serialNumber}.xml";

            using (var file = File.Create(Path.Combine(_dataPath, filename)))
                SelveRaMeasurement.Save(referenceMeasurement, file);
        }

        /// <summary>
        /// Reached directly from SetUVFiltering and through the UVFilteringChanged event.
        /// </summary>
        private void OnUVFilteringChanged(object sender, System.EventArgs e)
        {
            string resetResult;

            // Enum names are compared with "DC" plus DeviceModel, so a DeviceModel of "800"
            // matches ModelType.DC800. Those two models get the parameterless reset command; every
            // other model gets a reset of all calibrations.
            if (ModelType.DC800.ToString() == $"DC{DeviceModel}" ||
                ModelType.DC550.ToString() == $"DC{DeviceModel}")
            {
                resetResult = ResetCalibration();
                Trace.TraceInformation(
                    $"Executed {DriverCommand.ResetCurrentCalibration} with result: {resetResult}");
            }
            else
            {
                resetResult = ResetCalibration(ResetCalibrationType.AllCalibrations);
                Trace.TraceInformation(
                    $"Executed {ResetCalibrationType.AllCalibrations} reset with result: {resetResult}");
            }

            // IsCalibrated sends a calibration status command, so this log line costs one more
            // instrument round trip and throws if that command fails while nobody subscribes to
            // the failed event.
            Trace.TraceInformation($"Calibration status is now: {IsCalibrated()}.");
        }

        private void Initialize(string dataPath, SelveRaPortSettings portsettings = null)
        {
            try
            {
                // A null or empty argument falls back to the ApplicationData folder.
                _dataPath = string.IsNullOrEmpty(dataPath) ? EnsureDataFolder() : dataPath;

                //check for a port setting being known for a specific instrument
                //if not, try to find it in the derived instances.
                if (portsettings == null) return;

                // Exact type comparison: only SelveRaPortSettingsUSB itself goes to the USB
                // slot. Any other type, including a subclass, is stored as serial settings.
                if (portsettings.GetType() == typeof (SelveRaPortSettingsUSB))
                    PortSettingsUsb = portsettings;
                else
                    PortSettingsSerial = portsettings;
            }
            catch
            {
                // Any failure, including one thrown by a derived class's port setting setter,
                // leaves the data path null. DataPath will retry later, but code reading _dataPath
                // directly sees null.
                _dataPath = null;
            }
            finally
            {
                Trace.TraceInformation($"Data path is: {_dataPath}");
            }
        }

        private static string EnsureDataFolder()
        {
            var dataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "SelveRa");
            // Creating the folder here means every caller gets a path that exists on disk.
            if (!Directory.Exists(dataFolderPath)) Directory.CreateDirectory(dataFolderPath);

            return dataFolderPath;
        }

        /// <summary>
        /// Returns null for a missing file as well as for a read or parse error, so callers can
        /// chain fallbacks with the null-coalescing operator.
        /// </summary>
        private SelveRaMeasurement LoadMeasurement(string filename, bool combineDataPath = true)
        {
            try
            {
                SelveRaMeasurement selveRaMeasurement = null;

                var filePath = filename;
                // With combineDataPath true the name is resolved against the data folder; callers
                // holding a full path pass false.
                if (combineDataPath) filePath = Path.Combine(_dataPath, filename);

                if (File.Exists(filePath))
                {
                    Trace.TraceInformation($"Loading measurement reference file: {filePath}...");
                    using (
                        var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // The extension comes from the name argument; ".xml" in any letter case
                        // selects the XML loader, and every other extension, such as ".dat", the
                        // DAT loader.
                        var ext = Path.GetExtension(filename);
                        if (ext != null)
                        {
                            if (ext.Equals(".xml", StringComparison.OrdinalIgnoreCase))
                                selveRaMeasurement = SelveRaMeasurement.LoadXml(file);
                            else
                                selveRaMeasurement = SelveRaMeasurement.LoadDat(file);

                            Trace.TraceInformation($"Loaded measurement file {filename}.");
                        }
                    }
                }
                else
                {
                    Trace.TraceInformation(
                        $"Loading measurement reference file failed: '{filePath}' not found.");
                }

                return selveRaMeasurement;
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into null, so to callers a corrupt file looks the
                // same as a missing one.
                Trace.TraceError($"Error while loading reference file {filename}.", ex);
                return null;
            }
        }

        public void LoadReferenceFiles(SelveRaSetupInformation setupInfo, SelveRaConnection conn)
        {
            Trace.TraceInformation("Loading Reference files...");
            // Both arguments are required; either being null throws before any file is touched.
            if (setupInfo == null)
                throw new SelveRaException("Cannot find instrument serial number.");

            if (conn == null)
                throw new SelveRaException("Selvera connection is not initialized.");

            // The serial is trimmed before building names. For serial "12345" the SI reference is
            // tried as REFERENCE12345.xml, then REFERENCESI12345.xml, then WhiteSI12345.dat, and
            // the SE reference as REFERENCESE12345.xml, then WhiteSE12345.dat.
            var referenceSIFile = $"REFERENCE{setupInfo.SerialNumber.Trim()}.xml";
            var idealSIFile = $"REFERENCESI{setupInfo.SerialNumber.Trim()}.xml";
            var idealSEFile = $"REFERENCESE{setupInfo.SerialNumber.Trim()}.xml";

            // These calibration names match the files CalibrateWhite writes after a successful
            // white calibration.
            var sessionCalibrationSEFile = $"CALIBRATIONSE{setupInfo.SerialNumber.Trim()}.xml";
            var sessionCalibrationSIFile = $"CALIBRATIONSI{setupInfo.SerialNumber.Trim()}.xml";

            // Reference file may not be in xml format, use the following names to find those
            var idealSEFileBinary = $"WhiteSE{setupInfo.SerialNumber.Trim()}.dat";
            var idealSIFileBinary = $"WhiteSI{setupInfo.SerialNumber.Trim()}.dat";

            //try read .xml files first, then .dat file.

            conn.ReferenceMeasurementSI = LoadMeasurement(referenceSIFile) ?? LoadMeasurement(idealSIFile);
            if (conn.ReferenceMeasurementSI == null) conn.ReferenceMeasurementSI = LoadMeasurement(idealSIFileBinary);
            conn.ReferenceMeasurementSE = LoadMeasurement(idealSEFile) ?? LoadMeasurement(idealSEFileBinary);

            // These assignments replace whatever the connection held, so a missing calibration
            // file sets the field back to null even if a calibration was held in memory before.
            conn.CalibrationMeasurementSE = LoadMeasurement(sessionCalibrationSEFile);
            conn.CalibrationMeasurementSI = LoadMeasurement(sessionCalibrationSIFile);
        }

        private bool SaveMeasurement(SelveRaMeasurement measurement, string filename)
        {
            try
            {
                // FileMode.Create truncates an existing file. The return value is Save's own
                // result, and any exception, including one from a null data path, yields false.
                var filePath = Path.Combine(_dataPath, filename);
                Trace.TraceInformation($"Saving to {filePath}.");
                using (var file = new FileStream(filePath,
                    FileMode.Create))
                {
                    return SelveRaMeasurement.Save(measurement, file);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Error while storing file {filename}.", ex);
            }

            return false;
        }

        private SelveRaSetupInformation TryGetInstrument(SerialPortInfo port)
        {
            Trace.TraceInformation($"Scanning for SelveRa device on port: {port}");

            // Port names containing "USB" in any letter case take the USB template, all others the
            // serial one. UpdatePort and PortName are then applied to the clone, not to the
            // template property itself.
            var portSetting =
                port.Name.Contains("USB", StringComparison.OrdinalIgnoreCase)
                    ? PortSettingsUsb.Clone()
                    : PortSettingsSerial.Clone();

            portSetting.UpdatePort(port.PortNumber);
            // A port the OS names by path (e.g. /dev/ttyUSB0) has no COM number; its device id is
            // that path.
            if (port.PortNumber < 0) portSetting.PortName = port.DeviceId;

            Trace.TraceInformation($"Start scanning {DeviceModel}");

            try
            {
                string rawResult;
                // SerialDeviceDriver.Instance is one shared driver, so the open and the scan
                // command happen under the static lock. The finally block closes the port on every
                // path, including each of the throws below.
                lock (SyncObject)
                {
                    Trace.TraceInformation($"Try get instrument on {port}");
                    SerialDeviceDriver.Instance.Open(portSetting);
                    rawResult = SerialDeviceDriver.Instance.ExecuteCommand(ScanCommand);
                }

                // Responses shorter than 20 characters count as no instrument. The exception
                // passes through AddSelveRaConnection and is logged by ScanDevices.
                if (string.IsNullOrEmpty(rawResult) || rawResult.Length < 20)
                {
                    Trace.TraceInformation(
                        $"Trying scanning for selvera {DeviceModel} with {ScanCommand} does not return complete result: {rawResult}");

                    throw new SelveRaException($"Unable to collect selvera {DeviceModel} information.");
                }

                // Only replies of at least 20 characters reach the parser.
                return GetConnectedInstrumentInfo(rawResult, portSetting);
            }
            catch (SelveRaException exception)
            {
                Trace.TraceError($"SelveRa exception for port setting {portSetting}: {exception.Message}");
                throw;
            }
            catch (System.Exception e)
            {
                // Non-SelveRa exceptions go to the console rather than the trace, then are
                // rethrown unchanged.
                Console.WriteLine(e);
                throw;
            }
            finally
            {
                SerialDeviceDriver.Instance.Close();
            }
        }

        private void AddSelveRaConnection(SerialPortInfo portInfo)
        {
            try
            {
                var setupInfo = TryGetInstrument(portInfo);

                // A null setup result skips the port without an error. Exceptions are logged here
                // and rethrown, so ScanDevices logs them again and continues with the next port.
                if (setupInfo == null)
                    return;

                var connection = CreateConnection(setupInfo);

                Connections.Add(connection);

                Trace.TraceInformation($"Added connection: {connection}");
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Error in adding connection: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Sent to each port during scanning. The trailing spaces are part of the command, and
        /// derived classes may override it.
        /// </summary>
        protected virtual string ScanCommand => "TY   ";

        protected virtual SelveRaSetupInformation GetConnectedInstrumentInfo(string scanResult,
            SelveRaPortSettings portSettings)
        {
            // The status is parsed from the full reply before the length check, so the factory
            // also sees short replies.
            var status = SelveRaStatusFactory.GetStatus(scanResult);
            Trace.TraceInformation($"Selvera setup information:\r\n{status}");

            // TryGetInstrument already rejects replies shorter than 20 characters, so this branch
            // is not taken on that path.
            if (string.IsNullOrEmpty(scanResult) || scanResult.Length < 20)
                return new SelveRaSetupInformation();

            // Fields are fixed columns, each right-trimmed: name 22 to 41, model 42 to 51,
            // bootloader 57 to 61, serial 62 to 71, SP2000 serial 72 to 81, firmware 82 to 85. The
            // reply must be at least 86 characters long, or Substring throws
            // ArgumentOutOfRangeException.
            var setupInfo = new SelveRaSetupInformation
            {
                DeviceName = scanResult.Substring(22, 20).TrimEnd(),
                DeviceModel = scanResult.Substring(42, 10).TrimEnd(),
                FirmwareBootloaderVersion = scanResult.Substring(57, 5).TrimEnd(),
                SerialNumber = scanResult.Substring(62, 10).TrimEnd(),
                SerialNumberSP2000 = scanResult.Substring(72, 10).TrimEnd(),
                FirmwareVersion = scanResult.Substring(82, 4).TrimEnd(),
                InstrumentStatus = status,
                PortSettings = portSettings
            };

            return setupInfo;
        }

        #region SelveRa Member Methods

        public SelveRaConnection CurrentConnection
        {
            // Null before Connect and after Disconnect.
            get { return _currentConnection; }
        }

        /// <summary>
        ///     Connect to a selvera instrument using <paramref name="connection" />
        /// </summary>
        /// <param name="connection">A valid selvera connection.</param>
        /// <remarks>
        ///     Use <code>bool IsConnected()</code> to test if there is an active connection with instrument.
        /// </remarks>
        public void Connect(SelveRaConnection connection)
        {
            // Only stores the reference. Nothing is opened or sent, and the connection does not
            // have to come from Connections.
            _currentConnection = connection;
        }

        public void Disconnect()
        {
            _currentConnection = null;
        }

        public bool IsConnected()
        {
            // True whenever a connection object is set; this says nothing about whether the
            // instrument still answers.
            return _currentConnection != null;
        }

        public bool IsCalibrated()
        {
            try
            {
                var calStatus = GetCalibrationStatus();
                if (calStatus == null) throw new SelveRaException("Instrument status cannot be retrieved.");

                // Calibrated means the reported setting is Reflection or Transmission; any other
                // setting counts as not calibrated.
                return calStatus.SelveraStatus.Calibration == CalibrationSetting.Reflection ||
                       calStatus.SelveraStatus.Calibration == CalibrationSetting.Transmission;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"IsCalibrated failed: {ex.Message}", ex.StackTrace);
                throw;
            }
        }

        #endregion

        #region SelveRa Events

        protected event System.EventHandler UVFilteringChanged;

        public event InstrumentConnectionHandler CommandExecutionStarted;

        public event InstrumentConnectionHandler CommandExecutionFailed;

        public event InstrumentConnectionHandler CommandExecutionFinished;

        protected void InvokeCommandExecutionStarted(DriverCommand commandBeingExecuted)
        {
            // Recorded so the failed and finished events can name the command that ran.
            _activeCommand = commandBeingExecuted;
            CommandExecutionStarted?.Invoke(new CommandExecutionEventArgs(CurrentConnection,
                _activeCommand.ToString()));
        }

        protected void InvokeCommandExecutionFailed(System.Exception exception)
        {
            var cmd = _activeCommand?.ToString();
            _activeCommand = null;

            // With no failure subscriber, the exception is rethrown to the command method's caller
            // and the finished event is never raised. With one, the command method goes on, raises
            // finished and returns whatever Result the command holds.
            if (CommandExecutionFailed == null)
                throw exception;

            CommandExecutionFailed.Invoke(new CommandExecutionEventArgs(CurrentConnection, cmd, exception));
        }

        protected void InvokeCommandExecutionFinished()
        {
            var cmd = _activeCommand?.ToString();
            _activeCommand = null;
            // Raised after a handled failure too, since the command methods call this outside
            // their catch block.
            CommandExecutionFinished?.Invoke(new CommandExecutionEventArgs(CurrentConnection, cmd));
        }

        protected virtual void OnUVFilteringChanged()
        {
            // Derived classes call this after changing the filter; the constructor's subscription
            // turns it into a calibration reset.
            UVFilteringChanged?.Invoke(this, System.EventArgs.Empty);
        }

        #endregion

        ~BaseDriver()
        {
            // The finalizer and Dispose() take the same path, disconnecting and clearing the
            // connection list.
            Dispose(false);
        }

        public void Dispose(bool disposing)
        {
            if (IsConnected()) Disconnect();
            if (Connections == null)
                return;

            // Clearing under the static lock keeps this from running while a scan rebuilds the
            // list; a later scan creates a new list.
            lock (SyncObject)
            {
                Connections.Clear();
                Connections = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the shared path has already run.
            GC.SuppressFinalize(this);
        }

        #region SelveRa Methods

        public string TestCommand(string cmd)
        {
            // Every command method follows the same order: check the connection, raise started,
            // execute, route an exception to the failed event, raise finished, return Result.
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            var command = new TestCommand(CurrentConnection, cmd, 50);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                command.Execute();
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();

            // After a failure handled by a subscriber, Result is whatever the command holds at
            // that point.
            return command.Result;
        }

        /// <summary>
        ///     Returns the current instrument status.
        /// </summary>
        /// <returns>A valid <see cref="ISelveRaStatus" /> instance.</returns>
        public ISelveRaStatus GetInstrumentStatus()
        {
            // Throws when Connect has not been called or Disconnect has cleared the connection.
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            var command = new GetInstrumentStatusCommand(CurrentConnection, 50);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                command.Execute();
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();

            return command.Result;
        }

        /// <summary>
        ///     Performs a measurement on the instrument with all calibration data available.
        /// </summary>
        /// <remarks>
        ///     Throws exceptions when calibration data, reference data is not valid for the connection.
        ///     Command executions events available.
        ///     Caller should be able to handle/propagate exceptions raised by the command.
        /// </remarks>
        /// <param name="nrFlashes">Numbers of flashes to take in account to collect measurement data.</param>
        /// <param name="specularComponent">Specular component of this measurement.</param>
        /// <returns></returns>
        public SelveRaMeasurement Measure(int nrFlashes, SpecularComponent specularComponent)
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            //throws exception about SCE of SCI calibration missing conditions.
            if (!ExistReferenceFiles(specularComponent, CurrentConnection)) return null;

            // SCE selects the SE calibration and reference; any other component, including SCI,
            // uses the SI pair. ExistReferenceFiles either returns true or throws, so missing data
            // surfaces as a SelveRaException before the command is built.
            var calibrationMeasurement = specularComponent == SpecularComponent.SCE
                ? CurrentConnection.CalibrationMeasurementSE
                : CurrentConnection.CalibrationMeasurementSI;

            var referenceMeasurement = specularComponent == SpecularComponent.SCE
                ? CurrentConnection.ReferenceMeasurementSE
                : CurrentConnection.ReferenceMeasurementSI;

            // Built with the same step and width values CalibrateWhite uses for white calibration.
            var range = new SelveRaRange(SelveRaRange.RangeStep.w10nm, SelveRaRange.RangeWidth.w400to700);

            var command = new TakeMeasurementSpectroCommand(CurrentConnection, nrFlashes, range, specularComponent,
                referenceMeasurement, calibrationMeasurement);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                command.Execute();
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();

            return command.Result;
        }

        private bool ExistReferenceFiles(SpecularComponent specularComponent, SelveRaConnection connection)
        {
            //check specular excluded measurements
            if (specularComponent == SpecularComponent.SCE)
            {
                // If either piece is missing, all files are reloaded from disk once before
                // failing. That reload also replaces the SI fields, since LoadReferenceFiles sets
                // every reference and calibration field.
                if (connection.CalibrationMeasurementSE == null || connection.ReferenceMeasurementSE == null)
                {
                    LoadReferenceFiles(connection.InstrumentSetupInformation, connection);

                    if (connection.CalibrationMeasurementSE == null)
                        throw new SelveRaException(
                            "No calibration data for specular excluded available in connection.");

                    if (connection.ReferenceMeasurementSE == null)
                        throw new SelveRaException("No reference data for specular excluded available in connection.");
                }
            }
                //check specular included measurements
            else if (specularComponent == SpecularComponent.SCI)
            {
                if (connection.CalibrationMeasurementSI == null || connection.ReferenceMeasurementSI == null)
                {
                    LoadReferenceFiles(connection.InstrumentSetupInformation, connection);

                    if (connection.CalibrationMeasurementSI == null)
                        throw new SelveRaException(
                            "No calibration data for specular included available in connection.");

                    if (connection.ReferenceMeasurementSI == null)
                        throw new SelveRaException("No reference data for specular included available in connection.");
                }
            }

            // Components other than SCE and SCI pass without any check.
            return true;
        }

        /// <summary>
        /// Calibrates the black reference
        /// </summary>
        /// <param name="specularComponent">Specular component of this black reference calibration</param>
        /// <returns>
        /// True if execution is successful; false, in any other case.
        /// </returns>
        public virtual bool CalibrateBlack(SpecularComponent specularComponent)
        {
            // Unlike CalibrateWhite, the black result is neither stored on the connection nor
            // saved to a file.
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            var command = new CalibrateBlackCommand(CurrentConnection, specularComponent);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                command.Execute();
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();

            // Returned even after a failure handled by a subscriber.
            return command.Result;
        }

        /// <summary>
        ///     Calibrates the white reference.
        /// </summary>
        /// <remarks>
        ///     Reset calibration before executing this method.
        /// </remarks>
        /// <param name="specularComponent">Specular component of this white reference calibration</param>
        /// <returns>
        ///     True if execution is successful; false, in any other case.
        /// </returns>
        public virtual bool CalibrateWhite(SpecularComponent specularComponent)
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            bool result;

            // The same range as Measure, so white calibration and measurements use matching
            // spectral settings.
            var range = new SelveRaRange(SelveRaRange.RangeStep.w10nm, SelveRaRange.RangeWidth.w400to700);
            var command = new CalibrateWhiteCommand(CurrentConnection, range, specularComponent);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                // The connection's calibration is only updated after Execute returns; if it
                // throws, the earlier calibration is kept and the result is false.
                command.Execute();

                //update connection on calibrated
                if (specularComponent == SpecularComponent.SCE)
                    CurrentConnection.CalibrationMeasurementSE = command.Result;
                else
                    CurrentConnection.CalibrationMeasurementSI = command.Result;

                Trace.TraceInformation($"Calibration White {specularComponent} Result: {command.Result}");

                //save result
                var specularComponentSE = specularComponent == SpecularComponent.SCE ? "SE" : "SI";
                // True needs both a successful command and a written CALIBRATIONSE or
                // CALIBRATIONSI file named after the trimmed serial, which is the name
                // LoadReferenceFiles reads on the next connection.
                result = SaveMeasurement(command.Result,
                    $"CALIBRATION{specularComponentSE}{CurrentConnection.InstrumentSetupInformation.SerialNumber.Trim()}.xml");
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
                result = false;
            }

            InvokeCommandExecutionFinished();

            return result;
        }

        public CalibrationStatus GetCalibrationStatus()
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            var command = new GetCalibrationStatusCommand(CurrentConnection, 50);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                command.Execute();
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();

            // Wrapped in CalibrationStatus on every path that returns, so this never returns null,
            // even when a subscriber handled a failed command.
            return new CalibrationStatus(command.Result);
        }

        /// <summary>
        ///     Set UV Filtering, changes the UVFIltering position.
        /// </summary>
        /// <param name="position">Valid position values: { 0,1,2 }.</param>
        /// <returns></returns>
        public string SetUVFiltering(ushort position)
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // The position is passed on without a range check here.
            var command = new SetUVFilterCommand(CurrentConnection, position, 50);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                Trace.TraceInformation("Setting UV filtering...");
                command.Execute();

                Trace.TraceInformation("Reseting calibration...");
                // Calls the private handler directly rather than raising UVFilteringChanged, and
                // only after Execute succeeded. The nested reset and status commands raise their
                // own started and finished events inside this command's pair.
                OnUVFilteringChanged(this, System.EventArgs.Empty);
                Trace.TraceInformation("Reset calibration.");
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();

            return command.Result;
        }

        /// <summary>
        ///     Resets the instrument calibration.
        /// </summary>
        /// <param name="calibrationType">Calibration type.</param>
        /// <returns>Result of the reset command</returns>
        public string ResetCalibration(ResetCalibrationType calibrationType)
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // Uses ResetCommand with the chosen type, unlike the parameterless overload, which
            // sends ResetCalibrationCommand.
            var command = new ResetCommand(CurrentConnection, calibrationType, 50);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                command.Execute();
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();


            return command.Result;
        }

        /// <summary>
        ///     Perform a reset all command on the instrument.
        /// </summary>
        /// <remarks>
        ///     USB Filter changes need a black calibration with UVIX filter open to be compatible with the instrument data.
        /// </remarks>
        /// <returns></returns>
        public string ResetCalibration()
        {
            if (CurrentConnection == null)
                throw new SelveRaException("No connection with instrument.");

            // This is the reset OnUVFilteringChanged sends for the DC800 and DC550 models.
            var command = new ResetCalibrationCommand(CurrentConnection, 50);

            InvokeCommandExecutionStarted(command.DriverCommand);

            try
            {
                command.Execute();
            }
            catch (System.Exception e)
            {
                InvokeCommandExecutionFailed(e);
            }

            InvokeCommandExecutionFinished();

            return command.Result;
        }

        #endregion
    }
}
