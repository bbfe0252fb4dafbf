/*
 * Sets the worklist names. Utils.ConvertToBytes turns the names into bytes, which go through
 * DfuBaseCommand's transfer under the "dfu_wlnames" command name.
 */
using System.Collections.Generic;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class WorklistSetDfuCommand : DfuBaseCommand
    {
        protected override string DfuTransmissionCmdName => "dfu_wlnames";

        public override string CommandDescription => "Command to set the worklist.";
        public override DriverCommand DriverCommand => DriverCommand.WorklistSet;

        public WorklistSetDfuCommand(IVariableConnection connection, IEnumerable<string> newNames) : base(connection, Utils.ConvertToBytes(newNames)) { }

    }
}
