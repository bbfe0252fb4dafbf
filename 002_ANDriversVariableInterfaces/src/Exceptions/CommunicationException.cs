using System;

namespace AN.Drivers.Variable.Interfaces.Exceptions
{
    /// <summary>
    /// Raised when the serial port cannot be opened, written, read or closed.
    /// </summary>
    [Serializable]
    public class CommunicationException : VariableException
    {
        public CommunicationException(string message)
            : base(message)
        { }

        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
