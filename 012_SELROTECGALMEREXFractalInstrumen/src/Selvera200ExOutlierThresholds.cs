/*
 * Supplies the colour outlier threshold, with one shared static default instance.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class Selvera200ExOutlierThresholds
    {
        private static readonly Selvera200ExOutlierThresholds _def = new Selvera200ExOutlierThresholds();
        public static Selvera200ExOutlierThresholds Default { get { return _def; } }

        /// <summary>
        /// Built from 0.8, this is the margin FindOutliers subtracts from dEab.
        /// </summary>
        private readonly Selvera200Ex<double> _color = Selvera200ExFactory.Create<double>(0.8);
        public Selvera200Ex<double> Color { get { return _color; } }
    }
}
