namespace AN.Drivers.SelveRa.EventArgs
{
    /// <summary>
    ///   Delegate for publishing the serial device driver information.
    /// </summary>
    public delegate void InstrumentConnectionHandler(CommandExecutionEventArgs args);
}
