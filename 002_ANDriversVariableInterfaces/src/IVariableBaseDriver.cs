/*
 * Declares the driver contract for a serial instrument: finding instruments, connecting, reading
 * status, time and statistics, calibrating, measuring, editing settings and the worklist, and
 * updating firmware. Connections come from CreateConnection or from the GetInstruments and
 * GetInstrument scans, and are handed to Connect. Three events share InstrumentConnectionHandler,
 * so their args carry the command name and any exception, while ConnectionChanged reports port
 * changes instead. The interface extends IDisposable, so whoever creates a driver must dispose it.
 */
using System;
using System.Collections.Generic;
using AN.Serialization.Instruments.Variable;

namespace AN.Drivers.Variable.Interfaces {
  public interface IVariableBaseDriver : IDisposable {
    IVariableInstrumentStatus LastStatus { get; }
    IVariableCalibrationStatus LastCalibrationStatus { get ; }
    IVariableDeviceSettings LastDeviceSettings { get; }
    IVariableDeviceStatistics LastDeviceStatistics { get; }

    bool EnableInstrumentAutoDetection { get; set; }

    IVariableConnection CurrentConnection { get; }

    IVariableConnection CreateConnection(ISetupInformation setupInfo);
    /// <summary>
    /// rescan defaults to false; the three-argument overload adds an auto-detection switch and a
    /// port name filter.
    /// </summary>
    IEnumerable<IVariableConnection> GetInstruments(bool rescan = false);
    IEnumerable<IVariableConnection> GetInstruments(bool rescan, bool enableAutoDetection, string portNameFilter);
    /// <summary>
    /// portNumber is unsigned here, while port settings hold a short port number.
    /// </summary>
    IVariableConnection GetInstrument(ushort portNumber , bool rescan = false);
    
    void Connect(IVariableConnection connection);
    /// <summary>
    /// The connection argument is optional and defaults to null.
    /// </summary>
    void Disconnect(IVariableConnection connection = null);

    bool IsConnected();
    bool IsCalibrated();

    event EventArgs.InstrumentConnectionHandler CommandExecutionStarted;
    event EventArgs.InstrumentConnectionHandler CommandExecutionFailed;
    event EventArgs.InstrumentConnectionHandler CommandExecutionFinished;

    /// <summary>
    /// Uses PortsChangedEventArgs, so it signals port insertion or removal rather than a command.
    /// </summary>
    event EventHandler<EventArgs.PortsChangedEventArgs> ConnectionChanged;

    IVariableInstrumentStatus GetInstrumentStatus();
    IVariableCalibrationStatus GetCalibrationStatus();
    DateTime GetTime();
    bool SetTime(DateTime localTime);
    bool SetDeviceType(Enums.CallabexDeviceType callabexDeviceType, long token);
    Enums.CallabexDeviceType GetDeviceType();
    bool ArePinsPressed();
    /// <summary>
    /// Returns a pass/fail flag and hands back the diagnostics text through the out parameter.
    /// </summary>
    bool GetAreDeviceDiagnosticsOk(out string diagnosticsResult);
    IVariableDeviceStatistics GetDeviceStatistics();

    /// <summary>
    /// Each calibration has a First and a Repeat method; only Repeat hands back a
    /// CallabexMeasurement, through its out parameter.
    /// </summary>
    bool CalibrateWhiteFirst();
    bool CalibrateWhiteRepeat(out CallabexMeasurement calibrationMeasurement);

    bool CalibrateGreenFirst();
    bool CalibrateGreenRepeat(out CallabexMeasurement calibrationMeasurement);

    CallabexMeasurement DownloadCalibrationMeasurement(Enums.DownloadCalibrationType downloadCalibrationType);
    CallabexMeasurement DownloadLastMeasurement(bool downloadHistogram = false);
    
    /// <summary>
    /// Both flags are optional: histogram download defaults to off and calibration is required by
    /// default.
    /// </summary>
    CallabexMeasurement Measure(bool downloadHistogram = false, bool requireCalibration = true);

    /// <summary>
    /// Takes a worklist item id and returns an IWorklistRecord, which can hold a Measurement;
    /// calibration is required by default.
    /// </summary>
    IWorklistRecord PerformWorklistMeasurement(int worklistItemId, bool requireCalibration = true);

    IVariableDeviceSettings GetDeviceSettings();

    bool SetWorklistItemLabelsSetting(string worklistItemLabel1, string worklistItemLabel2);

    /// <summary>
    /// Both periods are nullable minutes, matching the int? fields of IVariableDeviceSettings.
    /// </summary>
    bool SetCalibrationDurationSettings(int? calibrationValidPeriodInMinutes, int? greenCheckValidPeriodInMinutes);
    bool SetSilentModeSetting(bool silentMode);
    bool SetForceNoStrictModeSetting(bool noStrictMode);
    bool SetScanOnContactSetting(bool scanOnContact);

    IWorklistRecord CreateWorklistItem(string name);
    IWorklistRecord CreateWorklistItem(string name, string label1, string label2);
    IWorklist       SetWorklist(string[] worklistItems);
    IWorklist       GetWorklistWithoutMeasurements();
    IWorklist       GetWorklist();
    IWorklistRecord GetWorkListItem(int id);
    IWorklistRecord UpdateWorklistItem(int id, int? newOrder, string newName, string newLabel1, string newLabel2);
    /// <summary>
    /// Returns the worklist rather than a bool, unlike ClearWorklist.
    /// </summary>
    IWorklist       DeleteWorklistItem(int id);
    bool            ClearWorklist();
    /// <summary>
    /// Firmware images are passed as byte lists, and the result comes back as a bool.
    /// </summary>
    bool UpdateMainFirmware(IList<byte> mainFirmwareBytes);
    bool UpdateSecondaryFirmware(IList<byte> secondaryFirmwareBytes);
  }
}
