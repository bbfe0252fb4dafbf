using System;
using System.Runtime.Serialization;

namespace AN.Drivers.Variable.Interfaces.Exceptions
{
    /// <summary>
    /// Common base, so callers can catch every Variable driver error with one handler.
    /// </summary>
    [Serializable]
    public class VariableException : Exception
    {
        public VariableException(string message)
            : base(message)
        { }

        public VariableException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected VariableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
