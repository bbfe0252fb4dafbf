/*
 * Watches Windows device-change notifications through two WMI event watchers, one for arrivals and
 * one for removals, and turns each batch into a static PortsChanged event tagged Insertion or
 * Removal. The singleton registers both watchers in its constructor, but they deliver nothing
 * until StartService starts them. StopService pauses them, and Dispose releases them and clears
 * the singleton. Instance, StartService, StopService and Dispose's final step share one static
 * lock.
 */
using System;
using System.Diagnostics;
using System.Management;
using AN.Drivers.Variable.Interfaces.EventArgs;
using AN.Drivers.Variable.Interfaces.Exceptions;

namespace AN.Drivers.Variable.Internal.Driver
{
    internal class SerialPortMonitorService : IDisposable
    {
        private static readonly object LockObject = new object();
        private static ManagementEventWatcher _arrival;
        private static ManagementEventWatcher _removal;
        private static SerialPortMonitorService _serialPortMonitorService;

        public static SerialPortMonitorService Instance
        {
            get
            {
                lock (LockObject)
                {
                    // Creating the instance under the lock gives concurrent callers the same
                    // instance and builds the watchers only once.
                    return _serialPortMonitorService ??= new SerialPortMonitorService();
                }
            }
        }

        private SerialPortMonitorService()
        {
            RegisterDeviceChanges();
        }

        /// <summary>
        /// Set only when both watchers were created; StartService refuses to run without it.
        /// </summary>
        private bool IsServiceRegistered { get; set; }
        private bool IsServiceRunning { get; set; }
        public static event EventHandler<PortsChangedEventArgs> PortsChanged;

        public void StartService()
        {
            lock (LockObject)
            {
                // A second StartService call returns here, so Start is never called on watchers
                // that are already running.
                if (IsServiceRunning) return;
                if (!IsServiceRegistered)
                {
                    // Registration is attempted only in the constructor, so once it has failed
                    // this instance keeps throwing until it is disposed and Instance creates a new
                    // one.
                    throw new VariableException("Device registration failed");
                }
                else
                {
                    _arrival?.Start();
                    _removal?.Start();
                    IsServiceRunning = true;
                }
            }
        }

        public void StopService()
        {
            lock (LockObject)
            {
                if (!IsServiceRunning) return;
                _arrival?.Stop();
                _removal?.Stop();
                IsServiceRunning = false;
            }
        }

        private void Arrival_Stopped(object sender, StoppedEventArgs e)
        {
            Trace.TraceInformation($"Arrival monitoring stopped with status: {e.Status}");
        }

        private void Removal_Stopped(object sender, StoppedEventArgs e)
        {
            Trace.TraceInformation($"Removal monitoring stopped with status: {e.Status}");
        }

        private void RegisterDeviceChanges()
        {
            if (IsServiceRegistered) return;
            try
            {
                // See: https://wutils.com/wmi/root/cimv2/win32_deviceremovalevent/#fields
                // Arrival Event
                var arrivalQuery = "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 GROUP WITHIN 1";
                // GROUP WITHIN 1 makes WMI merge events in a one-second window into one
                // notification, so a single plug-in raises one PortsChanged rather than several.
                _arrival = new ManagementEventWatcher(new WqlEventQuery(arrivalQuery));
                _arrival.EventArrived += (o, args) =>
                {
                    RaisePortsChangedEvent(o, Interfaces.Enums.EventType.Insertion);
                };
                _arrival.Stopped += Arrival_Stopped;

                // Removal Event
                var removalQuery = "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3 GROUP WITHIN 1";
                _removal = new ManagementEventWatcher(new WqlEventQuery(removalQuery));
                _removal.EventArrived += (o, args) =>
                {
                    RaisePortsChangedEvent(o, Interfaces.Enums.EventType.Removal);
                };
                _removal.Stopped += Removal_Stopped;

                // Set only after both watchers exist. A ManagementException, or no WMI off Windows
                // (PlatformNotSupportedException), leaves it false.
                IsServiceRegistered = true;
            }
            catch (Exception e) when (e is ManagementException || e is PlatformNotSupportedException)
            {
                Trace.TraceError(e.Message);
            }
        }

        /// <summary>
        /// Exceptions from subscribers are logged and swallowed so a failing handler does not
        /// escape into the watcher's event callback.
        /// </summary>
        private static void RaisePortsChangedEvent(object sender, Interfaces.Enums.EventType eventType)
        {
            try
            {
                // These args carry only the event type; PortScanner attaches the port list when it
                // raises the event again.
                PortsChanged?.Invoke(sender, new PortsChangedEventArgs(eventType));
            }
            catch (Exception e)
            {
                Trace.TraceError("Raise ports changed event failed: " + e.Message);
            }
        }

        /// <summary>Releases the unmanaged resources used by an instance of the <see cref="SerialPortMonitorService" /> class and
        /// optionally releases the managed resources.</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged
        /// resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed watchers are touched only when disposing, because during finalization they
            // may already have been finalized themselves.
            if (!disposing) return;
            // Stops the watchers before disposing them; this is a no-op if they were never
            // started.
            StopService();
            if (_arrival is not null)
            {
                _arrival.Dispose();
                _arrival = null;
            }
            if (_removal is not null)
            {
                _removal.Dispose();
                _removal = null;
            }
            IsServiceRegistered = false;
            // A disposed instance is replaced on the next access to Instance.
            lock (LockObject)
            {
                // The reference check stops this call from clearing a newer instance created after
                // this one was disposed.
                if (ReferenceEquals(_serialPortMonitorService, this)) _serialPortMonitorService = null;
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
        /// Finalizes an instance of the <see cref="SerialPortMonitorService"/> class.
        /// </summary>
        ~SerialPortMonitorService()
        {
            Dispose(false);
        }
    }
}
