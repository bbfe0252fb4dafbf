/*
 * Each value equals its letter's character code; for example, 'R' is 82.
 */
namespace AN.Drivers.SelveRa.Enums
{
    public enum MeasurementModes
    {
        Reflection = (int) 'R',
        Transmission = (int) 'T',
        Unrecognized = (int) 'U'
    }
}
