// Stand-in for a CALLABEX instrument (the Variable driver's device) on a pseudo-terminal. It answers
// the serial JSON protocol (one JSON object per line) from its own state: clock, calibration,
// settings, statistics, worklist, stored measurements and received firmware. Byte formats it speaks
// (the plainest the driver's callers imply): download chunks are Base64 with a checksum that is the
// sum of the Base64 character codes; DFU chunks are Base64 with a checksum that is the sum of the
// bytes; a compact measurement is little-endian uint32 time, byte flags (1 motion fault, 2 contact
// okay), 3 floats (body temperature, body humidity, panel temperature), 6x31 float reflectances,
// 2 floats (coarseness, diffuse coarseness), 3 glints, graininess, 3x3 sparkling area/grade/intensity,
// float gloss 60 and int16 fluorescence; a histogram payload adds per camera angle uint32 count and
// values; a worklist item is int32 id, int32 order, byte has_msmt and three length-prefixed ASCII texts;
// worklist names come as ASCII texts each ended by a zero byte.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Stubs.Devices;

namespace Stubs.Variable
{
    public sealed class CallabexDevice : IDisposable
    {
        public sealed class WorklistEntry
        {
            public int Id, Order;
            public string Name, Label1, Label2;
            public byte[] Measurement;
        }

        private const int ChunkSize = 256;
        private readonly PseudoTerminal _pty = new PseudoTerminal();
        private readonly object _lock = new object();
        private volatile bool _disposed;
        private readonly Dictionary<int, byte[]> _calibrationRecords = new Dictionary<int, byte[]>();
        private List<(string payload, int checksum, int chunkEnd, int isLast)> _download;
        private int _downloadIndex;
        private readonly Dictionary<string, List<byte>> _dfuData = new Dictionary<string, List<byte>>();
        private readonly Dictionary<string, (int size, int checksum)> _dfuStart = new Dictionary<string, (int, int)>();
        private float[] _whiteFirst, _greenFirst;
        private byte[] _lastMeasurement, _lastHistograms;
        private int _nextId = 1;

        public CallabexDevice()
        {
            new Thread(Run) { IsBackground = true, Name = "CALLABEX stand-in" }.Start();
        }

        public string PortPath => _pty.SlavePath;

        // Identity
        public string Serial { get; set; } = "CBX000000042";
        public string FirmwareMain { get; set; } = "2.4.1";
        public string FirmwareSub { get; set; } = "1.7";
        public int ModelNumber { get; set; } = 101;
        public float BatteryVolts { get; set; } = 3.9f;
        public int BatteryPercent { get; set; } = 87;
        public int BatteryState { get; set; } = 1;
        /// <summary>Answer dev_info as seven lines instead of one payload line.</summary>
        public bool DeviceInfoAsLines { get; set; }

        // Clock: device time is the PC clock plus this offset.
        public TimeSpan ClockOffset { get; set; }
        /// <summary>False: the device keeps its own clock when asked to set the time.</summary>
        public bool AcceptsTimeSet { get; set; } = true;
        public DateTime Now => DateTime.UtcNow + ClockOffset;

        public int DeviceType { get; set; }
        public long DeviceTypeToken { get; set; } = 4711;
        public bool PinsPressed { get; set; }
        public string DiagnosticFault { get; set; }

        // Settings
        public string WorklistKey1 { get; set; } = "Batch";
        public string WorklistKey2 { get; set; } = "Line";
        public int CalibrationLimit { get; set; } = 1440;
        public int VerificationLimit { get; set; } = 480;
        /// <summary>The device keeps its validity periods at or below 30 days.</summary>
        public const int MaxLimitMinutes = 43200;
        public bool SilentMode { get; set; }
        public bool ForceNoStrict { get; set; }
        public bool ScanOnContact { get; set; }

        // Calibration and statistics
        public float CalibrationThreshold { get; set; } = 0.02f;
        public DateTime ManufacturerCalibration { get; set; } = DateTime.UtcNow.AddDays(-100);
        public DateTime? UserCalibration { get; set; }
        public DateTime? UserVerification { get; set; }
        public bool LastCalibrationOk { get; private set; }
        public bool LastVerificationOk { get; private set; }
        public int CalibrationBatteryMilliVolts { get; private set; }
        public int VerificationBatteryMilliVolts { get; private set; }
        public uint LifetimeScans { get; private set; }
        public uint HumidScans { get; private set; }
        public uint DropCount { get; private set; }
        public DateTime? LastDrop { get; private set; }

