/*
 * Checks a value against an open range with both ends excluded, so with bounds 0 and 10, 0 and 10
 * fail but 5 passes.
 */
namespace SELROTEC.GALMEREX.Fractal.AM6i.CVD
{
    public class BoundsValidatorTypeMoreThanLessThan : BoundsMinMax
    {
        public BoundsValidatorTypeMoreThanLessThan(double min, double max) : base(min, max) { }

        public override bool InBounds(double value) => (value > Min && value < Max);
    }
}
