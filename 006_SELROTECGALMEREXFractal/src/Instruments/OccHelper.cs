/*
 * Classifies colours and folds nullable check results into instrument statuses. GetStatus turns a
 * nullable result into one of three statuses, and LogicTable combines two such results beforehand.
 * The colour tests classify an XYZ through CVDColorGroupFinder, except that IsBlue can use the xy
 * angle instead. It also exposes the OCC version choices and illuminant tables.
 */
using SELROTEC.GALMEREX.Fractal.AM6i.CVD;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public static class OccHelper
    {
        /// <summary>
        /// A missing result becomes GreyArea; otherwise true maps to OK and false to NOK.
        /// </summary>
        public static InstrumentalStatus GetStatus(bool? result)
        {
            if (!result.HasValue)
            {
                return InstrumentalStatus.GreyArea;
            }

            return result.Value ? InstrumentalStatus.OK : InstrumentalStatus.NOK;
        }

        /// <summary>
        /// With useColorgroup set, the xy angle is ignored and only the five blue colour groups
        /// give true.
        /// </summary>
        internal static bool IsBlue(XYZ xyzD65, bool useColorgroup)
        {
            var xyCalculation = new XYCalculation(xyzD65);
            var xyAngle = xyCalculation.XYAngle;

            var colorgroup = CVDColorGroupFinder.FindColorGroup(xyzD65);
            if (useColorgroup)
            {
                switch (colorgroup)
                {
                    case CVDColorGroup.BlueBlack:
                    case CVDColorGroup.BlueGrey:
                    case CVDColorGroup.BlueLight:
                    case CVDColorGroup.BlueWhite:
                    case CVDColorGroup.BlueYellow:
                        return true;
                }

                return false;
            }

            // The angle range is open at the bottom and closed at the top, so 190 is not blue
            // while 235.5 is.
            return xyAngle > 190 && xyAngle <= 235.5 ? true : false;
        }

        /// <summary>
        /// The two orange groups count as red along with the four red groups.
        /// </summary>
        internal static bool IsRed(this XYZ xyz)
        {
            var colorgroup = CVDColorGroupFinder.FindColorGroup(xyz);
            switch (colorgroup)
            {
                case CVDColorGroup.RedBlack:
                case CVDColorGroup.RedGrey:
                case CVDColorGroup.RedLight:
                case CVDColorGroup.RedYellow:
                case CVDColorGroup.OrangeLight:
                case CVDColorGroup.OrangeRed:
                    return true;
                default:
                    return false;
            }
        }

        internal static bool IsNeutral(this XYZ xyz)
        {
            var colorGroup = CVDColorGroupFinder.FindColorGroup(xyz);
            return colorGroup == CVDColorGroup.Neutral;
        }

        /// <summary>
        /// The comparison is strict, so a value of exactly 6.7 returns false.
        /// </summary>
        internal static bool IsXirallic(this float glint25)
        {
            return glint25 > 6.7;
        }

        /// <summary>
        /// Acts as a three-valued AND: (false, null) gives false, (true, null) gives null, and only
        /// (true, true) gives true.
        /// </summary>
        internal static bool? LogicTable(bool? occStatus, bool? blueOCC)
        {
            // This check must come before the null check so that a known failure is not reported
            // as unknown.
            if (occStatus == false || blueOCC == false)
            {
                return false;
            }

            if (!occStatus.HasValue || !blueOCC.HasValue)
            {
                return null;
            }

            return true;
        }

        /// <summary>
        /// The FD version the OCC Solid calculations use.
        /// </summary>
        public static OccSolidFdVersion OccSolidLatestVersion => OccSolidFdVersion.OccSolidFd2015;

        /// <summary>
        /// The FD version the OCC Effect calculations use.
        /// </summary>
        public static OccEffectFdVersion OccEffectLatestVersion => OccEffectFdVersion.OccEffectFd2019;

        /// <summary>
        /// The version the OCC Effect Powder calculations use.
        /// </summary>
        public static OccEffectPowderVersion OccEffectPowderVersion => OccEffectPowderVersion.OccEffectPowder2019V1;

        /// <summary>
        /// Illuminant D65 Used in OCC Directional filter simulation.
        /// </summary>
        public static readonly CMF OccD65Directional = CMF.StdOneD65_10_10;

        /// <summary>
        /// Illuminant D65 Used in OCC Flop analysis.
        /// </summary>
        public static readonly CMF OccD65 = CMF.StdOneD65_10_10;

        /// <summary>
        /// Illuminant A Used in Flop analysis.
        /// </summary>
        public static readonly CMF OccA = CMF.StdOneA_10_10;

        /// <summary>
        /// Illuminant F11 Used in Flop analysis.
        /// </summary>
        public static readonly CMF OccF11 = CMF.StdOneF11_10_10;
    }
}
