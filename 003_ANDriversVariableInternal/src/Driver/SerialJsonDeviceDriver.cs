/*
 * Holds one process-wide serial link that sends JSON commands as CRLF-terminated lines and reads
 * back line-based replies. Open stores the port settings and opens a SerialPort, and Close clears
 * both. Open refuses while either is still set, so each command must pair Open with Close and
 * commands run one at a time. The public ExecuteCommand, Execute and Read overloads fill in
 * timeouts and logging flags and funnel into the private Execute and Read. Those wrap failures in
 * CommunicationException, and Read only traces error replies from the instrument instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Driver
{
    internal class SerialJsonDeviceDriver
    {
        /// <summary>
        /// Created on the first access to Instance and then reused, so every command shares the
        /// same port and settings state.
        /// </summary>
        private static SerialJsonDeviceDriver _deviceDriver;
        /// <summary>
        /// Set by Open and cleared by Close; a non-null value here or in _portSettings makes Open
        /// refuse.
        /// </summary>
        private SerialPort _serial;
        private IVariablePortSettings _portSettings;

        public static SerialJsonDeviceDriver Instance
        {
            get { return _deviceDriver ?? (_deviceDriver = new SerialJsonDeviceDriver()); }
        }

        public string[] ExecuteCommand(BaseCommandData commandData, bool checkForResponse, bool checkMultiLineResponse)
        {
            // Passes the configured timeouts explicitly, so _portSettings is read here before the
            // overload below checks it.
            return ExecuteCommand(commandData, checkForResponse, checkMultiLineResponse,  _portSettings.ReadTimeoutInSeconds, _portSettings.WriteTimeoutInSeconds);
        }

        /// <summary>
        /// A null override falls back to the port settings. For example, read 30 and write null use
        /// 30 s for reading and the configured write timeout. A serialization error is traced and
        /// rethrown as is, not wrapped in CommunicationException.
        /// </summary>
        public string[] ExecuteCommand(BaseCommandData commandData, bool checkForResponse, bool checkMultiLineResponse, int? readTimeOutOverwrite, int? writeTimeOutOverwrite)
        {
            if (_portSettings == null)
            {
                throw new CommunicationException("Variable port setting is not defined.");
            }

            string json;
            try
            {
                json = JsonConvert.SerializeObject(commandData);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Failed to serialize command '{commandData}': {ex.Message}");
                throw;
            }

            return Execute(json, checkForResponse, checkMultiLineResponse,
                readTimeOutOverwrite ?? _portSettings.ReadTimeoutInSeconds,
                writeTimeOutOverwrite ?? _portSettings.WriteTimeoutInSeconds,
                commandData.LogCommandTransmissionInformation());
        }

        public string[] Execute(string json, bool checkForResponse, bool checkMultiLineResponse)
        {
            // Logging of command and response text is on by default for this overload.
            return Execute(json, checkForResponse, checkMultiLineResponse, true);
        }

        public string[] Execute(string json, bool checkForResponse, bool checkMultiLineResponse, bool logCommandTransmissionInformation)
        {
            return Execute(json, checkForResponse, checkMultiLineResponse, _portSettings.ReadTimeoutInSeconds,
                _portSettings.WriteTimeoutInSeconds, logCommandTransmissionInformation);
        }

        /// <summary>
        /// Writes the command and, only when checkForResponse is set, reads the reply; otherwise it
        /// returns null.
        /// </summary>
        private string[] Execute(string json, bool checkForResponse, bool checkMultiLineResponse, int readTimeOut, int writeTimeOut, bool logCommandTransitionInformation)
        {
            string[] result = null;

            try
            {
                if (logCommandTransitionInformation)
                {
                    Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff}: Command: {json}");
                }
                // The CRLF terminator is added after logging, so the trace shows the bare JSON but
                // later messages include the terminator.
                json = $"{json}\r\n";
                WriteSerialPort(json, writeTimeOut);

                if (checkForResponse)
                {
                    // The terminated JSON doubles as the command name in Read's log and error
                    // messages.
                    result = Read(json, checkMultiLineResponse, readTimeOut, logCommandTransitionInformation);
                    if(result == null)
                    {
                        Trace.TraceError("Error executing command " + json + " : No reply from instrument.");
                    }
                }
            }
            catch (TimeoutException e)
            {
                throw new CommunicationException("Communication timeout while reading command " +
                                                 $"('{json}') response from Variable instrument (timeout value is " +
                                                 $"{_portSettings.ReadTimeoutInSeconds} seconds)", e);
            }
            catch (Exception ex)
            {
                // Rethrown as is, so exceptions already wrapped by Read are not wrapped a second
                // time.
                if (ex is CommunicationException)
                {
                    throw;
                }
                throw new CommunicationException("Communication with Variable " +
                                                 $"instrument failed while executing command '{json}': {ex.Message}", ex);
            }

            return result;
        }

        public string[] Read(string commandName, bool checkMultiLineResponse)
        {
            return Read(commandName, checkMultiLineResponse, _portSettings.ReadTimeoutInSeconds, true);
        }

        public string[] Read(string commandName, bool checkMultiLineResponse, bool logCommandTransmissionInformation)
        {
            return Read(commandName, checkMultiLineResponse, _portSettings.ReadTimeoutInSeconds,
                logCommandTransmissionInformation);
        }

        /// <summary>
        /// Returns every line received, including blank lines and instrument error lines. Non-blank
        /// lines are parsed only to detect "error" replies, which are traced and left for the
        /// caller to interpret. A line that is not valid JSON is wrapped in CommunicationException.
        /// </summary>
        private string[] Read(string commandName, bool checkMultiLineResponse, int readTimeout, bool logCommandTransmissionInformation)
        {
            string[] result = null;

            try
            {
                result = ReadSerialPort(checkMultiLineResponse, readTimeout);
                if(result != null && result.Length > 0)
                {
                    foreach(var line in result)
                    {
                        if(string.IsNullOrWhiteSpace(line))
                        {
                            Trace.TraceWarning($"{DateTime.Now:HH:mm:ss.fff}: Empty line received from " +
                                $"instrument while executing command {commandName}");
                            continue;
                        }

                        var response = JsonConvert.DeserializeObject<BaseCommandData>(line);
                        if (response.Cmd == "error") // Fires an error but we don't throw due to backwards compatability
                        {
                            var errorResponse = JsonConvert.DeserializeObject<ErrorCommandData>(line);
                            Trace.TraceError($"{DateTime.Now:HH:mm:ss.fff}: Error executing command {commandName} : {errorResponse}");
                        }
                    }
                }
            }
            catch (TimeoutException e)
            {
                throw new CommunicationException("Communication timeout while reading " +
                    $"command ('{commandName}') response from Variable " +
                    $"instrument (timeout value is {readTimeout} seconds)", e);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("Communication with Variable instrument " +
                    $"failed while executing command '{commandName}': {ex.Message}", ex);
            }
            finally
            {
                // Runs even when reading or parsing fails; if the port read threw, result is still
                // null and the log shows "Response: null".
                if (logCommandTransmissionInformation)
                {
                    Trace.WriteLine(result != null ? $"{DateTime.Now:HH:mm:ss.fff}: Response: {string.Join(Environment.NewLine, result)}" :
                        $"{DateTime.Now:HH:mm:ss.fff}: Response: null");
                }
            }

            return result;
        }

        private void WriteSerialPort(string command, int writeTimeoutInSeconds)
        {
            // The settings hold seconds while SerialPort expects milliseconds, so 5 becomes 5000.
            _serial.WriteTimeout = writeTimeoutInSeconds * 1000;

            //Clear buffer before writing.
            string res = _serial.ReadExisting();
            if (!string.IsNullOrWhiteSpace(res))
            {
                Trace.TraceWarning($"{DateTime.Now:HH:mm:ss.fff}: There was still data to be read before sending: {res}");
            }

            _serial.Write(command);
        }

        private string[] ReadSerialPort(bool checkMultiLineResponses, int readTimeoutInSeconds)
        {
            var retLines = new List<string>();

            _serial.ReadTimeout = readTimeoutInSeconds*1000;
            // The first line is mandatory: a TimeoutException here propagates and the caller turns
            // it into a CommunicationException.
            retLines.Add(_serial.ReadLine());

            if (!checkMultiLineResponses)
            {
                return retLines.ToArray();
            }

            try
            {
                string line;
                // Gathers further lines until a blank one. Lines ending in the carriage return of
                // a CRLF count as blank because IsNullOrWhiteSpace treats "\r" as whitespace.
                // Blank lines are never added.
                do
                {
                    line = _serial.ReadLine();
                    if (line != null && !string.IsNullOrWhiteSpace(line))
                    {
                        retLines.Add(line);
                    }
                } while (!String.IsNullOrWhiteSpace(line));
            }
            catch (TimeoutException)
            {
                Trace.WriteLine("Timeout while reading from SerialPort while " +
                                "trying to read more than 1 line response.");
            }

            return retLines.ToArray();
        }

        /// <summary>
        /// Throws if settings or a port are still present, naming whichever check matched first.
        /// Settings are stored before the port is built, so after a failure below Close must run
        /// before Open succeeds again.
        /// </summary>
        internal void Open(IVariablePortSettings settings)
        {
            if (_portSettings != null || _serial != null)
            {
                throw new CommunicationException(
                    ((_portSettings != null) ? "PortSettings" : "SerialPort") +
                    " was already instantiated, another command might be executed.");
            }

            if (settings == null)
            {
                throw new CommunicationException("Variable port setting is not defined.");
            }
            
            try
            {
                _portSettings = settings;
                _serial = new SerialPort(settings.PortName, settings.BaudRate, settings.ParityBits, (int) settings.DataBits, settings.StopBits);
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
                    // Discards bytes buffered by the driver right after opening, so the first
                    // command starts from an empty buffer.
                    _serial.DiscardInBuffer();
                    _serial.DiscardOutBuffer();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new CommunicationException(
                    $"Port {_serial} is in use by another program and cannot open it: {ex.GetBaseException().Message}", ex);
            }
            catch (InvalidOperationException ex) //We assume Serial port is in use by another application which is using this device.
            {
                throw new CommunicationException(
                    $"Port {_serial} is in use and cannot open it: {ex.GetBaseException().Message}", ex);
            }
            catch (Exception ex)
            {
                throw new CommunicationException(
                    $"Initializing serial port {settings.PortName} failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Clearing the settings first means a failed close still leaves Open able to proceed; the
        /// port field is cleared and disposed in the finally block below.
        /// </summary>
        internal void Close()
        {
            _portSettings = null;
            if (_serial == null)
            {
                return;
            }
            try
            {
                if (_serial.IsOpen)
                {
                    // Pending data in both directions is dropped before the port is closed, so no
                    // half-read reply is carried over.
                    _serial.DiscardOutBuffer();
                    _serial.DiscardInBuffer();
                    _serial.Close();
                }
                // Only reached when closing succeeds; on an exception the port is disposed and
                // cleared in the finally block below.
                _serial = null;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new CommunicationException($"Port {_serial} is in use by another program and cannot close it: {ex.GetBaseException().Message}", ex);
            }
            catch (InvalidOperationException ex) //We assume Serial port is in use by another application which is using this device.
            {
                throw new CommunicationException($"Port {_serial} is in use and cannot close it.: {ex.GetBaseException().Message}", ex);
            }
            catch (Exception ex)
            {
                throw new CommunicationException($"Closing serial port {_serial} failed: {ex.Message}", ex);
            }
            finally
            {
                // Disposal errors are only traced, so they cannot replace a close exception
                // already on its way out.
                var serial = _serial;
                _serial = null;
                try
                {
                    serial?.Dispose();
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Disposing serial port {serial} failed: {ex.Message}");
                }
            }
        }
    }
}
