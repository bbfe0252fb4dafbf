/*
 * Creates a worklist item from a name and two labels. The values are sent in
 * WorklistCreateItemCommandData, and the one-line reply is read back as the new item. Success is
 * judged only by a non-negative id; the echoed name and labels are not compared.
 */
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class WorklistCreateItemCommand : SingleCommand<WorklistGetItemResultCommandData>
    {
        private readonly string _name;
        private readonly string _label1;
        private readonly string _label2;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to create a worklist item.";
        public override DriverCommand DriverCommand => DriverCommand.WorklistCreateItem;
        protected override BaseCommandData GetCommandData()
        {
            return new WorklistCreateItemCommandData { Name = _name, Label1 = _label1, Label2 = _label2 };
        }
        public WorklistCreateItemCommand(IVariableConnection connection, string name, string label1, string label2) : base(connection)
        {
            _name = name;
            _label1 = label1;
            _label2 = label2;
        }

        protected override bool SetResult(string[] jsonResponse)
        {
            ThrowIfErrorResponse(jsonResponse);
            
            var newItem = BaseCommandData.DeserializeOneLine<WorklistGetItemResultCommandData>(jsonResponse);
            Result = newItem;
            // Result keeps the reply even when the id is negative, so callers can inspect it after
            // a false return. An id of 0 counts as success.
            return (newItem.Id >= 0);
        }
    }
}
