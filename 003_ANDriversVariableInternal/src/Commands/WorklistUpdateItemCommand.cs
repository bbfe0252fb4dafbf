/*
 * Updates one worklist item. The id and any new order, name and labels go out in
 * WorklistUpdateItemCommandData. SetResult reads the one-line reply as the item's new state.
 */
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class WorklistUpdateItemCommand : SingleCommand<WorklistGetItemResultCommandData>
    {
        private readonly int _id;
        private readonly int? _newOrder;
        private readonly string _newName;
        private readonly string _newLabel1;
        private readonly string _newLabel2;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "Command to update the worklist item.";
        public override DriverCommand DriverCommand => DriverCommand.WorklistUpdateItem;

        protected override BaseCommandData GetCommandData()
        {
            return new WorklistUpdateItemCommandData { Id = _id, Order = _newOrder, Name = _newName, Label1 = _newLabel1, Label2 = _newLabel2 };
        }

        /// <summary>
        /// Pass null for any of the new values to leave it out of the check in SetResult.
        /// </summary>
        public WorklistUpdateItemCommand(IVariableConnection connection, int id, int? newOrder, string newName, string newLabel1, string newLabel2) : base(connection)
        {
            _id = id;
            _newOrder = newOrder;
            _newName = newName;
            _newLabel1 = newLabel1;
            _newLabel2 = newLabel2;
        }

        protected override bool SetResult(string[] jsonResponse)
        {
            ThrowIfErrorResponse(jsonResponse);

            var newItem = BaseCommandData.DeserializeOneLine<WorklistGetItemResultCommandData>(jsonResponse);
            // Result is stored before the checks, so the device's reply is kept even when this
            // returns false.
            Result = newItem;


            // The reply's id must equal the requested id, and each non-null value must match
            // exactly under ordinal string equality. Example: id 3 with newName "A" succeeds on a
            // reply of id 3, name "A" whatever the order. A reply of id 3, name "B" fails.
            return ((Result.Id == _id) && (_newOrder == null || Result.Order == _newOrder) && (_newName == null || Result.Name == _newName) 
                    && (_newLabel1 == null || Result.Label1 == _newLabel1) && (_newLabel2 == null || Result.Label2 == _newLabel2));
        }
    }
}
