using System;

namespace AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors {
  /// <summary>
  /// Maps a device-reported error code to an exception; Title is kept apart from Message because
  /// Message may fall back to it.
  /// </summary>
  public class DeviceErrorException: VariableException {

    #region Public Properties
    public Enums.CALLABEXErrorCodes Code { get; set; }
    public string Title { get; set; }

    #endregion Public Properties


    #region Public Constructors
    /// <summary>
    /// Chains to the full constructor with no inner exception, so field setup lives in one place.
    /// </summary>
    internal DeviceErrorException(string title, string message, Enums.CALLABEXErrorCodes errorCode) : this(title, message, errorCode, null) { }

    /// <summary>
    /// When message is null, the title becomes Message, so Message is never null as long as a title
    /// is given.
    /// </summary>
    internal DeviceErrorException(string title, string message, Enums.CALLABEXErrorCodes errorCode, Exception inner): base(message ?? title, inner) {
      Title = title;
      Code = errorCode;
    }

    #endregion Public Constructors

    #region Protected Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceErrorException"/> class.
    /// This constructor is called during deserialization to reconstitute the exception
    /// object transmitted over a stream.
    /// </summary>
    /// <param name="info">The information.</param>
    /// <param name="context">The context.</param>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
    protected DeviceErrorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
      // Keys must match those written in GetObjectData; Title may come back null if it was null
      // when serialized.
      Code = (Enums.CALLABEXErrorCodes)info.GetValue("DeviceErrorException.Code", typeof(Enums.CALLABEXErrorCodes));
      Title = (string)info.GetValue("DeviceErrorException.Title", typeof(string));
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
      if(info == null) {
        throw new ArgumentNullException(nameof(info));
      }

      // Code and Title are stored under class-prefixed keys so they cannot collide with base
      // exception entries.
      info.AddValue("DeviceErrorException.Code", Code);
      info.AddValue("DeviceErrorException.Title", Title);
      base.GetObjectData(info, context);
    }

    #endregion Public Methods
  }
}
