/*
 * Transmission switch states exposed by ISelveRaStatusExtended.TransmissionSwitch.
 */
namespace AN.Drivers.SelveRa.Enums
{
    public enum TransmissionSwitches
    {
        NoSwitch,
        Closed,
        Open,
        Unknown
    }
}
