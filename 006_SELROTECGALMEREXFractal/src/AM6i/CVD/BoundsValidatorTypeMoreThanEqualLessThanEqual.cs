/*
 * Checks a value against a closed range with both ends included, so with bounds 0 and 10, both 0
 * and 10 pass.
 */
namespace SELROTEC.GALMEREX.Fractal.AM6i.CVD
{
    public class BoundsValidatorTypeMoreThanEqualLessThanEqual : BoundsMinMax
    {
        public BoundsValidatorTypeMoreThanEqualLessThanEqual(double min, double max) : base(min, max) { }

        public override bool InBounds(double value) => (value >= Min && value <= Max);
    }
}