        /// <summary>What the device measures next.</summary>
        public CallabexSample Sample { get; set; } = new CallabexSample(0.5f);
        public List<WorklistEntry> Worklist { get; } = new List<WorklistEntry>();

        /// <summary>The download chunk at this index goes out once with a wrong checksum.</summary>
        public int? CorruptChunkAt { get; set; }
        public int ChunksResent { get; private set; }
        public byte[] MainFirmware { get; private set; }
        public byte[] SecondaryFirmware { get; private set; }
        public List<string> Received { get; } = new List<string>();

        public void RecordDrop()
        {
            DropCount++;
            LastDrop = Now;
        }

        public void AddWorklistItem(string name, string label1 = null, string label2 = null)
        {
            lock (_lock) Worklist.Add(new WorklistEntry { Id = _nextId++, Order = Worklist.Count + 1, Name = name, Label1 = label1, Label2 = label2 });
        }

        public void Dispose()
        {
            _disposed = true;
            _pty.Dispose();
        }

        private void Run()
        {
            var line = new List<byte>();
            var buffer = new byte[4096];
            while (!_disposed)
            {
                int n;
                try
                {
                    n = _pty.Master.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    // No slave side open (the driver closes the port after each command).
                    Thread.Sleep(10);
                    continue;
                }
                if (n <= 0) { Thread.Sleep(10); continue; }
                for (var i = 0; i < n; i++)
                {
                    if (buffer[i] != (byte)'\n') { line.Add(buffer[i]); continue; }
                    var text = Encoding.ASCII.GetString(line.ToArray()).Trim();
                    line.Clear();
                    if (text.Length == 0) continue;
                    lock (_lock)
                    {
                        Received.Add(text);
                        try { Handle(JsonDocument.Parse(text).RootElement); }
                        catch (JsonException) { Error(0x100, "Invalid JSON", text); }
                    }
                }
            }
        }

        private void Write(params object[] replies)
        {
            var text = string.Concat(replies.Select(r => (r as string ?? JsonSerializer.Serialize(r)) + "\n"));
            try
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                _pty.Master.Write(bytes, 0, bytes.Length);
                _pty.Master.Flush();
            }
            catch (IOException) { }
        }

        private void Error(int code, string title, string message) => Write(new { cmd = "error", code, title, message });

        private static uint Unix(DateTime utc) => (uint)new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();

        private static bool Has(JsonElement e, string key) => e.TryGetProperty(key, out _);

