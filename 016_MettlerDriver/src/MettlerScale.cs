/*
 * Adapts the serial connector to the IScalePlugin interface. Connect builds a fresh connector for
 * the stored port, subscribes to its events and re-raises them with this object as sender.
 * SetWeight and Tare act only when Connected reports true. Because Connected calls IsConnected,
 * each check can block for about a second while the scale is unreachable.
 */
using AN.InstrumentManager.Common.Enums;
using AN.MM.Scale.Shared;
using AN.MM.Scale.Shared.EventArgs;
using AN.MM.Scale.Shared.Model;
using System;

namespace Mettler.Driver
{
    public class MettlerScale : IScalePlugin, IDisposable
    {
        private MettlerConnector connector;
        private string portNumber;

        /// <summary>
        /// Built anew on each access from the current connector's parsed values, so it shows
        /// whatever the last I3 reply supplied.
        /// </summary>
        public ScaleInfo Info => new ScaleInfo
        {
            ConnectionType = "Serial",
            FirmwareVersion = this.connector.FirmwareVersion,
            Id = "mettler-scale",
            InstrumentType = InstrumentType.Scale,
            Name = "Mettler BBA (serial)",
            SerialNumber = this.connector.SerialNumber
        };
        public event EventHandler<WeightReceivedEventArgs> WeightReceived;
        public event EventHandler<System.EventArgs> ConnectionChanged;
        public bool Connected => this.connector != null && this.connector.IsConnected();
        public MettlerScale(string portNumber)
        {
            this.portNumber = portNumber;
        }
        public bool Connect()
        {
            // A connector that still reports connected is reused; a stale one is disposed, and the
            // code pauses a second before a new one reopens the same port.
            if (this.connector != null)
                if (this.connector.IsConnected()) return true;
                else
                {
                    Disconnect();
                    System.Threading.Thread.Sleep(1000);
                }

            this.connector = new MettlerConnector(portNumber);
            this.connector.WeightReceived += Connector_WeightReceived;
            this.connector.ConnectionChanged += Connector_ConnectionChanged;
            return this.connector.Connect();
        }
        public void Disconnect()
        {
            if (connector != null)
            {
                connector.Dispose();
                connector = null;
            }
        }
        public void SetWeight(double value)
        {
            // Skipped silently when not connected; otherwise the connector tares first and then
            // sends the target.
            if (this.Connected)
                this.connector.SetTargetWeight(value);
        }

        public void Tare()
        {
            if (this.Connected)
            {
                this.connector.Tare();
            }
        }

        private void Connector_WeightReceived(object sender, WeightReceivedEventArgs e)
        {
            WeightReceived?.Invoke(this, e);
        }

        private void Connector_ConnectionChanged(object sender, System.EventArgs e)
        {
            ConnectionChanged?.Invoke(this, System.EventArgs.Empty);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Disconnect already disposes and clears the connector, so the block below acts only
            // when Connected was false but a connector still exists.
            if (this.Connected)
                this.Disconnect();

            if (disposing)
            {
                if (this.connector != null)
                {
                    this.connector.Dispose();
                    this.connector = null;
                }
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
