/*
 * Viewer states with explicit values 0 to 4, followed by Unknown as 5.
 */
namespace AN.Drivers.SelveRa.Enums
{
    public enum ViewerErrorCode
    {
        NotInUse = 0,
        InUse = 1,
        PositionIndeterminate = 2,
        SensorError = 3,
        NoError = 4,
        Unknown
    }
}
