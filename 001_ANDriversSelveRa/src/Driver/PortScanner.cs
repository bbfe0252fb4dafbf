/*
 * Lists the machine's serial ports as SerialPortInfo objects by asking WMI for Win32_PNPEntity
 * devices whose name contains "(COM". The blocking scans run the query and map each returned
 * object themselves. The async scans start the query on a task with the shared observer: its
 * ObjectReady handler appends each device to SerialPorts, and the caller loops until a finished
 * flag is set by the Completed event, by Cancel or by a failed query. Each query first replaces
 * SerialPorts with a new list, so the list holds only the latest scan's results. Off Windows, the
 * blocking scans build their results from the OS port names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Driver
{
    /// <summary>
    /// Reading environment information using WMI (Management API). Where WMI is unavailable
    /// (not Windows) the scans fall back to the OS's serial port list.
    /// </summary>
    public class PortScanner
    {
        #region private members
        /// <summary>
        /// Created only on Windows. It receives the results and the end signal of every async
        /// query, so its two handlers are wired once in the constructor and shared by all scans.
        /// </summary>
        private readonly ManagementOperationObserver _watcher;
        /// <summary>
        /// Set by the WMI Completed event, by Cancel, or by a failed query; cleared at the start
        /// of each async scan.
        /// </summary>
        private bool Completed { get; set; }
        #endregion

        #region public members

        /// <summary>
        /// Null until the first scan. Each query swaps in a fresh list, and the async handler adds
        /// to that list while the scanning method waits.
        /// </summary>
        public IList<SerialPortInfo> SerialPorts { get; private set; }
        #endregion

        #region private methods

        /// <summary>
        /// Setting the flag here is what releases the wait loop in the async scans once WMI reports
        /// the operation as ended.
        /// </summary>
        private void WatcherCompleted(object sender, CompletedEventArgs e)
        {
            Completed = true;
            Trace.TraceInformation(string.Format("Scannning Completed:{0}", e.Status));
        }


        /// <summary>
        /// Runs once for each device WMI returns and copies its properties into a SerialPortInfo,
        /// whose port number is later parsed from Name. A failure is logged and that device is
        /// dropped, so one bad entry does not stop the scan.
        /// </summary>
        private void WatcherObjectReady(object sender, ObjectReadyEventArgs e)
        {
            try
            {
                var serialPort = new SerialPortInfo
                {
                    DeviceId = e.NewObject["DeviceID"] as string,
                    Name = e.NewObject["Name"] as string,
                    Manufacturer = e.NewObject["Manufacturer"] as string,
                    Description = e.NewObject["Description"] as string,
                    Status = e.NewObject["Status"] as string,
                    ConfigManagerCode = Enum.GetName(typeof(ConfigManagerErrorCode), e.NewObject["ConfigManagerErrorCode"])
                };
                Trace.TraceInformation(serialPort.ToString());
                SerialPorts.Add(serialPort);
            }
            catch (ManagementException mex)
            {
                Trace.TraceError("Error: " + mex.Message);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error: {0}", ex));
            }
        }

        #endregion
        public PortScanner()
        {
            // Off Windows no observer is made; ScanAll and ScanByPortNumber check the platform
            // themselves and read the OS port list instead.
            if (!OperatingSystem.IsWindows()) return;
            _watcher = new ManagementOperationObserver();
            _watcher.ObjectReady += WatcherObjectReady;
            _watcher.Completed += WatcherCompleted;
        }

        public void ScanAllAsync()
        {
            try
            {
                Completed = false;
                // The LIKE pattern matches any device name containing "(COM", such as "USB Serial
                // Device (COM4)".
                var task = Task.Factory.StartNew(() => ScanQueryAsync(new SelectQuery("SELECT * FROM Win32_PNPEntity WHERE Name Like '%(COM%'")));
               
                // The task ends as soon as the query is handed to WMI. After the first Wait, each
                // further call returns at once, so the loop keeps polling until the flag is set.
                while (!Completed)
                {
                    task.Wait();
                }
            }
            catch (AggregateException aex)
            {
                // A failed query reaches this point wrapped by the task. Its errors are only
                // logged, so the caller gets no exception and reads SerialPorts as it stands.
                foreach (var ex in aex.InnerExceptions)
                {
                    Trace.TraceError(ex.Message,ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message, ex.StackTrace);
                throw;
            }
            
        }

         /// <summary>
         /// On Windows the WMI results are mapped with the same fields as the async handler uses;
         /// elsewhere each OS port name becomes one entry.
         /// </summary>
         public void ScanAll()
         {
             if (!OperatingSystem.IsWindows())
             {
                 SerialPorts = OsSerialPorts().ToList();
                 return;
             }
             // ScanQuery has already reset SerialPorts to an empty list, so the loop below fills a
             // fresh list.
             var components = ScanQuery(new SelectQuery("SELECT * FROM Win32_PNPEntity WHERE Name Like '%(COM%'"));
             foreach (var obj in components)
             {
                 var serialPort = new SerialPortInfo
                 {
                     DeviceId = obj["DeviceID"] as string,
                     Name = obj["Name"] as string,
                     Manufacturer = obj["Manufacturer"] as string,
                     Description = obj["Description"] as string,
                     Status = obj["Status"] as string,
                     ConfigManagerCode = Enum.GetName(typeof(ConfigManagerErrorCode), obj["ConfigManagerErrorCode"])
                 };
                 Trace.TraceInformation(obj.ToString());
                 SerialPorts.Add(serialPort);
             }
         }


        /// <summary>
        /// Follows the same flow as ScanAllAsync but for one port, and query failures are rethrown
        /// after logging. It returns the first collected device whose parsed port number equals
        /// portNumber, or null when none does.
        /// </summary>
        public SerialPortInfo ScanByPortNumberAsync(short portNumber)
        {
            try
            {
                Completed = false;
                // For portNumber 3 the pattern is '%(COM3)', which matches names ending in
                // "(COM3)" but not "(COM30)".
                var task = Task.Factory.StartNew(() => ScanQueryAsync(new SelectQuery(string.Format("SELECT * FROM Win32_PNPEntity WHERE Name Like '%(COM{0})'", portNumber))));

                while (!Completed)
                {
                    task.Wait();
                }
                return SerialPorts.FirstOrDefault(x => x.PortNumber == portNumber);
            }
            catch (AggregateException aex)
            {
                foreach (var ex in aex.InnerExceptions)
                {
                    Trace.TraceError(ex.Message, ex.StackTrace);
                }
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message, ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// After this call, SerialPorts holds only matching entries, and its first item (or null)
        /// is returned. Off Windows the match depends on the "(COMn)" part of the names that
        /// OsSerialPorts builds.
        /// </summary>
        public SerialPortInfo ScanByPortNumber(ushort portNumber)
        {
            if (!OperatingSystem.IsWindows())
            {
                SerialPorts = OsSerialPorts().Where(x => x.PortNumber == portNumber).ToList();
                return SerialPorts.FirstOrDefault();
            }
           // Keeps the first mapped device whose Name parses to the requested number. The ushort
           // portNumber and the short PortNumber are both widened to int for the comparison.
           var result = ScanQuery(new SelectQuery(string.Format("SELECT * FROM Win32_PNPEntity WHERE Name Like '%(COM{0})'", portNumber))).Select(x => new SerialPortInfo
                 {
                     DeviceId = x["DeviceID"] as string,
                     Name = x["Name"] as string,
                     Manufacturer = x["Manufacturer"] as string,
                     Description = x["Description"] as string,
                     Status = x["Status"] as string,
                     ConfigManagerCode = Enum.GetName(typeof(ConfigManagerErrorCode), x["ConfigManagerErrorCode"])
                 }).FirstOrDefault(x => x.PortNumber == portNumber);

            // ScanQuery emptied SerialPorts before running, so after this line it holds only the
            // match, if there is one.
            if (result != null)
            {
                SerialPorts.Add(result);
            }
            return SerialPorts.FirstOrDefault();
        }

        /// <summary>
        /// The OS's port names (COM3 on Windows, /dev/ttyUSB0 on Linux) with the same "(name)"
        /// suffix as the WMI names; the name is also the device id, which carries a path name.
        /// </summary>
        private static IEnumerable<SerialPortInfo> OsSerialPorts()
        {
            // Manufacturer, Description and ConfigManagerCode stay null for these entries.
            return SerialPort.GetPortNames().Select(name => new SerialPortInfo
            {
                DeviceId = name,
                Name = $"SerialPort({name})",
                Status = "OK"
            });
        }

        /// <summary>
        /// Cancel a WMI operation.
        /// </summary>
        public void Cancel()
        {
            // The flag is set before cancelling, so an async scan's wait loop ends at once.
            Completed = true;
            _watcher.Cancel();
        }

        private IEnumerable<ManagementBaseObject> ScanQuery(SelectQuery selectQuery)
        {
            try
            {
                SerialPorts = new List<SerialPortInfo>();
                var searcher = new ManagementObjectSearcher(new ManagementScope(), selectQuery);
                Trace.TraceInformation("Installed Components.");
                // Cast only wraps the returned collection; objects are read as the caller iterates
                // over it.
                return searcher.Get().Cast<ManagementBaseObject>();
            }
            catch (ManagementException me)
            {
                Trace.TraceError(string.Format("Failed to run {0}: ", selectQuery)  + me.Message, me.StackTrace);
                Completed = true;
                throw;
            }
            catch (Exception e)
            {
                Trace.TraceError(string.Format("Error: {0}", e));
                Completed = true;
                throw;
            }
        }

        private void ScanQueryAsync(SelectQuery selectQuery)
        {
            try
            {
                SerialPorts = new List<SerialPortInfo>();
                var searcher = new ManagementObjectSearcher(new ManagementScope(), selectQuery);
                Trace.TraceInformation("Installed Components.");
                // Passing the observer makes Get return at once. Rows then arrive through
                // ObjectReady and the end of the query through Completed.
                searcher.Get(_watcher);
            }
            catch (ManagementException me)
            {
                Trace.TraceError(string.Format("Failed to run {0}: ", selectQuery) + me.Message, me.StackTrace);
                // Marks the scan as finished before the exception reaches the waiting caller
                // through the task.
                Completed = true;
                throw;
            }
            catch (Exception e)
            {
                Trace.TraceError(string.Format("Error: {0}", e));
                Completed = true;
                throw;
            }
        }
    }
}
