using System.IO.Ports;

namespace AN.Drivers.SelveRa.Info
{
    /// <summary>
    /// USB port settings
    /// </summary>
    public class SelveRaPortSettingsUSB : SelveRaPortSettings
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SelveRaPortSettingsUSB"/> class.
        /// </summary>
        public SelveRaPortSettingsUSB()
            : base(Parity.None, 19200, 8, StopBits.One, 10, 2, 2)
        {
            // The parameterless constructor sets DTR and RTS on top of the base defaults of 19200
            // baud, 8 data bits, no parity and one stop bit. The string constructor does not set
            // them and relies on whatever the arguments give.
            DtrEnable = true;
            RtsEnable = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelveRaPortSettingsUSB"/> class.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        public SelveRaPortSettingsUSB(string arguments)
            : base(arguments)
        {
        }

        #endregion

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override SelveRaPortSettings Clone()
        {
            // Clone starts from the parameterless constructor, so every setting listed here
            // overwrites those defaults. A new setting added to the base class will hold the USB
            // default in the copy unless it is added to this list.
            return new SelveRaPortSettingsUSB
                   {
                       BaudRate = BaudRate,
                       DataBits = DataBits,
                       DtrEnable = DtrEnable, EnableSyncRequest = EnableSyncRequest,
                       Handshake = Handshake,
                       InXonXoff = InXonXoff,
                       OutCtsFlow = OutCtsFlow,
                       OutXonXoff = OutXonXoff,
                       ParityBits = ParityBits,
                       PortNumber = PortNumber,
                       ReadTimeout = ReadTimeout,
                       RtsEnable = RtsEnable,
                       StopBits = StopBits,
                       SyncTimeout = SyncTimeout,
                       WriteTimeout = WriteTimeout
                   };
        }
    }
}
