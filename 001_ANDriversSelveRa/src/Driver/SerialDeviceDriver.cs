/*
 * Talks to a SelveRa instrument over one serial port held by a shared instance. Open stores the
 * settings and opens the port, and Close releases both, so Open cannot succeed again until Close
 * has run. ExecuteCommand frames each request in four steps: an optional sync exchange; the
 * command followed by a four-digit hexadecimal checksum and ":\r\n"; reading response lines until
 * that terminator; and checking the response checksum before a closing sync. I/O failures are
 * turned into CommunicationException.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
namespace AN.Drivers.SelveRa.Driver
{
    public class SerialDeviceDriver
    {
        #region private members
        /// <summary>
        /// Created on the first access to Instance and shared afterwards, so its port fields are
        /// common to every caller.
        /// </summary>
        private static SerialDeviceDriver _deviceDriver;

        /// <summary>
        /// Ends every frame in both directions; ExecuteOnSerial keeps reading until the collected
        /// text ends with it.
        /// </summary>
        private const string Terminator = ":\r\n";
        /// <summary>
        /// Both fields are null while the driver is closed, and Open refuses to run while either
        /// one is set.
        /// </summary>
        private SerialPort _serial;

        private SelveRaPortSettings _portSettings;
        #endregion

        #region public methods

        public static SerialDeviceDriver Instance
        {
            get
            {
                return _deviceDriver ?? (_deviceDriver = new SerialDeviceDriver());
            }
        }
        /// <summary>
        /// Runs a Spectrophotometer command and returns its response as string
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public string ExecuteCommand(string command)
        {
            try
            {
                //SYNC
                if (!SendSyncRequest())
                {                    
                    // A failed sync, meaning no '?' in the reply, aborts the call before the
                    // command is written.
                    throw new CommunicationException("No communication possible with device.");
                }
                //RUN COMMAND and COMPUTE CHECKSUM
                string commandToSend = command + MakeCheckSum(command) + Terminator;

                //EXECUTE COMMAND              
                string response = ExecuteOnSerial(commandToSend);
                //CHECK CHECKSUM and reset
                if (ValidCheckSum(response))
                {
                    // After a good response a second sync is sent, and its result is ignored.
                    SendSyncRequest();
                }
                else
                {
                    //Retry, sometimes there is missing information
                    response = ExecuteOnSerial("?");
                    // On a checksum mismatch a bare "?" is written and its reply is checked
                    // instead; a second mismatch fails the call.
                    if (!ValidCheckSum(response))
                    {
                        throw new CommunicationException("Received- and computed checksum don't match.");
                    }
                }
                // The returned text still ends with its checksum and ":\r\n"; only a leading '*'
                // has been removed.
                return response;
            }
            catch (CommunicationException ex)
            {
                Trace.TraceError(string.Format("{0}",ex));
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("{0}",ex));
                throw;
            }
           
        }

        /// <summary>
        /// Runs a Spectrophotometer command on the Com Port and returns its response as string
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private string ExecuteOnSerial(string command)
        {
            var result = "";

            try
            {
                #region COMMAND

                // An empty command skips the write, so the call only reads.
                if (command.Length > 0)
                {
                    WriteSerialPort(command, _portSettings.WriteTimeout);
                } 
                #endregion

                #region RESPONSE
                // ReadLine drops the newline, so one is appended after each line; a device line
                // ending in ":\r" therefore completes ":\r\n". Each line gets its own read
                // timeout, so a multi-line reply can take longer than ReadTimeout in total.
                while (!result.EndsWith(Terminator))
                {
                    result += ReadSerialPort(_portSettings.ReadTimeout);
                    result += "\n";
                }
                Trace.WriteLine("Command:" + command + " Response:" + result);

                // A reply starting with '?' means the instrument rejected the command. The
                // exception thrown here is caught by the general handler below and wrapped in a
                // CommunicationException that carries the generic message.
                if (result[0] == '?')
                {
                    var cmd = command.Substring(0, command.Length - Terminator.Length);
                    throw new CommunicationException("Invalid or unsupported command (" + cmd + ")");
                } 
                #endregion
            }
            catch (TimeoutException ex)
            {
                // The timeout is reported in seconds as configured; WriteSerialPort and
                // ReadSerialPort multiply it by 1000.
                throw new CommunicationException(string.Format("Communication timeout while reading response from SelveRa instrument (timeout value is {0} seconds)", _portSettings.ReadTimeout), ex);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("Communication with SelveRa instrument failed", ex);
            }

            //PARSE RESPONSE 
            if (result.StartsWith("*"))
            {
                // Only one leading '*' is removed, and only after all error checks.
                result = result.Substring(1);
            }
            return result;
        }

        /// <summary>
        /// Checks is device port is connected
        /// </summary>
        /// <returns></returns>
        public bool IsAlive()
        {
            try
            {
                // Returns true without touching the port when sync is disabled in the settings,
                // and throws when there are no settings.
                return SendSyncRequest();
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("{0}", ex));
                throw;
            }
        }

        #endregion
        #region Private methods

        #region SYNC
        
        /// <summary>
        /// Synchronizes the Communication between host and Device
        /// </summary>
        /// <returns></returns>
        private bool SendSyncRequest()
        {
            // Every command passes through here, so calling ExecuteCommand or IsAlive before Open
            // fails with this message.
            if (_portSettings == null)
            {
                throw new CommunicationException("Selvera port setting is not defined.");
            }

            if (!_portSettings.EnableSyncRequest)
            {
                return true;
            }
            try
            {
                // The sync frame is "*" followed by the terminator, with no checksum.
                WriteSerialPort("*:\r\n", _portSettings.WriteTimeout);
                var result = ReadSerialPort(_portSettings.SyncTimeout);
                Trace.TraceInformation("SendSYNCRequest:*:\r\n Response:" + result);
                // Only one line is read. Any reply containing '?' counts as in sync, and an empty
                // line does not.
                return !string.IsNullOrEmpty(result) && result.IndexOf("?", StringComparison.Ordinal) != -1; //Feedback message when sending "*:\r\n"
            }
            catch (TimeoutException ex)
            {
                var message = string.Format("Communication timeout while reading (SYNC) response from SelveRa instrument (readtimeout value is {0} seconds)", _portSettings.SyncTimeout);
                Trace.TraceError(string.Format("{0}",message), ex);
                throw new CommunicationException(message,ex);
            }
            catch (CommunicationException cex)
            {
                var message = "Communication with SelveRa instrument failed";
                Trace.TraceError(string.Format("{0}",message), cex);
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error while sending SYNC requet: {0}", ex));
                throw;
            }
        }
        #endregion

        #region CheckSum
        /// <summary>
        /// Validates the checksum enclosed in the spectrophotometer response
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private bool ValidCheckSum(string response)
        {
            // The last seven characters are four checksum digits followed by ":\r\n". Example:
            // "AB0083:\r\n" has length 9, so the checksum is read from index 2 as "0083" and the
            // checked text is "AB". A reply shorter than seven characters makes Substring throw.
            var ownCheckSum = response.Substring(response.Length - 7, 4);
            var checkResponse = response.Substring(0, response.Length - 7);
            return ValidCheckSum(checkResponse, ownCheckSum);
        }

        private bool ValidCheckSum(string checkResponse, string checkSum)
        {
            var correctCheckSum = MakeCheckSum(checkResponse);
            // The trimming here and below only changes the traced text; the comparison uses the
            // checksum computed on the untrimmed text.
            checkResponse = checkResponse.Substring(0, checkResponse.Length - 1);
            if (checkSum == correctCheckSum)
            {
                return true;
            }

            Trace.TraceInformation("Checksum: " + checkSum + " != " + correctCheckSum + "   From: " + checkResponse);
            checkResponse = checkResponse.Substring(0, checkResponse.Length - 1);
            Trace.TraceInformation(checkResponse);
            return false;
        }

        /// <summary>
        /// Compute CheckSum using SelveRa algorithm
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string MakeCheckSum(string data)
        {
            // Sums the UTF-16 codes of all characters, keeps the low 16 bits and writes them as
            // upper-case hexadecimal padded to four digits. Example: "AB" gives 65 + 66 = 131 =
            // 0x83, so "0083"; a sum of 70000 wraps to 4464 = 0x1170. A character above 0x7FFF
            // makes Convert.ToInt16 throw an OverflowException.
            var sum = 0;
            foreach (var t in data)
            {
                sum += Convert.ToInt16(t);
            }
            ushort result = (ushort)(sum & 0xFFFF);
            var crc = result.ToString("X").PadLeft(4, char.Parse("0")); 
            return crc;
        } 
        #endregion

        #region Port Communication
        private void WriteSerialPort(string command, int timeout)
        {
            // Timeouts are configured in seconds, but the port expects milliseconds.
            _serial.WriteTimeout = timeout * 1000;
            // Discards any unread input first, so stale bytes from an earlier exchange are not
            // prefixed to the next reply.
            _serial.ReadExisting();
            _serial.Write(command);
        }

        private string ReadSerialPort(int timeout)
        {
            _serial.ReadTimeout = timeout * 1000;
            // ReadLine blocks until the port's NewLine sequence arrives and returns the line
            // without it, or throws TimeoutException when the timeout runs out.
            return _serial.ReadLine();
        } 
        #endregion
        #endregion

        internal void Open(SelveRaPortSettings settings)
        {
            // Open only works on a closed driver; a second Open without a Close in between throws.
            if (_portSettings != null || _serial != null)
            {
                string obj = _portSettings == null ? "PortSettings" : "SerialPort";
                throw new CommunicationException(string.Format("{0} was already instantiated, another command might be executed.", obj));
            }

            if (settings == null)
            {
                throw new CommunicationException("Selvera port setting is not defined.");
            }

            try
            {
                // The settings are stored before the port is built, so a failed Open leaves them
                // set and Close must run before another Open can succeed.
                _portSettings = settings;
                _serial = new SerialPort(settings.PortName, settings.BaudRate, settings.ParityBits, (int)settings.DataBits, settings.StopBits);

                // Handshake, RTS and DTR change only when the settings give a value; otherwise the
                // SerialPort defaults stay.
                if (settings.Handshake.HasValue)
                {
                    _serial.Handshake = settings.Handshake.Value;
                }

                if (settings.RtsEnable.HasValue)
                {
                    _serial.RtsEnable = settings.RtsEnable.Value;
                }

                if (settings.DtrEnable.HasValue)
                {
                    _serial.DtrEnable = settings.DtrEnable.Value;
                }

                if (!_serial.IsOpen)
                {
                    _serial.Open();
                }

            }
            catch (UnauthorizedAccessException exa)
            {
                var message = string.Format("Port {0} is in use by another program and cannot open it: {1}", _serial, exa);
                Trace.TraceError(message);
                throw new CommunicationException(message);
            }
            catch (InvalidOperationException exo)
            {
                var message = string.Format("Port {0} is in use and cannot open it: {1}", _serial, exo);
                Trace.TraceError(message);
                throw new CommunicationException(message);
            }
            catch (Exception ex)
            {
                throw new CommunicationException(string.Format("Initializing {0}", settings.PortName), ex);
            }
        }

        internal void Close()
        {
            // The settings are cleared first, so even if closing the port throws, no further
            // command can run.
            _portSettings = null;

            if (_serial == null) { return; }
            try
            {
                if (_serial.IsOpen)
                {
                    _serial.Close();
                }
                // The port reference is dropped only after a successful close, which lets the next
                // Open pass its check.
                _serial = null;
            }
            catch (UnauthorizedAccessException exa)
            {
                var message = string.Format("Port {0} is in use by another program and cannot close it: {1}", _serial, exa);
                Trace.TraceError(message);
                throw new CommunicationException(message);
            }
            catch (InvalidOperationException exo)
            {
                var message = string.Format("Port {0} is in use and cannot close it.: {1}", _serial, exo);
                Trace.TraceError(message);
                throw new CommunicationException(message);
            }
            catch (Exception ex)
            {
                throw new CommunicationException(string.Format("Closing serial port {0}", _serial), ex);
            }
        }
    }
}
