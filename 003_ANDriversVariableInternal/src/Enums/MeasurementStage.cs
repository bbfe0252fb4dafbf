/*
 * Numbers the measurement stages 1 through 4; no member has value zero.
 */
namespace AN.Drivers.Variable.Internal.Enums
{
    internal enum MeasurementStage
    {
        SpectralCapture = 1,
        ImageCapture = 2,
        ImageProcessingAndFiltering = 3,
        Misc = 4
    }
}
