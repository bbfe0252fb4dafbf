// Stand-in for a BYK instrument (AM6i or BYK-mac i) behind the maker's driver library AN.Drivers.BYK:
// one simulated instrument in-process. Its readings come from state the caller sets (a sample
// spectrum per geometry, optionally a queue of readings taken first, texture values, temperatures);
// its calibration flags follow the calibrate calls; after each measurement the simulated operator
// lifts the device once (the pins read no contact for LiftTime from the next pin check).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AN.Drivers.BYK.Enums;
using AN.Drivers.BYK.Exceptions;
using AN.Drivers.BYK.Info;

namespace AN.Drivers.BYK
{
    public class BYKmacDevice
    {
        public BYKmacDevice(int serialNumber, params GeometryCode[] geometries)
        {
            SerialNumber = serialNumber;
            Sample = geometries.ToDictionary(g => g, g => Enumerable.Repeat(0.5, 31).ToArray());
            Readings = new Queue<Dictionary<GeometryCode, double[]>>();
            Texture = new BYKmacOEMTexture();
            UnitTemperature = 25;
            SurfaceTemperature = 23;
            PincontrolEnabled = true;
            Contact = true;
            LiftTime = TimeSpan.FromMilliseconds(200);
            QCalInterval = TimeSpan.FromDays(7);
            Info = new BYKmacInstrument
            {
                SerialNumber = serialNumber, FirmwareVersion = "3.12.5", BootloaderVersion = "1.4", CameraVersion = "2.0",
                FPGAVersion = "7.1", OpticsVersion = "1.0.2", CatalogNumber = "6380"
            };
        }

        public int SerialNumber { get; private set; }
        public BYKmacInstrument Info { get; private set; }

        /// <summary>What the instrument reads at each geometry (31 values, 400-700 nm) when no queued reading is left.</summary>
        public Dictionary<GeometryCode, double[]> Sample { get; private set; }
        /// <summary>Readings returned, in order, by the next measurements before Sample is read again.</summary>
        public Queue<Dictionary<GeometryCode, double[]>> Readings { get; private set; }
        public BYKmacOEMTexture Texture { get; set; }
        /// <summary>Raw texture data returned for texture measurements; null: the instrument has none.</summary>
        public TextureData RawTexture { get; set; }
        public double UnitTemperature { get; set; }
        public double SurfaceTemperature { get; set; }
        public bool PincontrolEnabled { get; set; }
        public bool HasPowerLED75 { get; set; }
        /// <summary>Pins pressed on a surface (outside the lift after a measurement).</summary>
        public bool Contact { get; set; }
        /// <summary>How long the operator keeps the device lifted after each measurement.</summary>
        public TimeSpan LiftTime { get; set; }
        /// <summary>How long an approval of the calibration app lasts after a calibration.</summary>
        public TimeSpan QCalInterval { get; set; }

        internal readonly BYKmacCalibrationInfo Calibration = new BYKmacCalibrationInfo();
        internal readonly QCalFlags Approvals = new QCalFlags();
        internal readonly List<WorkListRecord> WorkList = new List<WorkListRecord>();
        internal Dictionary<GeometryCode, double[]> LastReading;
        internal BYKmacOEMTexture LastTexture;
        internal TextureData LastRawTexture;
        private int nextIdentifier = 1;
        private bool liftPending;
        private Stopwatch lift;

        public DateTime Now { get { return DateTime.Now; } }

        internal bool PinCheck()
        {
            if (liftPending)
            {
                liftPending = false;
                lift = Stopwatch.StartNew();
            }
            if (lift != null && lift.Elapsed < LiftTime)
                return false;
            lift = null;
            return Contact;
        }

        internal void CalibrateBlack() { Calibration.BlackCalibrated = true; }

        internal void CalibratePins() { Calibration.PinsCalibrated = Contact; }

        internal void CalibrateWhite()
        {
            // White is referenced against black: without a black calibration it fails.
            Calibration.WhiteCalibrated = Calibration.BlackCalibrated && Contact;
            if (!Calibration.WhiteCalibrated)
                return;
            Calibration.LastWhiteCalibrationDate = Now;
            Approvals.SpectroApprovalDate = Now + QCalInterval;
        }

        internal bool CalibrateCamera()
        {
            Calibration.CameraCalibrated = Contact;
            if (Calibration.CameraCalibrated)
            {
                Calibration.LastCameraCalibrationDate = Now;
                Approvals.CameraApprovalDate = Now + QCalInterval;
            }
            return Calibration.CameraCalibrated;
        }

        internal void Measure(bool texture)
        {
            if (!PinCheck())
                throw new BYKmacCommandExecutionException("No surface contact.");
            LastReading = Read();
            LastTexture = texture ? Texture : null;
            LastRawTexture = texture ? RawTexture : null;
            liftPending = true;
        }

        private Dictionary<GeometryCode, double[]> Read()
        {
            var reading = Readings.Count > 0 ? Readings.Dequeue() : Sample;
            return reading.ToDictionary(p => p.Key, p => (double[])p.Value.Clone());
        }

        internal bool SendWorkList(string[] names)
        {
            WorkList.Clear();
            foreach (string name in names)
                WorkList.Add(new WorkListRecord { Identifier = nextIdentifier++, Name = name });
            return true;
        }

        /// <summary>The operator measures every worklist entry not measured yet on the instrument.</summary>
        public void MeasureWorkList()
        {
            foreach (WorkListRecord record in WorkList.Where(r => r.Reflections == null))
            {
                BYKmacOEMTexture t = Texture;
                record.Reflections = Read();
                record.Timestamp = Now;
                record.QCalCheckCOL = Approvals.SpectroApprovalDate ?? DateTime.MinValue;
                record.UnitTemperature = UnitTemperature;
                record.SurfaceTemperature = SurfaceTemperature;
                record.PinsPressed = Contact;
                record.DiffuseCoarseness = t.DiffuseCoarseness;
                record.Coarseness = t.Coarseness;
                record.Glints25 = t.Glints25;
                record.Glints45 = t.Glints45;
                record.Glints75 = t.Glints75;
            }
        }
    }
}
