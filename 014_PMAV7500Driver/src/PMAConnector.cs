/*
 * Wraps a native scale client library behind an IntPtr handle. Connect opens a session on a COM
 * port and, when the handle is positive, asks for the serial number and firmware with text
 * commands. Every command goes through Command, which reopens the session when needed, turns the
 * reply bytes into a string and converts error replies or negative byte counts into PMAException.
 * Tare, ReadWeight and SetTargetWeight are short sequences of these commands, and ParseWeight
 * converts a weight field to grams. Dispose or the finalizer closes a positive handle.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace PMA.V7500.Driver
{
    public class PMAConnector : IDisposable
    {
        /// <summary>
        /// Set only from the SI replies in Connect. It stays null when a reply does not split into
        /// exactly two ';' fields.
        /// </summary>
        public string SerialNumber { get;private set; }
        public string FirmwareVersion { get; private set; }
        /// <summary>
        /// A positive value means an open session. Connect treats any other value returned by the
        /// open call as an error code.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;
        private readonly string _comPort;
        /// <summary>
        /// Only stores the port; nothing is opened until Connect or the first Command.
        /// </summary>
        internal PMAConnector(string port)
        {
            _comPort = port;
        }

        /// <summary>
        /// Sends a command to the scale and returns its response
        /// </summary>
        private string Command(string cmd)
        {
            // The native call is told that at most 99 bytes may be written, one less than the
            // buffer holds.
            var indata = new byte[100];
            var response = string.Empty;
            var incount = 0;

            try
            {
                // Opens the session lazily and ignores the result. Connect calls Command only
                // after the handle is positive, so the two never recurse into each other.
                if (!IsConnected())
                {
                    Connect();
                }

                // The return value is ignored; incount carries the outcome. A positive value is
                // the byte count, a negative value is an error code, and zero gives an empty
                // response.
                NativeMethods.Command(handle, cmd, cmd.Length, indata, 99, ref incount);
                if (incount > 0)
                {
                    // Each byte is widened to one char. The extra slot holds char 0, which remains
                    // the last character of the resulting string.
                    var chrTxt = new char[incount + 1];
                    for (var count = 0; count < incount; count++)
                    {
                        chrTxt[count] = (char)indata[count];
                    }
                    chrTxt[incount] = (char)0;
                    response = new string(chrTxt);
                    // Throws when the reply is an error reply; otherwise the reply is returned
                    // unchanged.
                    ThrowExceptionFromResult(response);
                }
                else if (incount < 0)
                {
                    // The helper always throws. The return form only lets it stand where a value
                    // is expected.
                    return ThrowExceptionFromErrorCode(incount);
                }

                return response;
            }
            catch (Exception ex)
            {
                // Every exception is rethrown as a new PMAException with only the message. The
                // rethrown ErrorCode is therefore 0.
                throw new PMAException(ex.Message);
            }
        }

        public bool Connect()
        {
            try
            {
                // Opens the session on the stored port with the mode string "CLI".
                handle = NativeMethods.Connect(_comPort, "CLI");
                if (IsConnected())
                {
                    //Get serial number
                    var commands = Command("SI;N").Split(';');
                    if (commands.Length == 2)
                    {
                        commands = commands[1].Split('\r');
                        SerialNumber = commands[0];
                    }

                    //Get firmware version
                    commands = Command("SI;V").Split(';');
                    if (commands.Length == 2)
                    {
                        commands = commands[1].Split('\r');
                        FirmwareVersion = commands[0];
                    }
                    return true;
                }
                // handle.ToString() yields the pointer as a decimal number, which is mapped to a
                // message and thrown. A value outside int range makes int.Parse throw instead;
                // both cases end in the catch.
                var handleValue = int.Parse(handle.ToString());
                ThrowExceptionFromErrorCode(handleValue);
            }
            catch (Exception)
            {
                // ignored
            }
            // Reached on every failure, with the exception discarded. The handle keeps whatever
            // the open call returned.
            return false;
        }

        public bool IsConnected()
        {
            // Zero and negative values both count as closed. This matches the error-code reading
            // in Connect.
            return handle.ToInt64() > 0;
        }

        public void Tare()
        {
            Command("T;S");
        }

        public string ReadWeight()
        {
            // A weight reply must split into exactly four ';' fields; the third carries the
            // weight. Example: "A;B; 12.5 g;C" gives " 12.5 g". Exceptions from Command pass
            // through to the caller.
            var commands = Command("W").Split(';');
            if (commands.Length != 4)
            {
                //return null to ignore sending weigh change
                return null;
            }
            return commands[2];
        }
        /// <summary>
        /// The target is relative to the current load. The target is cleared, the weight is read,
        /// and current + value is sent with one decimal. Example: current 12.3, value "5" sends
        /// "TP;W;17.3". If the weight reply is malformed, current counts as 0. Parsing and
        /// formatting follow the thread culture, except the weight field (see ParseWeight).
        /// </summary>
        public void SetTargetWeight(string targetWeight)
        {
            var currentWeight = 0.0;
            // A string that does not parse throws FormatException before any command is sent.
            var value = Double.Parse(targetWeight);
            Command("TP;W;0.0");
            var commands = Command("W").Split(';');
            if (commands.Length == 4)
            {
                currentWeight = ParseWeight(commands[2]);
            }
            // "F1" rounds to one decimal. Example: current 12.34 plus 5 gives 17.34, sent as
            // "17.3".
            Command("TP;W;" + (currentWeight + value).ToString("F1"));
        }


        /// <summary>
        /// Reads a weight field in grams, whatever spaces and unit it carries: " 12.5 g" gives 12.5
        /// and "1.2345 kg" gives 1234.5. A field that does not parse gives 0.
        /// </summary>
        internal static double ParseWeight(string field)
        {
            // Spaces are removed before the unit check. TrimEnd strips every trailing 'k' and 'g'
            // in any order, so "12gk" also parses as 12.
            var text = field.Replace(" ", string.Empty);
            double.TryParse(text.TrimEnd('k', 'g'), NumberStyles.Float, CultureInfo.InvariantCulture, out var weight);
            // The "kg" test uses the text with spaces already removed, so "1.2 kg" becomes 1200.
            return text.EndsWith("kg") ? weight * 1000 : weight;
        }

        /// <summary>
        /// kill srvcom process if it is running so we can reconnect with the scale.
        /// </summary>
        private static void KillSrvCom()
        {
            // Does nothing unless a process named srvcom exists. taskkill with /F /T /IM then
            // force-ends every process with that image name, and their child processes.
            // Process.Start does not wait for taskkill to finish, and its redirected output is
            // never read.
            var srvComProcesses = Process.GetProcessesByName("srvcom");
            if (!srvComProcesses.Any()) return;
            try
            {
                var psi = new ProcessStartInfo("taskkill", "/F /T /IM srvcom.exe")
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                Process.Start(psi);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Only replies whose first field is "ED" and whose second field contains 'I' or 'F' throw.
        /// Example: "ED;F;54" throws "Weight underflow" with ErrorCode 54. A missing or non-numeric
        /// third field gives code 0 and "Unknown error.".
        /// </summary>
        private static void ThrowExceptionFromResult(string result)
        {
            if (string.IsNullOrEmpty(result)) return;
            var commando = result.Split(';');
            if (!(commando.Length >= 2) || commando[0] != "ED") return;
            if (!commando[1].Contains("I") && !commando[1].Contains("F")) return;
            var messageError = "";
            var errocCode = 0;
            if (commando.Length >= 3)
            {
                int.TryParse(commando[2], out errocCode);
            }
            switch (errocCode)
            {
                case 2:
                    messageError = "Weight is not zero at start of calibration";
                    break;
                case 54:
                    messageError = "Weight underflow";
                    break;
                case 310:
                case 311:
                    messageError = "Scale communication time -out";
                    break;
                case 312:
                    messageError = "Initialisation of scale communication failed";
                    break;
                case 300:
                    messageError = "Internal error number of device driver";
                    break;
                case 399:
                    messageError = "Illegal scale type: the connected scale is not supported by the used scale driver";
                    break;
                default:
                    messageError = "Unknown error.";
                    break;
            }
            throw new PMAException(messageError) { ErrorCode = errocCode };
        }

        /// <summary>
        /// Maps each negative count or handle value to its message and always throws with that
        /// code. A value not in the table, such as -40, yields the generic message with the number
        /// appended.
        /// </summary>
        private static string ThrowExceptionFromErrorCode(int errorCode)
        {
            string messageError;
            switch (errorCode)
            {
                case -31:
                    messageError = "WR-> Internal error communication Client -> Server Internal error, please report to SARTORIUS";
                    break;
                case -30:
                    messageError = "WR-> Call back function and Window handle are zero.";
                    break;
                case -29:
                    messageError = "WR-> Call back function and Window handle are zero.";
                    break;
                case -28:
                    messageError = "WR-> Call back function and Window handle not zero.";
                    break;
                case -27:
                    messageError = "WR-> Com port number too high, at moment COM1 ... COM8 allowed.";
                    break;
                case -26:
                    messageError = "WR-> Problems on serial Communication.";
                    break;
                case -25:
                    messageError = "WR-> Connection successful, but scale unknown.";
                    break;
                case -24:
                    messageError = "WR-> Server-DLL function calls illegal used.";
                    break;
                case -23:
                    messageError = "WR-> No Success on Loading Server-DLL function calls.";
                    break;
                case -22:
                    messageError = "WR-> No Success on Loading Server-DLL.";
                    break;
                case -21:
                    messageError = "WR-> No Success on Write to DDE-Server.";
                    break;
                case -20:
                    messageError = "WR-> Read timeout in DDE-Interface.";
                    break;
                case -19:
                    messageError = "WR-> Comport can not be opened, not available, or used by another application.";
                    break;
                case -18:
                    messageError = "WR-> Automatic server start yet not supported for 16-bit.";
                    break;
                case -17:
                    messageError = "WR-> Automatic server start was not possible the program SRVCOM.EXE must in the working directory of the calling program or must be accessible with the PATH environment variable.";
                    break;
                case -16:
                    messageError = "WR-> Open status from server signals: Scale is already open the scale interface can be opened only once at a time";
                    break;
                case -15:
                    messageError = "WR-> Open status from server is too short Internal error, please report to SARTORIUS.";
                    break;
                case -14:
                    messageError = "WR-> Internal error communication Client -> Server Internal error, please report to SARTORIUS.";
                    break;
                case -13:
                    messageError = "WR-> Internal error communication Client -> Server The announced receive buffer is smaller than the length of the received data";
                    break;
                case -12:
                    messageError = "WR-> Internal error communication Client -> Server Internal error, please report to SARTORIUS";
                    break;
                case -11:
                    messageError = "WR-> Internal error communication Client -> Server may happen, if the server process is stopped, although a connection from a client process is open you can try, to force a scale_close() call, so the assumed connection will be closed and a newly call of scale_open() will be successful.";
                    break;
                case -10:
                    messageError = "WR-> Internal error communication Client -> Server the connection channel is not opened, but a receive is initiated.";
                    break;
                case -9:
                    messageError = "WR-> Internal error communication module: may happen, if scale_command() is called before scale_open()";
                    break;
                case -8:
                    messageError = "WR-> Read time out on COM-Port";
                    break;
                case -7:
                    messageError = "WR-> Read time out on COM-Port.";
                    break;
                case -6:
                    messageError = "WR-> Cannot connect to scale The server is working, but the scale on the announced COM-port is not accessible. The retry mechanism implies, that this error will be received after about 30 to 45 secs.";
                    break;
                case -5:
                    messageError = "WR-> Cannot receive Open status from server Internal error, please report to SARTORIUS";
                    break;
                case -4:
                    messageError = "WR-> Begins not 'COM'";
                    break;
                case -3:
                    messageError = "WR-> Cannot initiate DDE interface This error may perhaps happen, if the Windows system is not complete installed or corrupt.";
                    break;
                case -2:
                    messageError = "WR-> Cannot connect server. This can happen, if you assume that the Server is started, but this is not true.";
                    break;
                case -1:
                    messageError = "WR-> Write string is longer than internal buffers.";
                    break;
                default:
                    messageError = "WR-> Unknown error. Error code # " + errorCode + ".";
                    break;
            }
            throw new PMAException(messageError) { ErrorCode = errorCode };
        }

        #region IDisposable Support
        /// <summary>
        /// Closes the session during finalization when Dispose was never called.
        /// </summary>
        ~PMAConnector()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The positive check and the reset to zero make repeated calls do nothing. The return
            // value of the close call is ignored.
            if (handle.ToInt64() > 0)
            {
                NativeMethods.CloseHandle(handle);
                handle = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Native Methods
        /// <summary>
        /// On .NET Framework, this skips the code-access security stack walk on every call into
        /// these imports.
        /// </summary>
        [System.Security.SuppressUnmanagedCodeSecurity]
        class NativeMethods
        {
            /// <summary>
            /// Open communication to device
            /// </summary>
            [DllImport("scal_cli.dll", EntryPoint = "Scale_open", SetLastError = true)]
            internal static extern IntPtr Connect(string comPort, string modus);


            /// <summary>
            /// close communication to device
            /// </summary>
            [DllImport("scal_cli.dll", EntryPoint = "Scale_close", SetLastError = true)]
            internal static extern int CloseHandle(IntPtr handle);

            /// <summary>
            /// Send command to device
            /// </summary>
            [DllImport("scal_cli.dll", EntryPoint = "Scale_command", SetLastError = true)]
            internal static extern int Command(IntPtr handle, string outdata, int outcount, byte[] indata, int maxdata, ref int incount);
        }
        #endregion
    }

    /// <summary>
    /// Carries the code set by the mapping helpers. It stays 0 when constructed without one, as in
    /// Command's rethrow.
    /// </summary>
    public class PMAException : Exception
    {
        public int ErrorCode { get; set; }
        public PMAException(string message) : base(message)
        {

        }
    }
}
