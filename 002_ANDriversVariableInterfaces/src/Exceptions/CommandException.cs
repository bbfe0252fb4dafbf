using System;

namespace AN.Drivers.Variable.Interfaces.Exceptions {
  /// <summary>
  /// Carries which driver command failed, so callers can tell failures apart without parsing the
  /// message text.
  /// </summary>
  [Serializable]
  public class CommandException: VariableException {

    #region Public Properties
    public Enums.DriverCommand DriverCommand { get; set; }

    #endregion Public Properties


    #region Public Constructors
    /// <summary>
    /// Internal, so only this assembly raises it; callers catch it but never construct it.
    /// </summary>
    internal CommandException(string message, Enums.DriverCommand command) : base(message) {
      DriverCommand = command;
    }

    internal CommandException(string message, Enums.DriverCommand command, Exception inner): base(message, inner) {
      DriverCommand = command;
    }

    #endregion Public Constructors

    #region Protected Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandException"/> class.
    /// This constructor is called during deserialization to reconstitute the exception
    /// object transmitted over a stream.
    /// </summary>
    /// <param name="info">The information.</param>
    /// <param name="context">The context.</param>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
    protected CommandException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context) {
      // The key must match the one written in GetObjectData, or deserialization throws for a
      // missing member.
      DriverCommand = (Enums.DriverCommand)info.GetValue("CommandException.DriverCommand", typeof(Enums.DriverCommand));
    }

    #endregion Protected Constructors

    #region Public Methods

    /// <summary>
    /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
    /// <exception cref="ArgumentNullException">info</exception>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
      // The null check comes first so no partial state is written before the base call would fail.
      if(info == null) {
        throw new ArgumentNullException(nameof(info));
      }

      // The value is written before the base data; both keys live in the same SerializationInfo,
      // so the class-name prefix keeps them from clashing with base entries.
      info.AddValue("CommandException.DriverCommand", DriverCommand);
      base.GetObjectData(info, context);
    }

    #endregion Public Methods
  }
}
