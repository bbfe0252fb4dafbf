using AN.Drivers.SelveRa.Info;
using System;

namespace AN.Drivers.SelveRa.EventArgs
{
    /// <summary>
    /// Event arguments for instrument scanning, which could be inherited for specific scan type
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class InstrumentEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentEventArgs"/> class.
        /// </summary>
        /// <param name="connection">The <see cref="SelveRaConnection"/> instance.</param>
        public InstrumentEventArgs(SelveRaConnection connection)
        {
            // Can be replaced by derived classes or by code in the same assembly.
            Connection = connection;
        }

        /// <summary>
        /// Gets connection, which contains the information about the instrument and connection class
        /// </summary>
        public SelveRaConnection Connection { get; protected internal set; }
    }
}
