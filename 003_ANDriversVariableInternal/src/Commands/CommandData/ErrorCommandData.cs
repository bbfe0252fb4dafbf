using AN.Drivers.Variable.Interfaces.Enums;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// Error reply; a Code of CALLABEXErrorCodes.NO_ERROR is treated by BaseCommand as no error.
    /// </summary>
    internal class ErrorCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "error";
        public CALLABEXErrorCodes Code { get; set; }
        public string Title { set; get; }
        public string Message { set; get; }

        public override string ToString()
        {
            return $"cmd: {Cmd}, code: {Code}, title: {Title}, message: {Message}";
        }
    }
}
