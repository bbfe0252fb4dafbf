// Stand-in for the maker's BYK device-driver library (AN.Drivers.BYK): the AM6i and BYK-mac i
// drivers, each talking to its one simulated instrument (BYKmacDevice) in-process. Only the
// members the AM6i (008) and BYK-mac i (010) instruments call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AN.Drivers.BYK.Drivers;
using AN.Drivers.BYK.Enums;
using AN.Drivers.BYK.Exceptions;
using AN.Drivers.BYK.Info;
using AN.Drivers.BYK.Interfaces;

namespace AN.Drivers.BYK
{
    /// <summary>The link to one instrument, as discovery reports it.</summary>
    public class BYKConnection
    {
        public int SerialNumber { get; set; }
        /// <summary>Firmware version parts separated by tabs, as the instrument reports them.</summary>
        public string FirmwareVersion { get; set; }
    }

    public class AM6iDriver : BYKmacDriver
    {
        /// <summary>The simulated AM6i; null: none attached.</summary>
        public static BYKmacDevice Device { get; set; } = new BYKmacDevice(1029274,
            GeometryCode.CalibrationGeoMin15, GeometryCode.CalibrationGeoPlus15, GeometryCode.CalibrationGeo25,
            GeometryCode.CalibrationGeo45, GeometryCode.CalibrationGeo75, GeometryCode.CalibrationGeo110);

        /// <summary>The callers always pass true; what the flag selects is not known from them.</summary>
        public AM6iDriver(bool flag) { }

        protected override BYKmacDevice Attached { get { return Device; } }

        public bool SendWorklist(string name, string[] items) { return Linked.SendWorkList(items); }

        public int GetWorkListRecordsCount() { return Linked.WorkList.Count; }

        public WorkListRecord GetWorkListRecord(uint index)
        {
            if (index >= Linked.WorkList.Count)
                throw new BYKmacCommandResultException("No worklist record " + index + ".");
            return Linked.WorkList[(int)index];
        }

        public void DeleteAllWorkListRecords() { Linked.WorkList.Clear(); }

        public void DeleteWorkListRecordByIdentifier(int identifier)
        {
            Linked.WorkList.RemoveAll(r => r.Identifier == identifier);
        }
    }

    public class BYKmacIDriver : BYKmacDriver
    {
        /// <summary>The simulated BYK-mac i; null: none attached.</summary>
        public static BYKmacDevice Device { get; set; } = new BYKmacDevice(2051763,
            GeometryCode.Min15, GeometryCode.Plus15, GeometryCode.Angle25,
            GeometryCode.Angle45, GeometryCode.Angle75, GeometryCode.Angle110);

        protected override BYKmacDevice Attached { get { return Device; } }
    }
}

namespace AN.Drivers.BYK.Drivers
{
    /// <summary>What both BYK drivers share: discovery, link, calibration, measuring.</summary>
    public abstract class BYKmacDriver : IDisposable
    {
        private BYKmacDevice linked;

        protected abstract BYKmacDevice Attached { get; }

        protected BYKmacDevice Linked
        {
            get
            {
                if (!IsConnected())
                    throw new BYKmacCommandExecutionException("Not connected.");
                return linked;
            }
        }

        public BYKConnection CurrentConnection { get; private set; }

        public string NativeDriver { get { return "BYK driver stand-in"; } }

        public Version NativeVersion { get { return GetType().Assembly.GetName().Version; } }

        public IEnumerable<BYKConnection> GetInstruments(bool rescan)
        {
            BYKmacDevice device = Attached;
            if (device != null)
                yield return new BYKConnection { SerialNumber = device.SerialNumber, FirmwareVersion = device.Info.FirmwareVersion.Replace('.', '\t') };
        }

        public void Connect(BYKConnection connection)
        {
            BYKmacDevice device = Attached;
            linked = device != null && device.SerialNumber == connection.SerialNumber ? device : null;
            CurrentConnection = linked == null ? null : connection;
        }

        public bool IsConnected() { return linked != null && linked == Attached; }

