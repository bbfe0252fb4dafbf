/*
 * Derives single Y values from an AM3 measurement. Each method converts the measurement's
 * geometries to the Diffuse/8°In form with gloss 0 and takes Y at AM3Diffuse8InFactory.Geo under
 * the given CMF. Two of them then apply a fixed linear correction.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    #region AirbusY and BoeingY extensions
    public static class AM3Extensions
    {
        public static double AirbusY(this AM3Measurement measurement)
        {
            var d8in = Conversions.ToAM3Diffuse8In(new AM3<R>(measurement.Geometries), 0d);
            var airbusY = d8in.XYZ(CMF.C_2_old)[AM3Diffuse8InFactory.Geo].Y;
            // For example, a Y of 50 gives 0.985928051 × 50 − 4.310742379 ≈ 44.986.
            return 0.985928051 * airbusY - 4.310742379;
        }
        public static double BoeingY(this AM3Measurement measurement)
        {
            var d8in = Conversions.ToAM3Diffuse8In(new AM3<R>(measurement.Geometries), 0d);
            var boeingY = d8in.XYZ(CMF.D65_10)[AM3Diffuse8InFactory.Geo].Y;
            return 0.954752696 * boeingY + 0.253287722;
        }
        public static double EmbraerY(this AM3Measurement measurement)
        {
            var d8in = Conversions.ToAM3Diffuse8In(new AM3<R>(measurement.Geometries), 0d);
            var y = d8in.XYZ(CMF.D65_10);
            // Returned as computed, with no linear correction.
            return y[AM3Diffuse8InFactory.Geo].Y;
        }
    }
    #endregion
}
