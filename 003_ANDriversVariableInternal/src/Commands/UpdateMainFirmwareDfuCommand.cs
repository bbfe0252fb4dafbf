/*
 * Updates the main firmware. It hands the firmware bytes to DfuBaseCommand and supplies only the
 * "dfu" transmission command name, a description and the UpdateMainFirmware driver command.
 */
using System.Collections.Generic;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;


namespace AN.Drivers.Variable.Internal.Commands
{
    internal class UpdateMainFirmwareDfuCommand : DfuBaseCommand
    {
        protected override string DfuTransmissionCmdName => "dfu";
        public override string CommandDescription => "Command to update main firmware.";
        public override DriverCommand DriverCommand => DriverCommand.UpdateMainFirmware;

        public UpdateMainFirmwareDfuCommand(IVariableConnection connection, IEnumerable<byte> mainFirmwareBytes) : base(connection, mainFirmwareBytes) { }
    }
}
