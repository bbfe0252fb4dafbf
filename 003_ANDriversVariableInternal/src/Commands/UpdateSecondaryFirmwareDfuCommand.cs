/*
 * Updates the secondary firmware. It passes the firmware bytes to DfuBaseCommand and sets the
 * transmission command name to "dfu_bgm" and the driver command to UpdateSecondaryFirmware.
 */
using System.Collections.Generic;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;


namespace AN.Drivers.Variable.Internal.Commands
{
    internal class UpdateSecondaryFirmwareDfuCommand : DfuBaseCommand
    {
        protected override string DfuTransmissionCmdName => "dfu_bgm";
        public override string CommandDescription => "Command to update sub firmware.";
        public override DriverCommand DriverCommand => DriverCommand.UpdateSecondaryFirmware;

        public UpdateSecondaryFirmwareDfuCommand(IVariableConnection connection, IEnumerable<byte> secondaryFirmwareBytes) : base(connection, secondaryFirmwareBytes) { }
    }
}
