/*
 * Shared base that sets Cmd to "worklist" for every worklist message type.
 */
namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistBaseCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "worklist";
    }
}