        public void Disconnect() { linked = null; CurrentConnection = null; }

        public void Dispose() { Disconnect(); }

        public BYKmacInstrument GetInstrumentInfo() { return Linked.Info; }

        public BYKmacVersionInfo GetVersionInfo() { return new BYKmacVersionInfo { Instrument = Linked.Info }; }

        public BYKmacCalibrationInfo GetCalibrationInfo()
        {
            BYKmacCalibrationInfo c = Linked.Calibration;
            return new BYKmacCalibrationInfo
            {
                PinsCalibrated = c.PinsCalibrated, BlackCalibrated = c.BlackCalibrated, WhiteCalibrated = c.WhiteCalibrated,
                CameraCalibrated = c.CameraCalibrated, LastWhiteCalibrationDate = c.LastWhiteCalibrationDate,
                LastCameraCalibrationDate = c.LastCameraCalibrationDate, LastCyanCheckDate = c.LastCyanCheckDate
            };
        }

        public IQCalFlags GetQCalFlags()
        {
            return new QCalFlags { SpectroApprovalDate = Linked.Approvals.SpectroApprovalDate, CameraApprovalDate = Linked.Approvals.CameraApprovalDate };
        }

        public double GetSurfaceTemperatureActual() { return Linked.SurfaceTemperature; }

        public double GetUnitTemperatureActual() { return Linked.UnitTemperature; }

        public DateTime GetInstrumentDateTime() { return Linked.Now; }

        public bool GetPinCheckStatus() { return Linked.PinCheck(); }

        public BYKmacInstrumentSettings GetInstrumentSettings() { return new BYKmacInstrumentSettings { PincontrolEnabled = Linked.PincontrolEnabled }; }

        public bool HasPowerLEDForAngle75Installed() { return Linked.HasPowerLED75; }

        public void CalibrateSpectroBlack() { Linked.CalibrateBlack(); }

        public void CalibratePins() { Linked.CalibratePins(); }

        public void CalibrateSpectroWhite() { Linked.CalibrateWhite(); }

        public bool CalibrateCamera() { return Linked.CalibrateCamera(); }

        public void TakeMeasurementColor() { Linked.Measure(false); }

        public void TakeMeasurementColorAndTexture() { Linked.Measure(true); }

        public Dictionary<GeometryCode, double[]> GetMeasurementSpectro()
        {
            return LastReading().ToDictionary(p => p.Key, p => (double[])p.Value.Clone());
        }

        /// <summary>
        /// The reading before the white/black correction: the simulated optics need no correction,
        /// so it equals the corrected reading.
        /// </summary>
        public Dictionary<GeometryCode, double[]> GetMeasurementUncorrectedSpectro()
        {
            return GetMeasurementSpectro();
        }

        public BYKmacTexture GetAKZOTextureValues() { return LastTexture(); }

        public BYKmacOEMTexture GetOEMTextureValues() { return LastTexture(); }

        public TextureData GetTextureData()
        {
            LastTexture();
            if (Linked.LastRawTexture == null)
                throw new BYKmacCommandResultException("No raw texture data.");
            return Linked.LastRawTexture;
        }

        /// <summary>A picture of the sample: a grey field of the last reading's mean reflectance.</summary>
        public Bitmap TakeImageForGeometry(CameraGeometry geometry)
        {
            double mean = LastReading().Values.SelectMany(r => r).Average();
            int grey = (int)Math.Max(0, Math.Min(255, mean * 255));
            var bitmap = new Bitmap(64, 48);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(Color.FromArgb(grey, grey, grey));
            return bitmap;
        }

        private Dictionary<GeometryCode, double[]> LastReading()
        {
            if (Linked.LastReading == null)
                throw new BYKmacCommandResultException("No measurement taken.");
            return Linked.LastReading;
        }

        private BYKmacOEMTexture LastTexture()
        {
            LastReading();
            if (Linked.LastTexture == null)
                throw new BYKmacCommandResultException("The last measurement has no texture.");
            return Linked.LastTexture;
        }
    }
}
