/*
 * Identifies image kinds with explicit codes 0 through 2.
 */
namespace AN.Drivers.Variable.Internal.Enums
{
    internal enum DownloadIdImage
    {
        Lab20Degrees=0,
        Field45Degrees=1,
        Diffused=2,
    }
}
