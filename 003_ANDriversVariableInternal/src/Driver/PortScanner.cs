/*
 * Keeps a shared list of the machine's serial ports, built from a WMI query for Plug and Play
 * devices whose name contains "(COM", with SerialPort.GetPortNames as a fallback when that query
 * fails. The single instance subscribes to SerialPortMonitorService.PortsChanged when it is
 * created. Each device insertion or removal then triggers a full rescan, after which the event is
 * raised again with a snapshot of the new list. ScanByPortNumber refreshes one entry and merges it
 * into the same list through AddOrUpdateSerialPort. ScanAll and ScanByPortNumber both lock the
 * instance, so a rescan and a single lookup do not run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using AN.Drivers.Variable.Interfaces.EventArgs;
using AN.Drivers.Variable.Internal.Info;
using AN.Drivers.Variable.Internal.Enums;

namespace AN.Drivers.Variable.Internal.Driver
{
    internal class PortScanner : IDisposable
    {
        private static PortScanner _portScanner;
        public static event EventHandler<PortsChangedEventArgs> PortsChanged;

        /// <summary>
        /// Created on first access, and its constructor subscribes to the monitor, so no events are
        /// forwarded until something reads Instance.
        /// </summary>
        public static PortScanner Instance => _portScanner ??= new PortScanner();

        public List<SerialPortInfo> SerialPorts { get; private set; } = new List<SerialPortInfo>();

        private PortScanner()
        {
            SerialPortMonitorService.PortsChanged += SerialPortMonitorServiceOnPortsChanged;
        }

        private void SerialPortMonitorServiceOnPortsChanged(object sender, PortsChangedEventArgs e)
        {
            // Rescans before raising so subscribers see the list as it is after the change;
            // ToArray gives them a copy, so the next Clear does not empty what they hold.
            ScanAll();
            PortsChanged?.Invoke(sender, new PortsChangedEventArgs(e.EventType, SerialPorts.ToArray()));
        }

        public void ScanAll()
        {
            lock (_portScanner)
            {
                try
                {
                    // Drops entries from the previous scan before the query runs.
                    SerialPorts.Clear();
                    // LIKE with % on both sides matches any device name containing "(COM", such as
                    // one ending in "(COM3)".
                    const string queryString = "SELECT * FROM Win32_PNPEntity WHERE Name Like '%(COM%'";
                    var selectQuery = new SelectQuery(queryString);
                    var ports = ScanQuery(selectQuery);
                    foreach (var port in ports)
                    {
                        var portInfo = new SerialPortInfo
                        {
                            DeviceId = port["DeviceID"] as string,
                            Name = port["Name"] as string,
                            Manufacturer = port["Manufacturer"] as string,
                            Description = port["Description"] as string,
                            Status = port["Status"] as string,
                            ConfigManagerCode = Enum.GetName(typeof(ConfigManagerErrorCode), port["ConfigManagerErrorCode"])
                        };
                        // Every WMI property, including those already mapped above, is also kept
                        // as a name/value pair in Other.
                        foreach (var property in port.Properties)
                        {
                            portInfo.Other.Add((property.Name, port[property.Name]));
                        }
                        Trace.TraceInformation(port.ToString());
                        SerialPorts.Add(portInfo);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Failed to run SELECT * FROM Win32_PNPEntity WHERE Name Like '%(COM%': {ex.Message}",
                        ex.StackTrace);

                    // Fallback when WMI is unavailable or the query fails: only port names are
                    // known, so each entry gets a synthetic Name such as "SerialPort(COM3)" and
                    // Status "OK", and DeviceId, Manufacturer and the other fields stay unset.
                    var names = SerialPort.GetPortNames();
                    foreach (var name in names)
                    {
                        Trace.TraceInformation(name);
                        SerialPorts.Add(new SerialPortInfo
                        {
                            Name = $"SerialPort({name})",
                            Status = "OK"
                        });
                    }
                }
            }
        }

        public void AddOrUpdateSerialPort(SerialPortInfo portInfo)
        {
            // Matching on PortNumber means a rescanned port replaces its old entry instead of
            // being added twice; at most one existing match is removed per call.
            var exist = SerialPorts.FirstOrDefault(p => p.PortNumber == portInfo.PortNumber);
            if (exist != null)
            {
                SerialPorts.Remove(exist);
            }
            SerialPorts.Add(portInfo);
        }

        public SerialPortInfo ScanByPortNumber(ushort portNumber)
        {
            lock (_portScanner)
            {
                // The pattern ends at the closing parenthesis with no trailing %, so for
                // portNumber 3 it matches names ending in "(COM3)" but not "(COM33)".
                var queryString = $"SELECT * FROM Win32_PNPEntity WHERE Name Like '%(COM{portNumber})'";
                SerialPortInfo comPort = null;
                try
                {
                    comPort = ScanQuery(new SelectQuery(queryString))
                    .Select(port => new SerialPortInfo
                    {
                        DeviceId = port["DeviceID"] as string,
                        Name = port["Name"] as string,
                        Manufacturer = port["Manufacturer"] as string,
                        Description = port["Description"] as string,
                        Status = port["Status"] as string,
                        ConfigManagerCode = Enum.GetName(typeof(ConfigManagerErrorCode), port["ConfigManagerErrorCode"])
                    })
                        .FirstOrDefault(p => p.PortNumber == portNumber);
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Failed to run {queryString}: {ex.Message}", ex.StackTrace);

                    var names = SerialPort.GetPortNames();
                    foreach (var name in names)
                    {
                        // The comparison ignores case, so "com3" matches as well as "COM3".
                        if (name.Equals($"COM{portNumber}", StringComparison.InvariantCultureIgnoreCase))
                        {
                            comPort = new SerialPortInfo
                            {
                                Name = $"SerialPort({name})",
                                Status = "OK"
                            };
                            break;
                        }
                    }
                }

                // Only a port found in this call is merged in; if none is found, any earlier entry
                // for that number stays.
                if (comPort != null)
                {
                    AddOrUpdateSerialPort(comPort);
                }

                // The result is read back from the shared list, so a port not found this time can
                // still be returned from an earlier scan.
                return SerialPorts.FirstOrDefault(p => p.PortNumber == portNumber);
            }
        }

        /// <summary>
        /// ManagementScope with no arguments targets the local machine's default namespace. Cast is
        /// deferred, so results are read as the caller enumerates them. Errors raised here are
        /// logged and rethrown so the caller can fall back.
        /// </summary>
        private static IEnumerable<ManagementBaseObject> ScanQuery(SelectQuery selectQuery)
        {
            try
            {
                var scope = new ManagementScope();
                var objectSearcher = new ManagementObjectSearcher(scope, selectQuery);
                var results = objectSearcher.Get();
                return results.Cast<ManagementBaseObject>();
            }
            catch (ManagementException e)
            {
                Trace.TraceError($"Failed to run {selectQuery}: " + e.Message, e.StackTrace);
                throw;
            }
            catch (Exception exception)
            {
                Trace.TraceError($"Error: {exception}");
                throw;
            }
        }

        /// <summary>Releases the unmanaged resources used by an instance of the <see cref="PortScanner" /> class and
        /// optionally releases the managed resources.</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged
        /// resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing removes the reference that the static event holds to this
                // instance.
                SerialPortMonitorService.PortsChanged -= SerialPortMonitorServiceOnPortsChanged;
                SerialPorts = null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="PortScanner"/> class.
        /// </summary>
        ~PortScanner()
        {
            Dispose(false);
        }
    }
}
