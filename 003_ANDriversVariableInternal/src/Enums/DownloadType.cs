/*
 * Gives each downloadable data kind an explicit integer code, 0 through 3.
 */
namespace AN.Drivers.Variable.Internal.Enums
{
    internal enum DownloadType
    {
        Measurement=0,
        WorklistItem=1,
        Calibration=2,
        CameraImage=3,
    }
}
