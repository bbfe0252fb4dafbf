/*
 * Battery reply holding voltage, percentage and state; GetDeviceInfoCommandData reads it from the
 * third reply line.
 */
using AN.Drivers.Variable.Interfaces.Enums;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    /// <summary>
    /// request battery information
    /// </summary>
    internal class GetBatteryCommandData : BaseCommandData
    {
        public override string Cmd { get; set; } = "ser";
        public float Volts { set; get; }
        public decimal Percent { set; get; }
        /// <summary>
        /// State starts as Error, so a reply without a state field leaves it as Error.
        /// </summary>
        public BatteryStatus State { set; get; } = BatteryStatus.Error;

        public override string ToString()
        {
            return $"cmd: {Cmd}, Volts: {Volts}, Percent {Percent}, State {State})";
        }
    }
}
