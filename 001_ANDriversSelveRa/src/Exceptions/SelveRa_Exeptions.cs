/*
 * Exception types for the driver. SelveRaException is the common base, and CommandException also
 * records which driver command failed. CommunicationException covers serial-link failures and
 * writes its message to the trace error log as soon as it is created with one.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;
using AN.Drivers.SelveRa.Enums;

#region Base Exception

namespace AN.Drivers.SelveRa.Exceptions
{
    public class SelveRaException : Exception
    {
        public SelveRaException(string message)
            : base(message)
        { }

        public SelveRaException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor, so the base type can be rebuilt from serialized data.
        /// </summary>
        protected SelveRaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}


#endregion

#region Driver Command Exception
namespace AN.Drivers.SelveRa.Exceptions
{
    public class CommandException : SelveRaException
    {
        public DriverCommand DriverCommand {get; set; }

        public CommandException(DriverCommand command, string message)
            : base(message)
        {
            DriverCommand = command;
        }

        public CommandException(DriverCommand command, string message, Exception inner)
            : base(message, inner)
        {
            DriverCommand = command;
        }
    }
}
#endregion

#region Communication Exception
namespace AN.Drivers.SelveRa.Exceptions
{
    public class CommunicationException : SelveRaException
    {
        public CommunicationException()
            : base(string.Empty)
        { }

        public CommunicationException(string message)
            : base(message)
        {
            // Tracing happens in the constructor, so every CommunicationException built with a
            // message is logged, even one that is later caught and wrapped.
            Trace.TraceError(message);
        }

        public CommunicationException(string message, Exception inner)
            : base(message, inner)
        {
            Trace.TraceError("{0}: {1}", message, inner);
        }
    }
}
#endregion
