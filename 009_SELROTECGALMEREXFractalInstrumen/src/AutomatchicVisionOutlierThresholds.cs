/*
 * Supplies the color-difference limits that FindOutliers uses. One shared Default instance carries
 * the three fixed values 1.2, 0.8 and 0.4.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class AutomatchicVisionOutlierThresholds
    {
        public static AutomatchicVisionOutlierThresholds Default
        {
            get { return _default; }
        }
        private static readonly AutomatchicVisionOutlierThresholds _default
            = new AutomatchicVisionOutlierThresholds();

        public AutomatchicVision<double> Color
        {
            get { return _color; }
        }
        private readonly AutomatchicVision<double> _color = AutomatchicVisionFactory.Create(1.2, 0.8, 0.4);
    }
}
