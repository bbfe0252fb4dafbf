/*
 * Holds one serial device's identity and state as reported by WMI or the OS port list. It derives
 * the COM port number from the "(COMn)" part of Name and returns -1 when there is none.
 */
using System;
using System.Diagnostics;

namespace AN.Drivers.SelveRa.Info
{
    public class SerialPortInfo
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        public string Status { get; set; }
      
        public string ConfigManagerCode { get; set; }

        public short PortNumber
        {
            // Parsed again on every read, so it follows any later change to Name.
            get { return ExtractPortNumber(this.Name); }
        }


        private static short ExtractPortNumber(string portName)
        {
            try
            {
                if (String.IsNullOrEmpty(portName))
                {
                    return -1;
                }

                // Case-insensitive search for the first "(COM"; the digits run from just after it
                // to the next ")". Example: in "USB Serial Port (COM12)", "(COM" is at 16, so
                // start becomes 20, ")" is at 22, length is 2, and "12" parses to 12.
                int start = portName.IndexOf("(COM", StringComparison.OrdinalIgnoreCase);
                if (start < 0)
                {
                    return -1;
                }
                start += 4;
                // Without a closing ")" the length is negative, Substring throws, and the catch
                // turns that into -1.
                int length = portName.IndexOf(")", start, StringComparison.OrdinalIgnoreCase) - start;
                short port;
                if (short.TryParse(portName.Substring(start, length), out port))
                {
                    return port;
                }
                return -1;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                return -1;
            }
        }

        public override string ToString()
        {
            return String.Format("id: {0}\r\n", this.DeviceId) +
                   String.Format("Name: {0}\r\n", this.Name) +
                   String.Format("Description: {0}\r\n", this.Description) +
                   String.Format("Manufacturer: {0}\r\n", this.Manufacturer) +
                   String.Format("Port Nr: {0}\r\n", this.PortNumber) +
                   String.Format("Status: {0}\r\n", this.Status) +
                   String.Format("Config Manager Code: {0}\r\n", this.ConfigManagerCode);
        }
    }
}
