/*
 * Signature shared by the driver's CommandExecutionStarted, Failed and Finished events.
 */
namespace AN.Drivers.Variable.Interfaces.EventArgs {
   
  public delegate void InstrumentConnectionHandler(EventArgs.CommandExecutionEventArgs args);
}