        private static int? Int(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind != JsonValueKind.Null
                ? v.ValueKind == JsonValueKind.True ? 1 : v.ValueKind == JsonValueKind.False ? 0 : v.GetInt32()
                : null;

        private static string Str(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        private void Handle(JsonElement r)
        {
            var cmd = Str(r, "cmd");
            switch (cmd)
            {
                case "dev_info": DeviceInfo(); break;
                case "time":
                    if (Has(r, "timestamp") && AcceptsTimeSet)
                        ClockOffset = DateTimeOffset.FromUnixTimeSeconds(r.GetProperty("timestamp").GetInt64()).UtcDateTime - DateTime.UtcNow;
                    Write(new { cmd, current_time = Unix(Now) });
                    break;
                case "cal": Write(CalibrationInfo()); break;
                case "contacts": Write(new { cmd, status = PinsPressed ? 1 : 0 }); break;
                case "diags": Write(new { cmd, diag_result = DiagnosticFault ?? "ok" }); break;
                case "stats":
                    Write(new
                    {
                        cmd, last_cal_ok = LastCalibrationOk, last_vfy_ok = LastVerificationOk, last_cal_on_usb = true, last_vfy_on_usb = true,
                        cal_batt_mv = CalibrationBatteryMilliVolts, vfy_batt_mv = VerificationBatteryMilliVolts, lifetime_scans = LifetimeScans,
                        humid_count = HumidScans, drop_count = DropCount, drop_last_ts = LastDrop.HasValue ? Unix(LastDrop.Value) : 0
                    });
                    break;
                case "device_type":
                    if (Has(r, "dt") && Int(r, "Token") == DeviceTypeToken) DeviceType = Int(r, "dt").Value;
                    Write(new { cmd, dt = DeviceType, Token = Has(r, "Token") ? r.GetProperty("Token").GetInt64() : 0 });
                    break;
                case "settings": Settings(r); break;
                case "measure": Measure(Int(r, "m_type") ?? 0, Int(r, "id") ?? 0); break;
                case "download":
                    if (Has(r, "ack")) Acknowledge(Int(r, "ack") == 1);
                    else Download(Int(r, "dl_type") ?? 0, Int(r, "id"), Int(r, "histo") == 1);
                    break;
                case "worklist": WorklistCommand(r); break;
                case "dfu": case "dfu_bgm": case "dfu_wlnames": Dfu(cmd, r); break;
                default: Error(0x102, "Command not found", $"unknown command '{cmd}'"); break;
            }
        }

        private void DeviceInfo()
        {
            var parts = new object[]
            {
                new { cmd = "ser", serial = Serial },
                new { cmd = "fw_ver", main = FirmwareMain, sub = FirmwareSub },
                new { cmd = "batt", volts = BatteryVolts, percent = BatteryPercent, state = BatteryState },
                CalibrationInfo(),
                new { cmd = "time", current_time = Unix(Now) },
                new { cmd = "model", model_no = ModelNumber },
                new { cmd = "lib", version = 7, timestamp = Unix(new DateTime(2024, 3, 1)) }
            };
            // A multi-line reply is ended by a blank line.
            if (DeviceInfoAsLines) Write(parts.Concat(new object[] { "" }).ToArray());
            else Write(new { payload = parts }, "");
        }

        private static uint MinutesLeft(DateTime? since, int limit, DateTime now) =>
            since.HasValue ? (uint)Math.Max(0, limit - (int)(now - since.Value).TotalMinutes) : 0;

        private object CalibrationInfo() => new
        {
            cmd = "cal", is_valid = UserCalibration.HasValue, mfr_cal = Unix(ManufacturerCalibration),
            usr_cal = UserCalibration.HasValue ? Unix(UserCalibration.Value) : 0,
            vrfy_cal = UserVerification.HasValue ? Unix(UserVerification.Value) : 0,
            usr_cal_due = MinutesLeft(UserCalibration, CalibrationLimit, Now),
            usr_vrfy_due = MinutesLeft(UserVerification, VerificationLimit, Now)
        };

        private void Settings(JsonElement r)
        {
            WorklistKey1 = Str(r, "wli_key1") ?? WorklistKey1;
            WorklistKey2 = Str(r, "wli_key2") ?? WorklistKey2;
            CalibrationLimit = Math.Min(MaxLimitMinutes, Int(r, "usr_cal_limit") ?? CalibrationLimit);
            VerificationLimit = Math.Min(MaxLimitMinutes, Int(r, "usr_vrfy_limit") ?? VerificationLimit);
            SilentMode = (Int(r, "silent_mode") ?? (SilentMode ? 1 : 0)) == 1;
            ForceNoStrict = (Int(r, "force_no_strict") ?? (ForceNoStrict ? 1 : 0)) == 1;
            ScanOnContact = (Int(r, "scan_on_contact") ?? (ScanOnContact ? 1 : 0)) == 1;
            Write(new
            {
                cmd = "settings", wli_key1 = WorklistKey1, wli_key2 = WorklistKey2, usr_cal_limit = CalibrationLimit,
                usr_vrfy_limit = VerificationLimit, silent_mode = SilentMode, force_no_strict = ForceNoStrict, scan_on_contact = ScanOnContact
            });
        }

        private void Measure(int type, int id)
        {
            WorklistEntry entry = null;
            switch (type)
            {
                case 6: _whiteFirst = (float[])Sample.Reflectance.Clone(); break;
                case 7: _greenFirst = (float[])Sample.Reflectance.Clone(); break;
                case 8: case 9:
                    var first = type == 8 ? _whiteFirst : _greenFirst;
                    var passed = first != null && first.Zip(Sample.Reflectance, (a, b) => Math.Abs(a - b)).Average() <= CalibrationThreshold;
                    if (type == 8) { LastCalibrationOk = passed; CalibrationBatteryMilliVolts = (int)(BatteryVolts * 1000); }
                    else { LastVerificationOk = passed; VerificationBatteryMilliVolts = (int)(BatteryVolts * 1000); }
                    if (!passed) { Error(275, "Calibration failed", "Outside of threshold"); return; }
                    if (type == 8) UserCalibration = Now; else UserVerification = Now;
                    // Download calibration ids: FieldWhite = 4, FieldGreen = 5.
                    _calibrationRecords[type == 8 ? 4 : 5] = Compact(Sample);
                    break;
                default:
                    if (MinutesLeft(UserCalibration, CalibrationLimit, Now) == 0) { Error(0x110, "Not calibrated", "The device must be calibrated first"); return; }
                    if (type == 1 && (entry = Worklist.FirstOrDefault(w => w.Id == id)) == null) { Error(0x10D, "Worklist request failed", $"no item {id}"); return; }
                    LifetimeScans++;
                    if (Sample.BodyHumidity > 80) HumidScans++;
                    if (entry != null) entry.Measurement = Compact(Sample);
                    else { _lastMeasurement = Compact(Sample); _lastHistograms = Histograms(Sample); }
                    break;
            }
            var contact = Sample.PanelContactOkay ? 1 : 0;
            Write(new { cmd = "measure", stage = 1, status = contact, angle = 45, angle_txt = "45", msg = "spectral", is_last = false },
                  new { cmd = "measure", stage = 2, status = 1, angle = 45, angle_txt = "45", msg = "images", is_last = false },
                  new { cmd = "measure", stage = 3, status = 1, angle = 0, angle_txt = "", msg = "done", is_last = true });
        }

        private byte[] Compact(CallabexSample s)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(Unix(Now));
                w.Write((byte)((s.MotionFault ? 1 : 0) | (s.PanelContactOkay ? 2 : 0)));
                foreach (var f in new[] { s.BodyTemperature, s.BodyHumidity, s.PanelTemperature }.Concat(s.Reflectance)
                             .Concat(new[] { s.Coarseness, s.DiffuseCoarseness }).Concat(s.Glints).Concat(new[] { s.Graininess })
                             .Concat(s.SparklingArea).Concat(s.SparklingGrade).Concat(s.SparklingIntensity).Concat(new[] { s.Gloss60 }))
                    w.Write(f);
                w.Write(s.Fluorescence);
            }
            return stream.ToArray();
        }

