/*
 * Holds the colour-difference limits for Selvera 800 In outlier checks; every caller shares one
 * Default instance, built by the factory from 0.8.
 */
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class Selvera800InOutlierThresholds
    {
        public static Selvera800InOutlierThresholds Default { get { return _default; } }
        static readonly Selvera800InOutlierThresholds _default = new Selvera800InOutlierThresholds();
        readonly Selvera800In<double> _color = Selvera800InFactory.Create(0.8);

        public Selvera800In<double> Color => _color;
    }
}
