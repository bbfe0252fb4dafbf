// Stand-in for a SelveRa spectrophotometer (models DF110, SF600, DC200, DC550, DC800) on its serial
// line: a simulated instrument on a pseudo-terminal (stubs/Devices/PseudoTerminal.cs). It answers the
// driver's framing (sync "*:" -> "?", commands as text + 4-hex checksum + ":\r\n", replies the same way,
// "?" for a rejected command, a 20-character status block first) and the commands TY, ZTY, S, HC, G{I|E},
// R/RR/RT/"R  y", ZYRC, B4R, W2R, M{n}@R{10|20}, F00n, X, LC{G|R}, LS{G|Y}. Every reply is computed from
// the device's own state: calibration steps done (reset -> black -> white), specular mode (SCI/SCE), UV
// filter position, LEDs, its white tile (whose data X returns) and the sample spectrum a caller sets.
// Readings carry the instrument's own gain curve, so only the driver's reference correction gives back the
// true values. Use: var device = SelveRaDevice.Start("SF600"); open device.PortPath; device.Stop().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Stubs.Devices;

namespace Stubs.SelveRa
{
    public sealed class SelveRaDevice : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int Fd; public short Events; public short Revents; }

        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, ulong nfds, int timeout);

        private const short PollIn = 1;
        private const int Points = 31; // 400..700 nm, 10 nm
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly PseudoTerminal _pty;
        private readonly Thread _thread;
        private readonly List<string> _received = new List<string>();
        private volatile bool _stop;
        private double[] _sample;
        private char _calibration = 'N'; // N not calibrated, B black measured, R calibrated (reflection)
        private DateTime _calibrated;
        private string _lastReply = "?:\r\n";

        private SelveRaDevice(string model, string serialNumber)
        {
            if (!new[] { "DF110", "SF600", "DC200", "DC550", "DC800" }.Contains(model))
                throw new ArgumentException("Unknown SelveRa model " + model, nameof(model));
            Model = model;
            SerialNumber = serialNumber;
            WhiteTile = Enumerable.Range(0, Points).Select(i => Math.Round(0.86 + 0.04 * i / 30.0, 4)).ToArray();
            _sample = Enumerable.Range(0, Points)
                .Select(i => 0.08 + 0.4 * Math.Exp(-Math.Pow((400 + 10 * i - 530) / 50.0, 2))).ToArray();
            _pty = new PseudoTerminal();
            _thread = new Thread(Serve) { IsBackground = true, Name = "SelveRa " + model };
            _thread.Start();
        }

        /// <summary>Starts a device of the given model on a new pseudo-terminal.</summary>
        public static SelveRaDevice Start(string model = "SF600", string serialNumber = "4711")
        {
            return new SelveRaDevice(model, serialNumber);
        }

        /// <summary>The port the driver opens, e.g. /dev/pts/4.</summary>
        public string PortPath => _pty.SlavePath;
        public string Model { get; }
        public string SerialNumber { get; }

        /// <summary>True reflectance of the sample on the port (SCI), 31 values for 400-700 nm.</summary>
        public double[] Sample
        {
            get { return _sample; }
            set
            {
                if (value == null || value.Length != Points) throw new ArgumentException("31 values, 400-700 nm");
                _sample = value;
            }
        }

        /// <summary>True SCI reflectance of the device's white tile; X reports it.</summary>
        public double[] WhiteTile { get; }

        /// <summary>Specular part that SCE leaves out of every reading.</summary>
        public double Gloss { get; set; } = 0.02;

        /// <summary>
        /// The next reply goes out damaged on the line: its third character (a status's calibration step)
        /// reads 'R', its checksum is the true reply's. A bare "?" gets the last reply again.
        /// </summary>
        public bool DamageNextReply { get; set; }

        /// <summary>Hours a white calibration stays valid (ZTY on DC550/DC800).</summary>
        public int CalibrationIntervalHours { get; set; } = 8;

        public char Specular { get; private set; } = 'I';
        public int Filter { get; private set; }
        public bool Calibrated => _calibration == 'R';
        public char CalibrationLed { get; private set; } = 'R';
        public char ServiceLed { get; private set; } = 'G';

        /// <summary>Command texts received (checksum and terminator removed), in order.</summary>
        public string[] Received
        {
            get { lock (_received) return _received.ToArray(); }
        }

        private bool HasLeds => Model == "SF600" || Model == "DC200";
        private bool HasExtendedStatus => Model == "DC550" || Model == "DC800";
        private bool HasWhiteReference => Model != "DF110";

        public void Stop()
        {
            _stop = true;
            _thread.Join(1000);
            _pty.Dispose();
        }

        public void Dispose() => Stop();

        private void Serve()
        {
            var fds = new[] { new PollFd { Fd = (int)_pty.Master.SafeFileHandle.DangerousGetHandle(), Events = PollIn } };
            var buffer = new byte[512];
            var line = new StringBuilder();
            while (!_stop)
            {
                fds[0].Revents = 0;
                if (poll(fds, 1, 50) <= 0) continue;
                int n;
                try
                {
                    n = (fds[0].Revents & PollIn) != 0 ? _pty.Master.Read(buffer, 0, buffer.Length) : 0;
                }
                catch (IOException)
                {
                    n = 0; // no one has the port open
                }
                if (n == 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                foreach (var c in Encoding.ASCII.GetString(buffer, 0, n))
                {
                    line.Append(c);
                    if (c != '\n' && line.ToString() != "?") continue;
                    var reply = Answer(line.ToString());
                    line.Clear();
                    var bytes = Encoding.ASCII.GetBytes(reply);
                    try
                    {
                        _pty.Master.Write(bytes, 0, bytes.Length);
                    }
                    catch (IOException)
                    {
                        // the port was closed before the reply
                    }
                }
            }
        }

        private static string CheckSum(string text)
        {
            return (text.Sum(c => (int)c) & 0xFFFF).ToString("X4");
        }

        private static string Frame(string text) => text + CheckSum(text) + ":\r\n";

        /// <summary>The reply to one received line; a line that is no framed command (the sync "*:" too) gets "?".</summary>
        private string Answer(string line)
        {
            if (line == "?") return _lastReply;
            if (line.Length < 7 || !line.EndsWith(":\r\n")) return "?:\r\n";
            var text = line.Substring(0, line.Length - 7);
            if (CheckSum(text) != line.Substring(line.Length - 7, 4)) return "?:\r\n";
            lock (_received) _received.Add(text);
            var reply = Execute(text);
            _lastReply = reply == null ? "?:\r\n" : Frame(reply);
            if (!DamageNextReply) return _lastReply;
            DamageNextReply = false;
            return _lastReply.Remove(2, 1).Insert(2, "R");
        }

        /// <summary>Runs a command on the device state; null when the model does not know it.</summary>
        private string Execute(string command)
        {
            var cmd = command.TrimEnd();
            if (cmd == "S") return Status();
            if (cmd == "TY") return Status() + "\r\n" + Identity();
            if (cmd == "ZTY") return HasExtendedStatus ? ExtendedStatus() : null;
            if (cmd == "HC") return Status() + "\r\n" + "xx" + "R" + Specular + "N" + Filter.ToString("000") + _calibration;
            if (cmd == "GI" || cmd == "GE")
            {
                Specular = cmd[1];
                return Status();
            }
            if (cmd == "R" || cmd == "R  y" || cmd == "RR" || cmd == "ZYRC")
            {
                _calibration = 'N';
                return Status();
            }
            if (cmd == "RT") return Status(); // transmission calibration: this device measures reflection only
            if (cmd == "B4R")
            {
                _calibration = 'B';
                return Status();
            }
            if (cmd == "W2R")
            {
                if (_calibration != 'B') return Status(calibrationError: true);
                _calibration = 'R';
                _calibrated = DateTime.Now;
                return Status() + Readings(WhiteTile, 10);
            }
            if (cmd.Length >= 5 && cmd[0] == 'M' && cmd.Contains("@R"))
            {
                var flashes = cmd.Substring(1, cmd.IndexOf('@') - 1);
                var interval = cmd.Substring(cmd.IndexOf("@R", StringComparison.Ordinal) + 2);
                if (!int.TryParse(flashes, out var n) || n < 1 || (interval != "10" && interval != "20")) return null;
                if (!Calibrated) return Status(calibrationError: true);
                return Status() + Readings(_sample, int.Parse(interval));
            }
            if (cmd.Length > 1 && cmd[0] == 'F' && int.TryParse(cmd.Substring(1).Trim(), out var position))
            {
                if (position > 3) return Status(filterError: true);
                Filter = position;
                return Status();
            }
            if (cmd == "X") return HasWhiteReference ? WhiteReference() : null;
            if (HasLeds && (cmd == "LCG" || cmd == "LCR"))
            {
                CalibrationLed = cmd[2];
                return Status();
            }
            if (HasLeds && (cmd == "LSG" || cmd == "LSY"))
            {
                ServiceLed = cmd[2];
                return Status();
            }
            return null;
        }

        /// <summary>
        /// 20 characters: [0] spec I/E, [1] aperture (N = LAV), [2] calibration, [3..5] filter, [6] trigger,
        /// [7] geometry, [8] calibration error, [9..13] firmware/viewer/measurement/spec/aperture errors,
        /// [14] filter error, [15] model letter, [16..19] firmware.
        /// </summary>
        private string Status(bool calibrationError = false, bool filterError = false)
        {
            var letter = Model == "DF110" ? 'r' : Model == "SF600" || Model == "DC800" ? 's' : 'c';
            return $"{Specular}N{_calibration}{Filter:000}xx{(calibrationError ? 'E' : 'x')}xxxxx{(filterError ? 'E' : 'x')}{letter}2.70";
        }

        private string Identity()
        {
            return "SelveRa".PadRight(20) + Model.PadRight(10) + new string(' ', 5) + "1.10 " +
                   SerialNumber.PadRight(10) + SerialNumber.PadRight(10) + "2.70";
        }

        private string ExtendedStatus()
        {
            var remaining = Calibrated
                ? Math.Max(0, CalibrationIntervalHours * 60 - (int)(DateTime.Now - _calibrated).TotalMinutes)
                : 0;
            var text = new StringBuilder(Status())
                .Append('0')                                        // [20] error code
                .Append(remaining.ToString("0000"))                 // [21..24] remaining minutes
                .Append('N')                                        // [25] detected aperture
                .Append("00").Append("02").Append("0")              // [26,27] flags, [28..29] flashes, [30]
                .Append('R').Append("00")                           // [31] reflection, [32,33]
                .Append(CalibrationIntervalHours.ToString("00"))    // [34..35] interval hours
                .Append('0')                                        // [36]
                .Append((Calibrated ? _calibrated : DateTime.MinValue).ToString("yyMMddHHmmss", Inv)); // [37..48]
            text.Append(' ', 429 - text.Length).Append(Specular).Append('N').Append('R');  // [429..431]
            text.Append(' ', 573 - text.Length).Append(SerialNumber.PadRight(10));        // [573..582]
            return text.ToString();
        }

        /// <summary>What the instrument reads from true values: its own gain curve, SCE without gloss.</summary>
        private double Reading(double[] values, int nm)
        {
            var i = Math.Min(Points - 1, Math.Max(0, (nm - 400) / 10));
            var value = Specular == 'E' ? Math.Max(0, values[i] - Gloss) : values[i];
            return value * (0.95 + 0.08 * i / 30.0);
        }

        /// <summary>Fields from 360 to 700 nm (the four below 400 nm are dummies), value x 1e5 in six digits.</summary>
        private string Readings(double[] values, int interval)
        {
            var text = new StringBuilder();
            for (int nm = 360, k = 0; nm <= 700; nm += interval, k++)
            {
                text.Append(k % 10 == 0 ? "\r\n" : ",");
                text.Append(Math.Min(999999, (int)Math.Round(Reading(values, nm) * 1e5)).ToString("000000"));
            }
            return text.ToString();
        }

        /// <summary>
        /// Status, a title line, then per component (SCI, SCE) five lines: the component letter with five
        /// header tokens, and the tile's 31 values in percent.
        /// </summary>
        private string WhiteReference()
        {
            var text = new StringBuilder(Status()).Append("\r\nWHITE REFERENCE ").Append(SerialNumber);
            foreach (var component in new[] { 'I', 'E' })
            {
                text.Append("\r\n").Append(component).Append(' ').Append(SerialNumber).Append(" 400 700 10 31");
                for (var i = 0; i < Points; i++)
                {
                    var value = component == 'E' ? WhiteTile[i] - Gloss : WhiteTile[i];
                    text.Append(i % 8 == 0 ? "\r\n" : " ").Append((value * 100).ToString("0.00", Inv));
                }
            }
            return text.Append("\r\n").ToString();
        }
    }
}
