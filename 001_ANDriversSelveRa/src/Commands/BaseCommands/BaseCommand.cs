/*
 * Shared base for instrument commands: it requires a connection at construction and wraps the
 * opening and closing of the one SerialDeviceDriver instance around subclass work. Subclasses call
 * Open before sending and Close afterwards, and both log a failure and rethrow the original
 * exception.
 */
using System;
using System.Diagnostics;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;
using AN.Drivers.SelveRa.Driver;

namespace AN.Drivers.SelveRa.Commands.BaseCommands
{
    public abstract class BaseCommand : ICommand
    {
        protected BaseCommand(SelveRaConnection connection)
        {
            // A null connection is rejected at once, so InstrumentConnection is never null
            // afterwards.
            if (connection == null) throw new CommunicationException("No connection was provided.");

            InstrumentConnection = connection;
        }

        public SelveRaConnection InstrumentConnection { get; private set; }

        protected void Open()
        {
            try
            {
                // Port settings come from the connection given to the constructor, while the
                // driver itself is a shared singleton.
                var cs = InstrumentConnection.PortSettings;
                SerialDeviceDriver.Instance.Open(cs);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error while opening instrument connection. {0}", ex));
                throw;
            }
        }

        protected void Close()
        {
            try
            {
                SerialDeviceDriver.Instance.Close();
            }
            catch (Exception)
            {
                Trace.TraceError("Error while closing instrument connection.");
                throw;
            }
        }

        #region ICommand Members

        public abstract string CommandDescription { get; }

        public abstract DriverCommand DriverCommand { get; }

        public abstract void Execute();

        #endregion
    }
}
