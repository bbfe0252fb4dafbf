// Stand-in for a Mettler Toledo balance on a serial line, speaking the MT-SICS commands the Mettler
// plug-in (016) sends. It sits on the master side of a new pseudo-terminal; the plug-in opens PortPath.
// A caller puts a load on the pan (Load, grams); the balance tares, takes a preset tare and streams
// the net weight after SIR at the rate UPD sets.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Stubs.Devices;

namespace Stubs.Scales
{
    public sealed class MettlerBalance : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int Fd; public short Events; public short Revents; }

        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint nfds, int timeout);

        private const short POLLIN = 1;
        private readonly PseudoTerminal _pty = new PseudoTerminal();
        private readonly object _lock = new object();
        private readonly Thread _reader, _streamer;
        private volatile bool _stopped;
        private double _load, _tare, _lastStreamed = double.NaN;
        private int _updatesPerSecond = 10;
        private bool _streaming;

        /// <summary>Software version and type definition number, the two words of the I3 reply.</summary>
        public const string SoftwareVersion = "2.10", TypeDefinition = "10.28.0.493.142";

        /// <summary>Serial number, in the reply to a reset (@).</summary>
        public const string SerialNumber = "1125352437";

        private MettlerBalance()
        {
            _reader = new Thread(ReadCommands) { IsBackground = true, Name = "Mettler stand-in" };
            _streamer = new Thread(Stream) { IsBackground = true, Name = "Mettler stand-in stream" };
            _reader.Start();
            _streamer.Start();
        }

        /// <summary>Starts a balance on a new pseudo-terminal.</summary>
        public static MettlerBalance Start() => new MettlerBalance();

        /// <summary>The serial port to give the plug-in, e.g. /dev/pts/5.</summary>
        public string PortPath => _pty.SlavePath;

        /// <summary>Grams on the pan.</summary>
        public double Load
        {
            get { lock (_lock) return _load; }
            set { lock (_lock) _load = value; }
        }

        /// <summary>Milliseconds the balance takes to answer each command (0: at once).</summary>
        public int ReplyDelay { get; set; }

        /// <summary>True while the balance sends a weight at every update (after SIR, until S or @).</summary>
        public bool Streaming
        {
            get { lock (_lock) return _streaming; }
        }

        public void Stop()
        {
            _stopped = true;
            _reader.Join();
            _streamer.Join();
            _pty.Dispose();
        }

        public void Dispose() => Stop();

        private static string Grams(double weight) =>
            weight.ToString("F2", CultureInfo.InvariantCulture).PadLeft(10) + " g";

        private void Send(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            lock (_pty) _pty.Master.Write(bytes, 0, bytes.Length);
        }

        private void ReadCommands()
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            var fd = new PollFd { Fd = (int)_pty.Master.SafeFileHandle.DangerousGetHandle(), Events = POLLIN };
            while (!_stopped)
            {
                fd.Revents = 0;
                if (poll(ref fd, 1, 50) <= 0) continue;
                if ((fd.Revents & POLLIN) == 0)
                {
                    // No one has the port open (hang-up): wait for the plug-in to open it again.
                    Thread.Sleep(50);
                    continue;
                }
                var count = _pty.Master.Read(buffer, 0, buffer.Length);
                foreach (var c in Encoding.ASCII.GetString(buffer, 0, count))
                {
                    if (c == '\n')
                    {
                        Answer(line.ToString().Trim('\r', ' '));
                        line.Clear();
                    }
                    else line.Append(c);
                }
            }
        }

        private void Answer(string command)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            Thread.Sleep(ReplyDelay);
            string reply;
            lock (_lock)
            {
                switch (words[0])
                {
                    case "@":
                        // Reset: back to the state after switching on, without zeroing.
                        _streaming = false;
                        _tare = 0;
                        reply = "I4 A \"" + SerialNumber + "\"";
                        break;
                    case "I3":
                        reply = "I3 A \"" + SoftwareVersion + " " + TypeDefinition + "\"";
                        break;
                    case "K":
                        reply = "K A";
                        break;
                    case "UPD" when words.Length > 1 && int.TryParse(words[1], out var rate) && rate > 0:
                        _updatesPerSecond = rate;
                        reply = "UPD A";
                        break;
                    case "SIR":
                        _streaming = true;
                        _lastStreamed = double.NaN;
                        return;
                    case "S":
                        _streaming = false;
                        reply = "S S " + Grams(_load - _tare);
                        break;
                    case "T":
                        _tare = _load;
                        reply = "T S " + Grams(_tare);
                        break;
                    case "TA" when words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var preset):
                        _tare = preset;
                        reply = "TA A " + Grams(_tare);
                        break;
                    case "TAC":
                        _tare = 0;
                        reply = "TAC A";
                        break;
                    default:
                        reply = "ES";
                        break;
                }
            }
            Send(reply);
        }

        private void Stream()
        {
            while (!_stopped)
            {
                string line = null;
                int period;
                lock (_lock)
                {
                    period = 1000 / _updatesPerSecond;
                    if (_streaming)
                    {
                        // Dynamic while the weight moves, stable once it repeats.
                        var net = Math.Round(_load - _tare, 2);
                        line = (net == _lastStreamed ? "S S " : "S D ") + Grams(net);
                        _lastStreamed = net;
                    }
                }
                if (line != null) Send(line);
                Thread.Sleep(period);
            }
        }
    }
}
