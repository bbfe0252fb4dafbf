/*
 * Defines the driver contract that callers use to find and connect instruments, run measurements
 * and calibrations, and change the aperture, SPEC port and UV filter settings. Implementations are
 * disposable and report command progress and port changes through the events declared here.
 */
using System;
using System.Collections.Generic;
using AN.Drivers.SelveRa.Driver;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.EventArgs;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Interfaces
{
    public interface IBaseDriver : IDisposable
    {
        string DataPath { get; set; }
        bool EnableInstrumentAutoDetection { get; set; } 
        SelveRaConnection CreateConnection(SelveRaSetupInformation setupInfo);
        /// <summary>
        /// The short form takes only rescan, which defaults to false; the overload below also
        /// controls auto-detection and filters by port name.
        /// </summary>
        IEnumerable<SelveRaConnection> GetInstruments(bool rescan = false);
        IEnumerable<SelveRaConnection> GetInstruments(bool rescan, bool enableAutoDetection, string portNameFilter);
        SelveRaConnection GetInstrument(ushort portNumber, bool rescan = false);
        void Connect(SelveRaConnection connection);
        void Disconnect(SelveRaConnection connection = null);
        SelveRaConnection CurrentConnection { get; }
        bool IsConnected();

        event InstrumentConnectionHandler CommandExecutionStarted;
        event InstrumentConnectionHandler CommandExecutionFailed;
        event InstrumentConnectionHandler CommandExecutionFinished;
        event EventHandler<PortsChangedArgs> ConnectionChanged;


        bool IsCalibrated();
        bool IsCalibrated(SpecPortSetting specularSetting, ApertureSetting apertureSetting, FilterSetting filterSetting);

        #region Driver functions


        void SaveWhiteReference(SelveRaMeasurement measurement);
        void SaveWhiteReference(string serialNumber, string whiteReferenceFileName);

        string TestCommand(string cmd);

        ISelveRaStatus GetInstrumentStatus();

        SelveRaCapabilities GetInstrumentCapabilities();

        SelveRaMeasurement Measure(int nrFlashes, SpecularComponent specularComponent);

        /// <summary>
        /// This overload also takes a range and reference and calibration measurements, while the
        /// short form takes only the flash count and specular component.
        /// </summary>
        SelveRaMeasurement Measure(int nrFlashes, SpecularComponent specularComponent, SelveRaRange range, 
            SelveRaMeasurement refMeasurement, SelveRaMeasurement calMeasurement);
        bool AutoZoom { get; set; }
        bool CalibrateBlack(SpecularComponent specularComponent, ResetCalibrationType? resetCalibrationType = null);

        bool CalibrateWhite(SpecularComponent specularComponent, double? maxdE2000 = null);

        SelveRaCalibrationStatusValue GetCalibrationStatus();

        bool SetUVFiltering(UInt16 position);

        /// <summary>
        /// Returns a status object, while SetGlossComponent returns only a bool.
        /// </summary>
        ISelveRaStatus SetApertureSize(ApertureSetting apertureSize);

        bool SetGlossComponent(SpecPortSetting specPort);

        bool ResetCalibration(ResetCalibrationType calibrationType = ResetCalibrationType.CurrentCalibration);

        #endregion

    }
}