        private static byte[] Histograms(CallabexSample s)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
                foreach (var h in s.Histograms) { w.Write((uint)h.Length); foreach (var v in h) w.Write(v); }
            return stream.ToArray();
        }

        private static byte[] ItemHeader(WorklistEntry e)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(e.Id);
                w.Write(e.Order);
                w.Write((byte)(e.Measurement != null ? 1 : 0));
                foreach (var text in new[] { e.Name, e.Label1, e.Label2 })
                {
                    var bytes = Encoding.ASCII.GetBytes(text ?? "");
                    w.Write((byte)bytes.Length);
                    w.Write(bytes);
                }
            }
            return stream.ToArray();
        }

        private void Download(int type, int? id, bool histogram)
        {
            // Each record ends with chunk_end; last measurement (0), worklist records (1), calibration (2).
            var records = new List<byte[]>();
            if (type == 0 && _lastMeasurement != null)
                records.Add(histogram ? _lastMeasurement.Concat(_lastHistograms).ToArray() : _lastMeasurement);
            if (type == 1)
                records.AddRange(Worklist.Where(w => w.Measurement != null && (id == null || w.Id == id)).Select(w => ItemHeader(w).Concat(w.Measurement).ToArray()));
            if (type == 2 && id.HasValue && _calibrationRecords.TryGetValue(id.Value, out var record))
                records.Add(record);
            if (records.Count == 0) { Error(0x10E, "No data", "Nothing to download"); return; }
            StartDownload(records.SelectMany(r => Chunks(r)).ToList());
        }

        private static IEnumerable<(byte[], bool)> Chunks(byte[] record)
        {
            for (var i = 0; i == 0 || i < record.Length; i += ChunkSize)
                yield return (record.Skip(i).Take(ChunkSize).ToArray(), i + ChunkSize >= record.Length);
        }

        private void StartDownload(List<(byte[] bytes, bool end)> chunks)
        {
            _download = chunks.Select((c, i) =>
            {
                var payload = Convert.ToBase64String(c.bytes);
                return (payload, payload.Sum(ch => (int)ch), c.end ? 1 : 0, i == chunks.Count - 1 ? 1 : 0);
            }).ToList();
            _downloadIndex = 0;
            SendChunk(false);
        }

        private void Acknowledge(bool accepted)
        {
            if (_download == null) return;
            if (accepted) _downloadIndex++;
            else ChunksResent++;
            // The acknowledgement of the last chunk gets no reply.
            if (_downloadIndex >= _download.Count) { _download = null; return; }
            SendChunk(!accepted);
        }

        private void SendChunk(bool resend)
        {
            var c = _download[_downloadIndex];
            var checksum = c.checksum;
            if (!resend && CorruptChunkAt == _downloadIndex) { CorruptChunkAt = null; checksum++; }
            Write(new { cmd = "download", payload = c.payload, checksum, chunk_end = c.chunkEnd, is_last = c.isLast });
        }

        private object Item(WorklistEntry e) => e == null
            ? new { cmd = "worklist", name = (string)null, lbl1 = (string)null, lbl2 = (string)null, id = -1, order = -1, has_msmt = 0 }
            : new { cmd = "worklist", name = e.Name, lbl1 = e.Label1, lbl2 = e.Label2, id = e.Id, order = e.Order, has_msmt = e.Measurement != null ? 1 : 0 };

        private void Renumber()
        {
            for (var i = 0; i < Worklist.Count; i++) Worklist[i].Order = i + 1;
        }

        private void WorklistCommand(JsonElement r)
        {
            var id = Int(r, "id");
            var entry = Worklist.FirstOrDefault(w => w.Id == id);
            if (Has(r, "clear_all")) Worklist.Clear();
            else if (Has(r, "delete")) { Worklist.RemoveAll(w => w.Id == Int(r, "delete")); Renumber(); }
            else if (Has(r, "order"))
            {
                if (entry != null)
                {
                    entry.Name = Str(r, "name") ?? entry.Name;
                    entry.Label1 = Str(r, "lbl1") ?? entry.Label1;
                    entry.Label2 = Str(r, "lbl2") ?? entry.Label2;
                    if (Int(r, "order") is int order)
                    {
                        Worklist.Remove(entry);
                        Worklist.Insert(Math.Clamp(order - 1, 0, Worklist.Count), entry);
                        Renumber();
                    }
                }
                Write(Item(entry));
                return;
            }
            else if (Has(r, "name"))
            {
                entry = new WorklistEntry { Id = _nextId++, Order = Worklist.Count + 1, Name = Str(r, "name"), Label1 = Str(r, "lbl1"), Label2 = Str(r, "lbl2") };
                Worklist.Add(entry);
                Write(Item(entry));
                return;
            }
            else if (id.HasValue) { Write(Item(entry)); return; }

            // The list goes out one item per chunk; an empty list is one empty chunk.
            StartDownload(Worklist.Count == 0
                ? new List<(byte[], bool)> { (new byte[0], true) }
                : Worklist.Select(w => (ItemHeader(w), true)).ToList());
        }

        private void Dfu(string cmd, JsonElement r)
        {
            if (Int(r, "start") == 1)
            {
                _dfuStart[cmd] = (Int(r, "size").Value, Int(r, "checksum").Value);
                _dfuData[cmd] = new List<byte>();
                Write(new { cmd, response = "start_ack" });
            }
            else if (Str(r, "data") is string data)
            {
                var bytes = Convert.FromBase64String(data);
                var good = bytes.Sum(b => (int)b) == Int(r, "checksum");
                if (good) _dfuData[cmd].AddRange(bytes);
                Write(new { cmd, response = good ? "ack" : "nack" });
            }
            else if (Int(r, "end") == 1)
            {
                var (size, checksum) = _dfuStart[cmd];
                var image = _dfuData[cmd].Take(size).ToArray();
                if (image.Length != size || image.Sum(b => (int)b) != checksum) { Write(new { cmd, response = "end_nack" }); return; }
                switch (cmd)
                {
                    case "dfu": MainFirmware = image; break;
                    case "dfu_bgm":
                        SecondaryFirmware = image;
                        Write(new { cmd, response = "bgm_dfu", bgm_dfu_percent = 0, status = 0 },
                              new { cmd, response = "bgm_dfu", bgm_dfu_percent = 50, status = 0 },
                              new { cmd, response = "bgm_dfu", bgm_dfu_percent = 100, status = 1 });
                        return;
                    case "dfu_wlnames":
                        Worklist.Clear();
                        foreach (var name in Encoding.ASCII.GetString(image).Split('\0').Where(n => n.Length > 0))
                            Worklist.Add(new WorklistEntry { Id = _nextId++, Order = Worklist.Count + 1, Name = name });
                        break;
                }
                Write(new { cmd, response = "end_ack" });
            }
        }
    }
}
