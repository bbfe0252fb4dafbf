/*
 * Drives a serial scale through one background task that owns the native connector. Public calls
 * put commands on a concurrent queue, then block on a matching manual-reset wait handle until the
 * loop signals it. The loop opens a connector, publishes ScaleInfo and the connection state, and
 * then alternates between running queued commands and polling the weight; OnWeightReceived filters
 * each reading before raising WeightReceived. A failed connect attempt ends the loop, because
 * _shouldReconnect follows the connect result. An exception after a successful connect leaves the
 * using block and, after a 50 ms pause, opens a new connector. SetWeight and Tare first call
 * Connect when not connected.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using AN.InstrumentManager.Common.Enums;
using AN.MM.Scale.Shared;
using AN.MM.Scale.Shared.EventArgs;
using AN.MM.Scale.Shared.Model;

namespace PMA.V7500.Driver
{
    public class PMA7500Scale : IScalePlugin, IDisposable
    {
        /// <summary>
        /// Port name handed to every new PMAConnector the loop creates; it cannot change after
        /// construction.
        /// </summary>
        private readonly string _serialPort;
        /// <summary>
        /// Last weight raised through WeightReceived, compared with each new reading together with
        /// _ticksLastWeightSend.
        /// </summary>
        private double _lastWeight;
        /// <summary>
        /// Keeps the loop's outer while running. Connect sets it to true, each attempt sets it to
        /// that attempt's result, and a Disconnect command clears it. Connect also reads it to tell
        /// a loop that is still reconnecting from one that is ending.
        /// </summary>
        private bool _shouldReconnect;

        /// <summary>
        /// Null until the loop's first connect attempt, then replaced on every attempt, failed ones
        /// included. After a failure, serial number and firmware keep whatever the connector held,
        /// which is null when its queries never ran.
        /// </summary>
        protected ScaleInfo ScaleInfo;
        /// <summary>
        /// Written only by the loop, from each connect result and from a Disconnect command. The
        /// inner loop tests the virtual Connected property, so an override of Connected also
        /// decides how long that loop runs.
        /// </summary>
        protected bool connected;
        /// <summary>
        /// All four handles are manual-reset and start unsignaled. Each caller resets its own
        /// handle before queuing work, so a signal left over from an earlier call cannot release it
        /// early.
        /// </summary>
        protected readonly EventWaitHandle ConnectWaitHandle;
        protected readonly EventWaitHandle SetWeightWaitHandle;
        protected readonly EventWaitHandle TareWaitHandle;
        protected readonly EventWaitHandle DisconnectWaitHandle;
        /// <summary>
        /// Drained only by the loop task, one command per pass. Commands take priority over weight
        /// polling.
        /// </summary>
        protected readonly ConcurrentQueue<ScaleCommand> Queue;
        /// <summary>
        /// Null until the first Connect. After that, it holds the most recently started loop task.
        /// </summary>
        private Task _loop;


        /// <summary>
        /// Only SerialNumber and FirmwareVersion come from the connector; every other field is a
        /// constant.
        /// </summary>
        private ScaleInfo GetScaleInfo(PMAConnector connector)
        {
            return new ScaleInfo()
            {
                ConnectionType = "Serial",
                FirmwareVersion = connector.FirmwareVersion,
                Id = "pma-7500-scale",
                InstrumentType = InstrumentType.Scale,
                Name = "Sartorius PMA (serial)",
                SerialNumber = connector.SerialNumber
            };
        }
        #region IScalePlugin member variables
        public ScaleInfo Info => ScaleInfo;

        public virtual bool Connected => connected;

        public event EventHandler Disconnected;

        public event EventHandler<WeightReceivedEventArgs> WeightReceived;
        #endregion

        /// <summary>
        /// Builds the queue and the handles. The port constructor chains here, so every instance
        /// has them.
        /// </summary>
        public PMA7500Scale()
        {
            _serialPort = "COM3";
            Queue = new ConcurrentQueue<ScaleCommand>();
            ConnectWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            DisconnectWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            SetWeightWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            TareWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor under C# overload rules.
        /// This one runs only when a port is passed.
        /// </summary>
        public PMA7500Scale(string serialPort = "COM3") : this()
        {
            _serialPort = serialPort;
        }

        #region IScalePlugin Methods
        /// <summary>
        /// One loop per scale: a live loop answers for itself. Otherwise lets an ending loop finish,
        /// drops the commands it left, starts a new loop and blocks until its first connect attempt
        /// finishes. The loop sets ConnectWaitHandle whether or not that attempt succeeded.
        /// </summary>
        public virtual bool Connect()
        {
            try
            {
                // A second caller arriving while the loop is still attempting waits for the same
                // signal. Because the handle stays set after the first attempt, later callers
                // return the current Connected at once.
                if (_loop?.IsCompleted == false && _shouldReconnect)
                {
                    ConnectWaitHandle.WaitOne();
                    return Connected;
                }
                // A loop that is still running but has stopped reconnecting, for example after a
                // Disconnect command, is awaited here. Any exception, including one from this
                // wait, makes Connect return false.
                _loop?.Wait();
                Queue.Clear();
                // Must be reset before the new loop starts, or WaitOne could return on the
                // previous loop's signal.
                ConnectWaitHandle.Reset();
                // Must be true before the task starts; otherwise the outer while exits at once and
                // nothing sets ConnectWaitHandle.
                _shouldReconnect = true;
                RunCommunicationLoop();
                // Waits with no timeout. A native open that hangs therefore blocks the caller as
                // well.
                ConnectWaitHandle.WaitOne();
                return Connected;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public virtual void Disconnect()
        {
            // Only a running loop can acknowledge the command.
            if (_loop == null || _loop.IsCompleted) return;
            DisconnectWaitHandle.Reset();
            // The loop sets the handle before it leaves its using block. The native session is
            // therefore closed after WaitAny returns, around the following pause. A loop that ends
            // on its own also ends the wait.
            Queue.Enqueue(new ScaleCommand(CommandType.Disconnect));
            WaitHandle.WaitAny(new[] { DisconnectWaitHandle, ((IAsyncResult)_loop).AsyncWaitHandle });
            Thread.Sleep(1000);
        }

        public virtual void SetWeight(double value)
        {
            // Connects on demand. The exception is thrown only when that connect attempt also
            // fails.
            if (!Connected && !Connect())
            {
                throw new Exception("Cannot perform a SetWeight if there is no connection established first.");
            }

            SetWeightWaitHandle.Reset();
            Queue.Enqueue(new ScaleCommand(CommandType.SetWeight) { Value = value });
            // The loop sets this handle in a finally block. The caller therefore returns even when
            // the connector throws, and that exception never reaches the caller.
            SetWeightWaitHandle.WaitOne();
        }

        public virtual void Tare()
        {
            if (!Connected && !Connect())
            {
                throw new Exception("Cannot perform a SetWeight if there is no connection established first.");
            }

            TareWaitHandle.Reset();
            Queue.Enqueue(new ScaleCommand(CommandType.Tare));
            TareWaitHandle.WaitOne();
        }
        #endregion

        #region Event invokers
        /// <summary>
        /// Starts at construction time. With _lastWeight at 0, a reading of 0 in the first second
        /// is therefore not raised.
        /// </summary>
        private long _ticksLastWeightSend = DateTime.Now.Ticks;
        public virtual void OnWeightReceived(double weight)
        {
            // A reading is raised when it differs from the last one or when more than 1000 ms have
            // passed since the last raise. Example: equal readings every 200 ms are raised once,
            // then again about every 1.2 s.
            if (_lastWeight != weight ||
                DateTime.Now.Ticks - _ticksLastWeightSend > TimeSpan.FromMilliseconds(1000).Ticks)
            {
                _lastWeight = weight;
                _ticksLastWeightSend = DateTime.Now.Ticks;
                // Runs on the loop's thread, so handlers delay the next poll or command.
                WeightReceived?.Invoke(this, new WeightReceivedEventArgs(weight));
            }
        }

        public virtual void OnDisconnected()
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        protected void RunCommunicationLoop()
        {
            // Starts the loop body on a thread-pool thread and keeps the task in _loop for Connect
            // and Disconnect.
            _loop = Task.Factory.StartNew(() =>
            {
                // The connector formats and parses doubles with the thread culture. This setting
                // gives the "F" and "F1" strings a dot separator.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                while (_shouldReconnect)
                {
                    try
                    {
                        // A new connector on every attempt. Leaving the block, normally or through
                        // an exception, disposes it and closes the native session.
                        using (var connector = new PMAConnector(_serialPort))
                        {
                            connected = connector.Connect();
                            // A failed attempt clears the flag, so the outer loop ends after this
                            // pass. A successful attempt keeps it true, so a later exception leads
                            // to a new attempt.
                            _shouldReconnect = connected;//break looping if is already connected
                            ScaleInfo = GetScaleInfo(connector);
                            ConnectWaitHandle.Set();
                            while (Connected)
                            {
                                // Weight is polled only when no command is waiting, so a burst of
                                // commands delays readings.
                                var hasCommand = Queue.TryDequeue(out var command);
                                if (!hasCommand)
                                {
                                    var weight = connector.ReadWeight();
                                    // ReadWeight returns null when the reply does not split into
                                    // four fields; such readings are skipped.
                                    if (!string.IsNullOrEmpty(weight))
                                    {
                                        // In grams: " 12.5 g" gives 12.5. If parsing fails, 0
                                        // is still reported.
                                        OnWeightReceived(PMAConnector.ParseWeight(weight));
                                    }
                                    continue;
                                }
                                
                                switch (command.CommandType)
                                {
                                    case CommandType.SetWeight:
                                        // "F" gives two decimals under the invariant culture. The
                                        // connector then rounds the target to one decimal. The
                                        // caller is released even when the scale fails.
                                        try { connector.SetTargetWeight(command.Value.ToString("F")); }
                                        finally { SetWeightWaitHandle.Set(); }
                                        break;
                                    case CommandType.Tare:
                                        try { connector.Tare(); }
                                        finally { TareWaitHandle.Set(); }
                                        break;
                                    case CommandType.Disconnect:
                                        // Clearing connected ends the inner loop. Clearing
                                        // _shouldReconnect ends the outer loop after the 50 ms
                                        // pause.
                                        connected = false;
                                        _shouldReconnect = false;
                                        DisconnectWaitHandle.Set();
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                    // Pause between connection attempts. It also runs once after a Disconnect,
                    // before the task ends.
                    Thread.Sleep(50);
                }
            });
        }

        #region IDisposable Support
        /// <summary>
        /// IDispose implementation including Disconnect
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            //For now we are disconnecting always for safety.
            if (Connected)
            {
                // Runs only while Connected, so disposing an unconnected instance leaves any
                // ending loop alone.
                Disconnect();
            }
        }

        /// <summary>
        /// IDispose implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
