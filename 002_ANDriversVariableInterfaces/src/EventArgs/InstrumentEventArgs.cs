namespace AN.Drivers.Variable.Interfaces.EventArgs {
  /// <summary>
  /// Base for events tied to one instrument connection; the setter is protected internal so only
  /// derived types or this assembly can retarget it.
  /// </summary>
  public class InstrumentEventArgs : System.EventArgs {

    #region Public Properties

    /// <summary>
    /// To use connection: IVariableConnection connection = args.Connection as IVariableConnection;
    /// </summary>
    /// <value>
    /// The instrument.
    /// </value>
    public IVariableConnection Connection { get; protected internal set; }

    #endregion Public Properties

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentEventArgs"/> class.
    /// </summary>
    /// <param name="connection">The connection.</param>
    public InstrumentEventArgs(IVariableConnection connection) {
      // Connection may be null; handlers should check before use.
      Connection = connection;
    }

    #endregion Public Constructors
  }
}
