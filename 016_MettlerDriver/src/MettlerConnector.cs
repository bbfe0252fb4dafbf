/*
 * Drives a serial scale. The constructor hooks the port's DataReceived event to a parser, and
 * Connect opens the port and sends a start-up command sequence. Incoming text is parsed under one
 * shared lock into firmware and serial number, weight readings and tare replies. Results leave
 * through the ConnectionChanged and WeightReceived events and through fields that the waiting
 * loops in IsConnected and Tare poll. Tare must run without holding the lock, because its wait
 * depends on the receive handler setting the tare flag.
 */
using AN.InstrumentManager.Common.Enums;
using AN.MM.Scale.Shared;
using AN.MM.Scale.Shared.EventArgs;
using AN.MM.Scale.Shared.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Mettler.Driver
{
    public class MettlerConnector : IDisposable
    {
        #region Fields
        private const int defaultBaudRate = 9600;
        private const Parity defaultParity = Parity.None;
        private const int defaultDataBits = 8;

        public event EventHandler<WeightReceivedEventArgs> WeightReceived;

        public event EventHandler<System.EventArgs> ConnectionChanged;

        public string FirmwareVersion { get; protected set; }

        public string SerialNumber { get; protected set; }

        private SerialPort serialPort;

        private double _taredAt;
        /// <summary>
        /// Starts at double.MaxValue so any realistic first reading differs from it and is
        /// reported; after that, only changed values raise WeightReceived.
        /// </summary>
        private double _previousWeightValue = double.MaxValue;

        /// <summary>
        /// Set by the parser when a tare reply arrives and cleared at the end of Tare, so each Tare
        /// call waits for a reply of its own.
        /// </summary>
        private bool _hasTared;

        /// <summary>
        /// Holds a trailing line that arrived without its closing carriage return; it is prefixed
        /// to the next read so a reply split across two events is parsed once, whole.
        /// </summary>
        private string _lastReceivedString;

        #endregion

        /// <summary>
        /// Serialises Connect, SetTargetWeight and every parse, whether it comes from the receive
        /// event or from ReadSerialInfo.
        /// </summary>
        private object synclock = new object();

        #region Constructor
        public MettlerConnector(string portNumber)
        {
            serialPort = new SerialPort(portNumber, defaultBaudRate, defaultParity, defaultDataBits);
            serialPort.DataReceived += SerialPort_DataReceived;
        }
        #endregion

        #region Public Methods
        public bool Connect()
        {
            lock (synclock)
            {
                // Returns true at once, without resending the start-up commands, when the port is
                // open and a serial number is known; otherwise this check itself waits about a
                // second before opening.
                if (IsConnected()) return true;

                try
                {
                    serialPort.Open(); 
                }
                catch (UnauthorizedAccessException)
                {
                    // Only an access-denied error becomes false; any other exception from Open
                    // reaches the caller.
                    return false;
                }

                SendCommand("TAC");
                SendCommand("UPD 5");
                // The I3 reply fills in FirmwareVersion and SerialNumber, which IsConnected needs
                // before it reports true.
                SendCommand("I3");

                SendCommand("SIR");
                SendCommand("K 3");
                // Parses any reply already buffered while the lock is held, since the receive
                // handler cannot run until the lock is released; it does nothing once the serial
                // number is known.
                ReadSerialInfo();
            }

            // Polled outside the lock, so a later I3 reply is parsed by the DataReceived handler.
            return IsConnected();
        }

        public bool IsConnected()
        {
            // Waits in 100 ms steps, at most ten times, so a call can block for about a second
            // when the port is closed or no serial number has been parsed.
            for (int i = 0; (!serialPort.IsOpen || string.IsNullOrWhiteSpace(this.SerialNumber)) && i < 10; i++)
                Thread.Sleep(100);

            return serialPort.IsOpen && !string.IsNullOrWhiteSpace(this.SerialNumber);
        }

        public void SetTargetWeight(double targetWeight)
        {
            // Called before taking the lock because Tare waits on the receive handler, which needs
            // the same lock to set the tare flag and _taredAt.
            Tare();
            lock (synclock)
            {
                // The target is sent relative to the weight from the last tare reply; for example,
                // _taredAt 12.3 and a target of 50 send "TA 62.3 g".
                double targetGramWeight = _taredAt + targetWeight;

                SendCommand("TA " + targetGramWeight.ToString("F1", CultureInfo.InvariantCulture) + " g");
            }
        }

        public void Tare()
        {
            // Stop the scale
            SendCommand("S");

            // wait for the scale to stop
            Thread.Sleep(100);

            // Send the Tare Command
            SendCommand("T");

            // Wait for the reply
            for (int i = 0; _hasTared == false && i < 15; i++)
                Thread.Sleep(100);

            // wait a little while
            Thread.Sleep(100);

            // Reset the mode of the scale
            SendCommand("SIR");

            // wait a little more
            Thread.Sleep(100);

            // Cleared after the wait whether or not a reply came, since the loop above gives up
            // after about 1.5 s.
            _hasTared = false;
        }
        #endregion

        private void ReadSerialInfo()
        {
            lock (synclock)
            {
                if (string.IsNullOrWhiteSpace(this.SerialNumber)) ParseData();
            }
        }

        private void SendCommand(string commandText)
        {
            // Feed this text to the naked serial port. No error traps here.....
            serialPort.WriteLine(commandText);
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (synclock)
            {
                ParseData();
            }
        }

        private void ParseData()
        {
            // The pause gives more of a reply time to arrive before ReadExisting drains the
            // buffer.
            Thread.Sleep(100);

            if (!serialPort.IsOpen) return;

            string completeString = _lastReceivedString + serialPort.ReadExisting();

            // Example: "S S 10.5 g\r\nS S 10" splits into "S S 10.5 g\r" and "S S 10"; blank lines
            // are dropped and identical lines within one read collapse to one.
            List<string> lines = completeString.Split(new[] { "\n" }, StringSplitOptions.None).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();

            var lastLine = lines.LastOrDefault();
            // A last line without \r is incomplete and is held back for the next read; when no
            // lines remain, the null-conditional yields null, which is not false, so the remainder
            // is cleared.
            if (lastLine?.EndsWith("\r") == false)
            {
                _lastReceivedString = lastLine;
                lines.Remove(lastLine);
            }
            else
            {
                _lastReceivedString = null;
            }

            foreach (var line in lines)
            {
                var items = line.Replace("\r", "").Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                if (items.Length == 0) continue;

                if (items[0].ToUpper() == "I3")
                {
                    // Fields 2 and 3 of the I3 reply are taken as firmware and serial number, with
                    // backslashes and quotes stripped.
                    if (items.Length > 2) this.FirmwareVersion = items[2].Replace("\\", string.Empty).Replace("\"", string.Empty);
                    if (items.Length > 3) this.SerialNumber = items[3].Replace("\\", string.Empty).Replace("\"", string.Empty);
                    ConnectionChanged?.Invoke(this, System.EventArgs.Empty);
                }
                else if (items.Length > 3)
                {
                    // Weight and tare replies need at least four fields, such as "S S 10.5 g", so
                    // items[2] holds the number.
                    if (items[0].ToUpper().Equals("S"))
                    {
                        if (items[1].ToUpper().Equals("S") || items[1].ToUpper().Equals("D")) //  Stable, Dynamic modes
                        {
                            double weight;

                            // Only a sign and a decimal point are allowed, with invariant culture,
                            // so "10.5" parses but "1,000.5" or exponent forms fail and the line
                            // is ignored.
                            if (double.TryParse(items[2], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out weight))
                                if (weight != _previousWeightValue)
                                {
                                    _previousWeightValue = weight;
                                    WeightReceived?.Invoke(this, new WeightReceivedEventArgs(weight));
                                }
                        }
                    }

                    if (items[0].ToUpper().Equals("T"))
                    {
                        double tareWeight;

                        if (items[1].ToUpper().Equals("S") &&
                            double.TryParse(items[2], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                CultureInfo.InvariantCulture, out tareWeight))
                        {
                            _taredAt = tareWeight;
                        }

                        // Set even when the status is not S or the number fails to parse, so any T
                        // reply of four or more fields ends the wait in Tare.
                        _hasTared = true;
                    }
                }
            }
        }

        #region Implement IDisposable
        ~MettlerConnector()
        {
            Dispose(false);
        }

        private void CloseSerialPort()
        {
            SendCommand("@");
            serialPort.Close();
        }

        /// <summary>
        /// The disposing flag is not consulted; both the finalizer and Dispose send "@" and close
        /// the port if it is still open.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    CloseSerialPort();
                }

                serialPort.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
