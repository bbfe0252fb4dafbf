/*
 * Provides one shared default set of SF600In outlier limits; Color is built from 0.8, and
 * FindOutliers subtracts it from each geometry's colour difference.
 */
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class SF600InOutlierThresholds
    {
        private static readonly SF600InOutlierThresholds @default = new SF600InOutlierThresholds();
        public static SF600InOutlierThresholds Default { get { return @default; } }

        private readonly SF600In<double> _color = SF600InFactory.Create(0.8d);
        public SF600In<double> Color { get { return _color; } }
    }
}
