/*
 * Fetches one worklist item by id. GetCommandData sends the id in WorklistGetItemSendCommandData,
 * and SetResult reads the one-line reply as WorklistGetItemResultCommandData.
 */
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class WorklistGetItemCommand : SingleCommand<WorklistGetItemResultCommandData>
    {
        private readonly int _id;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to get a worklist item.";
        public override DriverCommand DriverCommand => DriverCommand.WorklistGetItem;

        protected override BaseCommandData GetCommandData()
        {
            return new WorklistGetItemSendCommandData { Id = _id };
        }

        public WorklistGetItemCommand(IVariableConnection connection, int id) : base(connection)
        {
            _id = id;
        }

        protected override bool SetResult(string[] jsonResponse)
        {
            ThrowIfErrorResponse(jsonResponse);

            var oneItem = BaseCommandData.DeserializeOneLine<WorklistGetItemResultCommandData>(jsonResponse);
            Result = oneItem;
            // Any non-negative id counts as success, including 0. The returned id is not compared
            // with the requested one.
            return oneItem.Id >= 0;
        }
    }
}
