/*
 * Watches WMI Win32_DeviceChangeEvent notifications and raises the static PortsChanged event with
 * Insertion for arrivals (EventType 2) and Removal for removals (EventType 3); the query does not
 * filter by device type. Instance lazily builds one object, whose constructor creates both
 * watchers. StartService must be called before any event arrives. Dispose stops and releases the
 * watchers and clears the singleton, so the next Instance access builds fresh watchers. The static
 * fields and the running flag are shared, and LockObject guards their access.
 */
using System;
using System.Diagnostics;
using System.Management;
using AN.Drivers.SelveRa.Exceptions;

namespace AN.Drivers.SelveRa.Driver
{
    internal class SerialPortMonitorService : IDisposable
    {
        /// <summary>
        /// Guards the singleton field and the Start/Stop transitions; Dispose takes it only while
        /// clearing the singleton.
        /// </summary>
        private static readonly object LockObject = new object();

        private static ManagementEventWatcher _arrival;
        private static ManagementEventWatcher _removal;
        private static SerialPortMonitorService _serialPortMonitorService;

        /// <summary>
        /// Static, so subscribers stay attached when a disposed instance is replaced by a new one.
        /// </summary>
        public static event EventHandler<PortsChangedArgs> PortsChanged;
        
        public static SerialPortMonitorService Instance
        {
            get
            {
                lock (LockObject)
                {
                    // The watchers are static and are built by the constructor of each new
                    // instance; a disposed instance is replaced on the next access.
                    return _serialPortMonitorService ?? (_serialPortMonitorService = new SerialPortMonitorService());
                }
            }
        }

        private SerialPortMonitorService()
        {
            RegisterDeviceChanges();
        }

        /// <summary>
        /// Stays false if building a watcher threw a ManagementException; StartService then throws
        /// instead of starting nothing.
        /// </summary>
        private bool IsServiceRegistered { get; set; }
        private bool IsServiceRunning { get; set; }

        public void StartService()
        {
            lock (LockObject)
            {
                // Makes repeated StartService calls no-ops.
                if (IsServiceRunning)
                {
                    return;
                }

                if (!IsServiceRegistered)
                {
                    throw new SelveRaException("Device registration failed");
                }

                _arrival?.Start();
                _removal?.Start();

                IsServiceRunning = true;
            }
        }

        public void StopService()
        {
            lock (LockObject)
            {
                if (!IsServiceRunning)
                {
                    return;
                }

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
            // Guards against building a second pair of watchers.
            if (IsServiceRegistered)
            {
                return;
            }

            try
            {
                // GROUP WITHIN 1 merges matching events within a one-second window into a single
                // delivery, so a burst of changes from one plug-in raises PortsChanged once.
                _arrival = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 GROUP WITHIN 1"));
                _arrival.EventArrived += (o, args) => RaisePortsChangedEvent(o, EventType.Insertion);
                _arrival.Stopped += Arrival_Stopped;

                _removal = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3 GROUP WITHIN 1"));
                _removal.EventArrived += (o, args) => RaisePortsChangedEvent(o, EventType.Removal);
                _removal.Stopped += Removal_Stopped;

                // Set only after both watchers are built; if the removal watcher fails, the
                // arrival watcher stays assigned but the service counts as unregistered.
                IsServiceRegistered = true;
            }
            catch (ManagementException e)
            {
                Trace.TraceError($"Register device changes failed: {e.Message}");
            }
        }

        private static void RaisePortsChangedEvent(object sender, EventType eventType)
        {
            try
            {
                // Exceptions thrown by subscribers are caught and traced here, so they do not
                // propagate out of the watcher callback.
                PortsChanged?.Invoke(sender, new PortsChangedArgs(eventType));
            }
            catch (Exception e)
            {
                Trace.TraceError($"Raise ports changed event failed: {e.Message}");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path does nothing, so the watchers are released only by an explicit
            // Dispose.
            if (!disposing)
            {
                return;
            }

            // Stopping first makes sure no watcher is still delivering events when it is disposed.
            StopService();

            if (_arrival != null)
            {
                _arrival.Dispose();
                _arrival = null;
            }

            if (_removal != null)
            {
                _removal.Dispose();
                _removal = null;
            }

            IsServiceRegistered = false;

            lock (LockObject)
            {
                // Clears the field only if it still points to this object, so an older disposed
                // instance cannot drop a newer singleton.
                if (ReferenceEquals(_serialPortMonitorService, this))
                {
                    _serialPortMonitorService = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SerialPortMonitorService()
        {
            Dispose(false);
        }
    }
}
