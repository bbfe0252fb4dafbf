/*
 * Checks a value against a half-open range where the lower end is excluded and the upper end is
 * included, so with bounds 0 and 10, 0 fails and 10 passes.
 */
namespace SELROTEC.GALMEREX.Fractal.AM6i.CVD
{
    public class BoundsValidatorTypeMoreThanLessThanEqual : BoundsMinMax
    {
        public BoundsValidatorTypeMoreThanLessThanEqual(double min, double max) : base(min, max) { }

        public override bool InBounds(double value) => (value > Min && value <= Max);
    }
}
