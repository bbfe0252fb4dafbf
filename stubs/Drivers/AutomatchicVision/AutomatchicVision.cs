// Stand-in for the AutomatchicVision device driver (ColorResearch.Drivers.AutomatchicVision): the
// driver class with discovery and link, and one simulated instrument in-process whose readings come
// from state the caller sets (a sample spectrum per angle, optionally a queue of readings taken
// first, the panel temperature) and whose calibration flags follow the calibrate calls. Members as
// the AutomatchicVision manager and instrument (009) call them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ColorResearch.Drivers.AutomatchicVision
{
    public enum ConnectionType { None, Usb, Bluetooth }

    /// <summary>The link to one instrument, as discovery reports it.</summary>
    public class AutomatchicVisionConnection
    {
        public string SerialNumber { get; set; }
        public ConnectionType Type { get; set; }
    }

    /// <summary>A worklist entry stored in the instrument; Reflections is null until it is measured.</summary>
    public class AutomatchicVisionRecord
    {
        public int Identifier { get; set; }
        public string Name { get; set; }
        public DateTime Timestamp { get; set; }
        public Dictionary<int, double[]> Reflections { get; set; }
        public double PanelTemperature { get; set; }
    }

    /// <summary>The simulated instrument.</summary>
    public class AutomatchicVisionDevice
    {
        public static readonly int[] Angles = { 25, 45, 110 };

        public AutomatchicVisionDevice(string serialNumber)
        {
            SerialNumber = serialNumber;
            FirmwareVersion = "1.6.2";
            Sample = Angles.ToDictionary(a => a, a => Enumerable.Repeat(0.5, 31).ToArray());
            Readings = new Queue<Dictionary<int, double[]>>();
            PanelTemperature = 23;
        }

        public string SerialNumber { get; private set; }
        public string FirmwareVersion { get; set; }
        /// <summary>What the instrument reads at each angle (31 values, 400-700 nm) when no queued reading is left.</summary>
        public Dictionary<int, double[]> Sample { get; private set; }
        /// <summary>Readings returned, in order, by the next measurements before Sample is read again.</summary>
        public Queue<Dictionary<int, double[]>> Readings { get; private set; }
        public double PanelTemperature { get; set; }
        public DateTime Now { get { return DateTime.Now; } }

        internal bool BlackCalibrated, WhiteCalibrated;
        internal DateTime? LastCalibration;
        internal readonly List<AutomatchicVisionRecord> WorkList = new List<AutomatchicVisionRecord>();
        private int nextIdentifier = 1;

        internal Dictionary<int, double[]> Read()
        {
            var reading = Readings.Count > 0 ? Readings.Dequeue() : Sample;
            return reading.ToDictionary(p => p.Key, p => (double[])p.Value.Clone());
        }

        internal void SendWorkList(string[] names)
        {
            WorkList.Clear();
            foreach (string name in names)
                WorkList.Add(new AutomatchicVisionRecord { Identifier = nextIdentifier++, Name = name });
        }

        /// <summary>The operator measures every worklist entry not measured yet on the instrument.</summary>
        public void MeasureWorkList()
        {
            foreach (var record in WorkList.Where(r => r.Reflections == null))
            {
                record.Reflections = Read();
                record.Timestamp = Now;
                record.PanelTemperature = PanelTemperature;
            }
        }
    }

    public class AutomatchicVision : IDisposable
    {
        /// <summary>The simulated instrument; null: none attached.</summary>
        public static AutomatchicVisionDevice Device { get; set; } = new AutomatchicVisionDevice("AV-40117");

        private AutomatchicVisionDevice linked;

        /// <summary>Opens a driver session over the given link type; discover: look for instruments.</summary>
        public AutomatchicVision(ConnectionType type, bool discover)
        {
            this.discover = discover;
        }

        private readonly bool discover;

        private AutomatchicVisionDevice Linked
        {
            get
            {
                if (!IsConnected)
                    throw new InvalidOperationException("Not connected.");
                return linked;
            }
        }

        public IEnumerable<AutomatchicVisionConnection> GetInstruments(bool rescan)
        {
            var device = Device;
            if (discover && device != null)
                yield return new AutomatchicVisionConnection { SerialNumber = device.SerialNumber, Type = ConnectionType.Usb };
        }

        public bool Connect(AutomatchicVisionConnection connection)
        {
            var device = Device;
            linked = device != null && device.SerialNumber == connection.SerialNumber ? device : null;
            return IsConnected;
        }

        public bool IsConnected { get { return linked != null && linked == Device; } }

        public void DisConnect() { linked = null; }

        public void Dispose() { DisConnect(); }

        public string FirmwareVersion { get { return Linked.FirmwareVersion; } }

        public DateTime GetDateTime() { return Linked.Now; }

        public double GetPanelTemperature() { return Linked.PanelTemperature; }

        public bool IsCalibrated { get { return Linked.BlackCalibrated && Linked.WhiteCalibrated; } }

        public DateTime? LastCalibration { get { return Linked.LastCalibration; } }

        public bool CalibrateBlack()
        {
            Linked.BlackCalibrated = true;
            Linked.WhiteCalibrated = false;
            return true;
        }

        /// <summary>White is referenced against black: without a black calibration it fails.</summary>
        public bool CalibrateWhite()
        {
            Linked.WhiteCalibrated = Linked.BlackCalibrated;
            if (Linked.WhiteCalibrated)
                Linked.LastCalibration = Linked.Now;
            return Linked.WhiteCalibrated;
        }

        /// <summary>Measures the sample: the reflectance per angle.</summary>
        public Dictionary<int, double[]> Measure() { return Linked.Read(); }

        public void SendWorklist(string[] names) { Linked.SendWorkList(names); }

        public int GetWorklistCount() { return Linked.WorkList.Count; }

        public AutomatchicVisionRecord GetWorklistRecord(int index) { return Linked.WorkList[index]; }

        public void DeleteWorklist() { Linked.WorkList.Clear(); }

        public void DeleteWorklistRecord(int identifier) { Linked.WorkList.RemoveAll(r => r.Identifier == identifier); }
    }
}
