using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;
using Math = System.Math;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
    /// <summary>
    /// Contains methods to calculate greyshades based on specular scattering
    /// and the L-value in the CIE Lab color space model
    /// </summary>
    public static class GreyShade
    {
        #region Constants and Fields

        /// <summary>
        /// Greyshade value 1
        /// </summary>
        public const string GreyShade1 = "B------";

        /// <summary>
        /// Greyshade value 2
        /// </summary>
        public const string GreyShade2 = "G/B----";

        /// <summary>
        /// Greyshade value 3
        /// </summary>
        public const string GreyShade3 = "G------";

        /// <summary>
        /// Greyshade value 4
        /// </summary>
        public const string GreyShade4 = "W/G----";

        /// <summary>
        /// Greyshade value 5
        /// </summary>
        public const string GreyShade5 = "W------";

        #endregion

        #region Public Methods

        /// <summary>
        /// Calcualtes the greyshade on a set of geometries based on the 45° specular measurement.
        /// </summary>
        /// <param name="measurement">The gemetry-color pairs in floating point precision</param>
        /// <returns>Greyshade String representation</returns>
        public static string CalculateGreyShade(GeometriesBase<R> measurement)
        {
            // too perform greyshades at least the 45 degree specular angle must be measured
            if (measurement.All(g => Math.Abs(g.Key.AspecularAngle) != 45))
                throw new System.ArgumentException("Measurement contains no 45 aspecular angle", "measurement");

            // Get L of any 45 degree aspecular angle. 
            double L = measurement.First(g => Math.Abs(g.Key.AspecularAngle) == 45).XYZ(CMF.StdOneD65_10_10).Lab.L;

            // L comes from the first geometry whose angle is exactly 45 or -45. The bands below
            // 20, 35, 50, 75 and 100 give shades 1 to 5, and a negative L falls in shade 1.
            if(L < 20) return GreyShade.GreyShade1;
            if(L < 35) return GreyShade.GreyShade2;
            if(L < 50) return GreyShade.GreyShade3;
            if(L < 75) return GreyShade.GreyShade4;
            if(L < 100) return GreyShade.GreyShade5;

            // Reached only when L is 100 or more, or NaN, since every comparison with NaN is
            // false.
            throw new System.NotSupportedException("The L value (" + L + ") does not result in a greyshade.");
        }
        #endregion
    }
}
