/*
 * Holds serial port parameters for the instrument and fills them from defaults, from a
 * comma-separated key=value string, or from a config file that is reread when its write time
 * changes. Both the string constructor and CheckConfig feed text through Initialize. Initialize
 * overwrites only the keys it recognizes, so later text wins over earlier text and over the
 * defaults. The abstract Clone copies settings, and the serial subclass is the concrete form
 * shown.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace AN.Drivers.SelveRa.Info
{
    public abstract class SelveRaPortSettings
    {
        #region Fields

        /// <summary>
        /// Path and write time of the last config file applied by CheckConfig; they decide whether
        /// the file is read again.
        /// </summary>
        private string _configFile;
        private DateTime _configFileLastWriteTime;
        private string _portName;
        /// <summary>
        /// Null until EnableSyncRequest is set, which lets the getter fall back to SyncTimeout.
        /// </summary>
        private bool? _enableSyncRequest;

        #endregion
        #region Constructors

        /// <summary>
        /// Defaults are no parity, 19200 baud, 8 data bits, one stop bit, read timeout 10, and
        /// write and sync timeout 2; PortNumber starts at 0.
        /// </summary>
        protected SelveRaPortSettings(Parity parityBits = Parity.None, int baudRate = 19200, byte dataBits = 8,
                                        StopBits stopBits = StopBits.One, int readtimeout = 10, int writetimeout = 2, int synctimeout = 2)
        {
            ParityBits = parityBits;
            BaudRate = baudRate;
            DataBits = dataBits;
            StopBits = stopBits;
            ReadTimeout = readtimeout;
            WriteTimeout = writetimeout;
            SyncTimeout = synctimeout;
        }

        /// <summary>
        /// Chains to the default constructor first so unparsed keys keep the defaults, with
        /// StopBits.One as the stop-bit default.
        /// </summary>
        protected SelveRaPortSettings(string arguments)
            : this()
        {
            Initialize(arguments);
        }

        #endregion
        #region Properties

        public Parity ParityBits { get; set; }
        public int BaudRate { get; set; }
        public byte DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public int ReadTimeout { get; set; }
        /// <summary>
        /// Follows SyncTimeout (on when positive, also when set later in an object initializer)
        /// unless set explicitly.
        /// </summary>
        public bool EnableSyncRequest
        {
            get { return _enableSyncRequest ?? SyncTimeout > 0; }
            set { _enableSyncRequest = value; }
        }
        public int WriteTimeout { get; set; }
        public int SyncTimeout { get; set; }

        /// <summary>
        /// Built from PortNumber, so port 3 yields "COM3" and an unset number yields "COM0", unless
        /// the OS port name is set where it is a path, e.g. /dev/ttyUSB0. Clone does not copy it.
        /// </summary>
        public string PortName
        {
            get { return _portName ?? string.Format("COM{0}", PortNumber); }
            set { _portName = value; }
        }

        public short PortNumber { get; set; }
        public bool InXonXoff { get; set; }
        public bool OutXonXoff { get; set; }
        public bool OutCtsFlow { get; set; }
        public Handshake? Handshake { get; set; }
        public bool? RtsEnable { get; set; }
        public bool? DtrEnable { get; set; }

        #endregion
        #region Methods

        public abstract SelveRaPortSettings Clone();

        private void Initialize(string arguments)
        {
            if (!string.IsNullOrWhiteSpace(arguments))
            {
                // Example: "Baud=9600, Parity=EVEN, foo=1" is split at commas, trimmed and
                // lowercased, giving BaudRate 9600 and Parity.Even, while the unknown foo key is
                // ignored.
                foreach (string rawparam in arguments.Split(','))
                {
                    string param = rawparam.Trim().ToLower();
                    if (param.StartsWith("timeout="))
                    {
                        // Numeric and boolean keys whose value fails to parse leave the property
                        // unchanged.
                        int timeout;
                        if (int.TryParse(param.Substring(8), out timeout))
                            ReadTimeout = timeout;
                    }
                    else if (param.StartsWith("baud="))
                    {
                        int baud;
                        if (int.TryParse(param.Substring(5), out baud))
                            BaudRate = baud;
                    }
                    else if (param.StartsWith("parity="))
                    {
                        // Unlike the numeric keys, an unrecognized parity value resets ParityBits
                        // to None instead of keeping the earlier value.
                        switch (param.Substring(7))
                        {
                            case "odd":
                                ParityBits = Parity.Odd;
                                break;
                            case "even":
                                ParityBits = Parity.Even;
                                break;
                            case "mark":
                                ParityBits = Parity.Mark;
                                break;
                            case "space":
                                ParityBits = Parity.Space;
                                break;
                            default:
                                ParityBits = Parity.None;
                                break;
                        }
                    }
                    else if (param.StartsWith("databits="))
                    {
                        byte dataBits;
                        if (byte.TryParse(param.Substring(9), out dataBits))
                            DataBits = dataBits;
                    }
                    else if (param.StartsWith("stopbits="))
                    {
                        StopBits stopBits;
                        // Names match ignoring case, such as one or two; Enum.TryParse also
                        // accepts numeric text.
                        if (Enum.TryParse(param.Substring(9), true, out stopBits))
                            StopBits = stopBits;
                    }
                    else if (param.StartsWith("inxonxoff="))
                    {
                        bool inxon;
                        if (bool.TryParse(param.Substring(10), out inxon))
                            InXonXoff = inxon;
                    }
                    else if (param.StartsWith("outxonxoff="))
                    {
                        bool outxon;
                        if (bool.TryParse(param.Substring(11), out outxon))
                            OutXonXoff = outxon;
                    }
                    else if (param.StartsWith("outctsflow="))
                    {
                        bool outcts;
                        if (bool.TryParse(param.Substring(11), out outcts))
                            OutCtsFlow = outcts;
                    }
                    else if (param.StartsWith("handshake="))
                    {
                        // Only the three listed names set a handshake; any other value clears
                        // Handshake to null, even if an earlier line set it.
                        switch (param.Substring(10))
                        {
                            case "rts_control_handshake":
                                Handshake = System.IO.Ports.Handshake.RequestToSend;
                                break;
                            case "rts_xonxoff_handshake":
                                Handshake = System.IO.Ports.Handshake.RequestToSendXOnXOff;
                                break;
                            case "xonxoff_control_handshake":
                                Handshake = System.IO.Ports.Handshake.XOnXOff;
                                break;
                            default:
                                Handshake = null;
                                break;
                        }
                    }
                    else if (param.StartsWith("rtsenable="))
                    {
                        bool rtsenable;
                        if (bool.TryParse(param.Substring(10), out rtsenable))
                            RtsEnable = rtsenable;
                    }
                    else if (param.StartsWith("dtrenable="))
                    {
                        bool dtrenable;
                        if (bool.TryParse(param.Substring(10), out dtrenable))
                            DtrEnable = dtrenable;
                    }
                }
            }
        }

        public void CheckConfig(string configFile)
        {
            // update config file, if changed
            if (!configFile.Equals(_configFile, StringComparison.InvariantCultureIgnoreCase))
            {
                _configFile = configFile;
                _configFileLastWriteTime = DateTime.MinValue;
            }

            // A missing file changes nothing and the stored time is kept, so the file is read once
            // it appears.
            if (File.Exists(_configFile))
            {
                var fi = new FileInfo(_configFile);
                // Any change in write time, earlier or later, triggers a reread; an unchanged file
                // is not reparsed on repeated calls.
                if (fi.LastWriteTime != _configFileLastWriteTime)
                {
                    _configFileLastWriteTime = fi.LastWriteTime;

                    // Each line is applied in turn, so a key on a later line overrides the same
                    // key on an earlier one. Values from a previous read stay unless a line sets
                    // them again.
                    foreach (string line in File.ReadAllLines(_configFile))
                    {
                        Initialize(line);
                    }
                }
            }
        }

        public void UpdatePort(short portNumber)
        {
            // PortName follows the new number only while no explicit name has been set.
            PortNumber = portNumber;
        }

        #endregion
    }

    public class SelveRaPortSettingsSerial : SelveRaPortSettings
    {
        /// <summary>
        /// Passes the same values as the base defaults.
        /// </summary>
        public SelveRaPortSettingsSerial()
            : base(Parity.None, 19200, 8, StopBits.One, 10, 2, 2) { }

        /// <summary>
        /// Starts from the base defaults, then applies the argument string.
        /// </summary>
        public SelveRaPortSettingsSerial(string arguments)
            : base(arguments) { }

        public override SelveRaPortSettings Clone()
        {
            // EnableSyncRequest is assigned its current value, so the copy keeps a fixed flag
            // instead of following its own SyncTimeout. The config file path and write time are
            // not copied.
            return new SelveRaPortSettingsSerial
                {
                    BaudRate = this.BaudRate,
                    DataBits = this.DataBits,
                    DtrEnable = this.DtrEnable,
                    EnableSyncRequest = this.EnableSyncRequest,
                    Handshake = this.Handshake,
                    InXonXoff = this.InXonXoff,
                    OutCtsFlow = this.OutCtsFlow,
                    OutXonXoff = this.OutXonXoff,
                    ParityBits = this.ParityBits,
                    PortNumber = this.PortNumber,
                    ReadTimeout = this.ReadTimeout,
                    RtsEnable = this.RtsEnable,
                    StopBits = this.StopBits,
                    SyncTimeout = this.SyncTimeout,
                    WriteTimeout = this.WriteTimeout
                };
        }
    }
}
