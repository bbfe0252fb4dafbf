/*
 * Abstract base for device commands that produce a typed result: it holds the instrument
 * connection, opens and closes SerialJsonDeviceDriver.Instance with that connection's port
 * settings, and turns a device error reply into an exception. Subclasses implement Execute and
 * describe themselves through the abstract properties, calling Open, Close and
 * ThrowIfErrorResponse as their protocol needs. ThrowIfErrorResponse reads a reply as
 * ErrorCommandData. A NO_ERROR code returns quietly; any other code is traced with the calling
 * file's name and thrown as a DeviceErrorException.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Exceptions.DeviceErrors;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Commands.Interface;
using AN.Drivers.Variable.Internal.Driver;

namespace AN.Drivers.Variable.Internal.Commands.BaseCommands
{
    internal abstract class BaseCommand<T> : ICommandWithResult<T>
    {
        public abstract bool HasMultilineResponse { get; }
        public abstract string CommandDescription { get; }
        public virtual T Result { get; protected set; }
        public string ErrorMessage { get; protected set; }
        public IVariableConnection InstrumentConnection { get; }
        public abstract DriverCommand DriverCommand { get; }

        protected BaseCommand(IVariableConnection connection)
        {
            // A null connection fails here with CommunicationException, so InstrumentConnection is
            // never null once the object exists.
            InstrumentConnection = connection ?? throw new CommunicationException("No connection was provided.");
        }

        protected void Open()
        {
            try
            {
                SerialJsonDeviceDriver.Instance.Open(InstrumentConnection.PortSettings);
            }
            catch (Exception e)
            {
                // The trace is only a log entry; the bare throw rethrows the same exception with
                // its stack trace intact.
                System.Diagnostics.Trace.TraceError($"Error while opening instrument connection. {e}");
                throw;
            }
        }

        protected void Close()
        {
            try
            {
                SerialJsonDeviceDriver.Instance.Close();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError($"Error while closing instrument connection. {e}");
                throw;
            }
        }

        /// <summary>
        /// callerFilePath is filled in automatically with the calling source file's path unless a
        /// caller passes one.
        /// </summary>
        protected void ThrowIfErrorResponse(string[] jsonResponse, [CallerFilePath] string callerFilePath = null)
        {
            var errorResult = BaseCommandData.DeserializeOneLine<ErrorCommandData>(jsonResponse);

            if (errorResult.Code == CALLABEXErrorCodes.NO_ERROR)
            {
                return;
            }

            // For example, a path ending in "GetTimeCommand.cs" gives "GetTimeCommand" in the
            // trace message.
            var callerName = Path.GetFileNameWithoutExtension(callerFilePath);

            System.Diagnostics.Trace.TraceError($"{callerName} encountered an error: {errorResult.Code} - {errorResult.Message}");
            throw new DeviceErrorException(errorResult.Title, errorResult.Message, errorResult.Code);
        }

        /// <summary>
        /// Overload for a reply held in a single string; the check, trace and throw are the same as
        /// the array form.
        /// </summary>
        protected void ThrowIfErrorResponse(string jsonResponse, [CallerFilePath] string callerFilePath = null)
        {
            var errorResult = BaseCommandData.DeserializeOneLine<ErrorCommandData>(jsonResponse);

            if (errorResult.Code == CALLABEXErrorCodes.NO_ERROR)
            {
                return;
            }

            var callerName = Path.GetFileNameWithoutExtension(callerFilePath);

            System.Diagnostics.Trace.TraceError($"{callerName} encountered an error: {errorResult.Code} - {errorResult.Message}");
            throw new DeviceErrorException(errorResult.Title, errorResult.Message, errorResult.Code);
        }

        public abstract bool Execute();
    }
}
