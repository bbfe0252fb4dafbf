using System;
using System.Collections.Generic;
using System.Drawing;
using SELROTEC.GALMEREX.Fractal.AM6i.CVD;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    /// <summary>

    /// Provides extension methods for the Coordinate class.

    /// </summary>

    public static class CoordinateExtensions
    {
        #region CIE (2005) Whiteness constants

        /// <summary>
        /// Holds the WICIE x parameter (wiChinax).
        /// <para>wiChinax in CIE whiteness formula.</para>
        /// </summary>
        private const double CIEWhitenessX = 800.0;

        /// <summary>
        /// Holds the WICIE y parameter (wiChinay).
        /// <para>wiChinay in CIE whiteness formula.</para>
        /// </summary>
        private const double CIEWhitenessY = 1700.0;
        #endregion

        #region ASTM E313-15E1 Whiteness and Yellowness constants

        /// <summary>
        /// Holds the X value of the Y1 (C light source, 2 degree observer).
        /// <para>Source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf </para>
        /// </summary>
        private const double ASTM31315E1CXD65 = 1.3013;

        /// <summary>
        /// Holds the Z value of the Y1 (C light source, 2 degree observer).
        /// <para>Source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf </para>
        /// </summary>
        private const double ASTM31315E1CZD65 = 1.1498;

        /// <summary>
        /// Holds the WIx parameter (wiEeex), which is 800.
        /// <para>Versions of e313 pre 2016 have 900.0</para>
        /// </summary>
        private const double ASTM31315E1WIX = 800.0;

        /// <summary>
        /// Holds the WIy parameter (wiEeey), which is 1700
        /// <para>Versions of e313 pre 2016 have 900.0</para>
        /// </summary>
        private const double ASTM31315E1WIY = 1700.0;

        /// <summary>
        /// Holds the Xn parameter ("x" e/c illuminantb), which is 0.3138 for C 2deg.
        /// </summary>
        private const double ASTM31315E1Xn = 0.3138;

        /// <summary>
        /// Holds the Xn parameter ("x" e/c illuminantb), which is 0.3310 for C 2deg.
        /// </summary>
        private const double ASTM31315E1Yn = 0.3310;

        /// <summary>
        /// Holds the Tx parameter (TEex), which is 900.
        /// <para>Versions of e313 pre 2016 have 900.0</para>
        /// </summary>
        private const double ASTM31315E1TX = 900.0;

        /// <summary>
        /// Holds the Ty parameter (TEey), which is 650.
        /// <para>Versions of e313 pre 2016 have 900.0</para>
        /// </summary>
        private const double ASTM31315E1TY = 650.0;

        /// <summary>
        /// Holds the hi parameter for the Yellowness Min.
        /// <para>source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf</para>
        /// </summary>
        private const double ASTM31315E1YIMINh = 75.0;

        /// <summary>
        /// Holds the hi parameter for the Yellowness Max.
        /// <para>source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf</para>
        /// </summary>
        private const double ASTM31315E1YIMAXh = 125.0;

        /// <summary>
        /// Holds the result value for a sample which is not feasible.
        /// <para>source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf</para>
        /// </summary>
        private const double ASTM31315E1YINOTFEASIBLE = 0.0;

        /// <summary>
        /// Holds the Min Y value for a white object.
        /// <para>source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf</para>
        /// </summary>
        private const double ASTM31315E1WIMINY = 65.0;

        /// <summary>
        /// Holds the Max C value for a white object.
        /// <para>source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf</para>
        /// </summary>
        private const double ASTM31315E1WIMAXC = 10.0;

        /// <summary>
        /// Holds the result value for a sample which is not feasible.
        /// <para>source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf</para>
        /// </summary>
        private const double ASTM31315E1WINOTFEASIBLE = 0.0;
        #endregion

        #region ToColor

        /// <summary>
        /// Gets the color approximation of the color based on sRGB.
        /// </summary>
        /// <param name="coordinate">The coordinate object.</param>
        /// <returns>
        /// The color object in RGB with sRGB universalcolor space and sRGB companding.
        /// </returns>
        public static Color ToColor(this Coordinate coordinate)
        {
            // Check whether the collection is formed by RGB
            RGB rgb = coordinate as RGB ?? coordinate.RGB;

            // Convert.ToByte rounds half to even after the clamp, and the clamp ensures it never
            // throws on out-of-range channels.
            byte r = Convert.ToByte(Limit(rgb.R, 0, 255));
            byte g = Convert.ToByte(Limit(rgb.G, 0, 255));
            byte b = Convert.ToByte(Limit(rgb.B, 0, 255));
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Gets the color approximation of the color based on a universal color space and companding
        /// method. As reference white will automatiaclly the standardized D50 print viewing conditions.
        /// </summary>
        /// <param name="coordinate">The coordinate object.</param>
        /// <param name="rgbWorkingSpaceMatrix">The prefers RGB Working Space Matrix to use (sRGB, Adobe RGB, Apple RGB, Bruce RGB, Beta RGB or Best RGB).</param>
        /// <param name="rgbCompanding">The RGB companding.</param>
        /// <returns>
        /// A color object in RGB.
        /// </returns>
        public static Color ToColor(this Coordinate coordinate, RgbWorkingSpaceMatrix rgbWorkingSpaceMatrix, RgbCompanding rgbCompanding)
        {
            // GetWorkSpaceMatrix and GetGamma throw NotSupportedException for an unknown space
            // before any conversion is done.
            double[][] wsm = GetWorkSpaceMatrix(rgbWorkingSpaceMatrix);
            double gamma = GetGamma(rgbWorkingSpaceMatrix);
            return ToColor(coordinate, wsm, rgbCompanding, gamma);
        }

        /// <summary>
        /// Gets the color approximation of the color based on a universal color space and companding
        /// method. As reference white the print viewing conditions of the original.
        /// </summary>
        /// <param name="coordinate">The coordinate object.</param>
        /// <param name="rgbWorkingSpaceMatrix">The prefers RGB Working Space Matrix to use (sRGB, Adobe RGB, Apple RGB, Bruce RGB, Beta RGB or Best RGB).</param>
        /// <param name="rgbCompanding">The RGB companding.</param>
        /// <param name="displayCmf">The display cmf.</param>
        /// <returns>
        /// A color object in RGB.
        /// </returns>
        public static Color ToColor(this Coordinate coordinate, RgbWorkingSpaceMatrix rgbWorkingSpaceMatrix, RgbCompanding rgbCompanding, CMF displayCmf)
        {
            double[][] wsm = GetWorkSpaceMatrix(rgbWorkingSpaceMatrix);
            double gamma = GetGamma(rgbWorkingSpaceMatrix);
            return ToColor(ApplyBradfordAdaptation(coordinate, displayCmf), wsm, rgbCompanding, gamma);
        }

        /// <summary>
        /// Gets the color approximation of the color based on a universal color space and companding method.
        /// </summary>
        /// <param name="coordinate">The coordinate object.</param>
        /// <param name="workSpaceMatrix">The working space matrix.</param>
        /// <param name="rgbCompanding">The RGB companding method.</param>
        /// <param name="gamma">The gamma.</param>
        /// <returns>
        /// A color object in RGB.
        /// </returns>
        internal static Color ToColor(this Coordinate coordinate, double[][] workSpaceMatrix, RgbCompanding rgbCompanding, double gamma)
        {
            XYZ xyz = coordinate as XYZ ?? coordinate.XYZ;

            double[] col = new double[3];
            // The matrix expects XYZ scaled to 0..1, so the 0..100 inputs are divided by 100. For
            // example, a Y of 50 becomes 0.5 before it is multiplied.
            col[0] = (workSpaceMatrix[0][0] * xyz.X / 100.0) + (workSpaceMatrix[0][1] * xyz.Y / 100.0) + (workSpaceMatrix[0][2] * xyz.Z / 100.0);
            col[1] = (workSpaceMatrix[1][0] * xyz.X / 100.0) + (workSpaceMatrix[1][1] * xyz.Y / 100.0) + (workSpaceMatrix[1][2] * xyz.Z / 100.0);
            col[2] = (workSpaceMatrix[2][0] * xyz.X / 100.0) + (workSpaceMatrix[2][1] * xyz.Y / 100.0) + (workSpaceMatrix[2][2] * xyz.Z / 100.0);

            // Reduce to a space between 0-1
            col[0] = Limit(col[0], 0, 1);
            // Clamping happens before companding. Without it, Math.Pow of a negative linear value
            // returns NaN, and Convert.ToByte would then throw.
            col[1] = Limit(col[1], 0, 1);
            col[2] = Limit(col[2], 0, 1);

            switch (rgbCompanding)
            {
                case RgbCompanding.sRGB:
                    // This is the sRGB piecewise curve: linear below 0.0031308 and power 1/2.4
                    // above. At the break both branches give about 0.0404.
                    col[0] = col[0] <= 0.0031308 ? 12.92 * col[0] : 1.055 * Math.Pow(col[0], 1 / 2.4) - 0.055;
                    col[1] = col[1] <= 0.0031308 ? 12.92 * col[1] : 1.055 * Math.Pow(col[1], 1 / 2.4) - 0.055;
                    col[2] = col[2] <= 0.0031308 ? 12.92 * col[2] : 1.055 * Math.Pow(col[2], 1 / 2.4) - 0.055;
                    break;

                // gamma comes from GetGamma. A value of 0 would make 1/gamma infinite and drive
                // every channel to 0 or 1.
                case RgbCompanding.Gamma:
                    col[0] = Math.Pow(col[0], 1 / gamma);
                    col[1] = Math.Pow(col[1], 1 / gamma);
                    col[2] = Math.Pow(col[2], 1 / gamma);
                    break;

                case RgbCompanding.L:

                    // The (217/216)0.4545 correction (that yields an overall gamma of 2.2366 for the L* step)
                    // has been ommitted here for sake of simplicity.
                    col[0] = col[0] <= (216.0 / 24389.0) ? ((24389.0 / 27.0) * col[0]) / 100.0 : 1.16 * Math.Pow(col[0], 1 / 3.0) - 0.16;
                    col[1] = col[1] <= (216.0 / 24389.0) ? ((24389.0 / 27.0) * col[1]) / 100.0 : 1.16 * Math.Pow(col[1], 1 / 3.0) - 0.16;
                    col[2] = col[2] <= (216.0 / 24389.0) ? ((24389.0 / 27.0) * col[2]) / 100.0 : 1.16 * Math.Pow(col[2], 1 / 3.0) - 0.16;
                    break;

                default:
                    throw new ArgumentException("Invalid companding", "rgbCompanding");
            }

            // Convert.ToByte rounds to nearest even rather than truncating. For example, 0.5*255 =
            // 127.5 becomes 128.
            return Color.FromArgb(Convert.ToByte(255 * Limit(col[0], 0, 1)), Convert.ToByte(255 * Limit(col[1], 0, 1)), Convert.ToByte(255 * Limit(col[2], 0, 1)));
        }
        #endregion ToColor

        /// <summary>
        /// Gets the work space matrix.
        /// </summary>
        /// <param name="rgbWorkingSpaceMatrix">The RGB working space matrix.</param>
        /// <returns>
        /// A 2D double array with the space matric.
        /// </returns>
        /// <exception cref="System.NotSupportedException">No WorkSpaceMatrix for the given working space.</exception>
        public static double[][] GetWorkSpaceMatrix(this RgbWorkingSpaceMatrix rgbWorkingSpaceMatrix)
        {
            // A fresh array is built on every call, so callers can change the returned rows
            // without affecting later calls.
            double[][] ws = new double[3][];
            switch (rgbWorkingSpaceMatrix)
            {
                case RgbWorkingSpaceMatrix.sRGB:
                    ws[0]    = new double[] { 3.2404542, -1.5371385, -0.4985314 };
                    ws[1]    = new double[] { -0.9692660, 1.8760108, 0.0415560 };
                    ws[2]    = new double[] { 0.0556434, -0.2040259, 1.0572252 };
                    return ws;

                case RgbWorkingSpaceMatrix.AdobeRGB:
                    ws[0]    = new double[] { 2.0413690, -0.5649464, -0.3446944 };
                    ws[1]    = new double[] { -0.9692660, 1.8760108, 0.0415560 };
                    ws[2]    = new double[] { 0.0134474, -0.1183897, 1.0154096 };
                    return ws;

                case RgbWorkingSpaceMatrix.AppleRGB:
                    ws[0]    = new double[] { 2.9515373, -1.2894116, -0.4738445 };
                    ws[1]    = new double[] { -1.0851093, 1.9908566, 0.0372026 };
                    ws[2]    = new double[] { 0.0854934, -0.2694964, 1.0912975 };
                    return ws;

                case RgbWorkingSpaceMatrix.BruceRGB:
                    ws[0]    = new double[] { 2.7454669, -1.1358136, -0.4350269 };
                    ws[1]    = new double[] { -0.9692660, 1.8760108, 0.041556 };
                    ws[2]    = new double[] { 0.0112723, -0.1139754, 1.0132541 };
                    return ws;

                case RgbWorkingSpaceMatrix.BetaRGB:
                    ws[0]    = new double[] { 1.6832270, -0.4282363, -0.2360185 };
                    ws[1]    = new double[] { -0.7710229, 1.7065571, 0.0446900 };
                    ws[2]    = new double[] { 0.0400013, -0.0885376, 1.2723640 };
                    return ws;

                case RgbWorkingSpaceMatrix.BestRGB:
                    ws[0]    = new double[] { 1.7552599, -0.4836786, -0.2530000 };
                    ws[1]    = new double[] { -0.5441336, 1.5068789, 0.0215528 };
                    ws[2]    = new double[] { 0.0063467, -0.0175761, 1.2256959 };
                    return ws;

                default:
                    throw new NotSupportedException(string.Format("No WorkSpaceMatrix for {0}", rgbWorkingSpaceMatrix));
            }
        }

        /// <summary>
        /// Gets the recommended Gamma for a working rgb space.
        /// </summary>
        /// <param name="rgbWorkingSpaceMatrix">The RGB working space matrix.</param>
        /// <returns>A double with the gamma value.</returns>
        /// <exception cref="System.NotSupportedException">No WorkSpaceMatrix for the given working space.</exception>
        internal static double GetGamma(this RgbWorkingSpaceMatrix rgbWorkingSpaceMatrix)
        {
            // This must cover the same enum members as GetWorkSpaceMatrix, or the ToColor
            // overloads will throw halfway through.
            switch (rgbWorkingSpaceMatrix)
            {
                case RgbWorkingSpaceMatrix.sRGB:
                    return 2.2d;

                case RgbWorkingSpaceMatrix.AdobeRGB:
                    return 2.2d;

                case RgbWorkingSpaceMatrix.AppleRGB:
                    return 1.8d;

                case RgbWorkingSpaceMatrix.BruceRGB:
                    return 2.2d;

                case RgbWorkingSpaceMatrix.BetaRGB:
                    return 2.2d;

                case RgbWorkingSpaceMatrix.BestRGB:
                    return 2.2d;

                default:
                    throw new NotSupportedException(string.Format("No WorkSpaceMatrix for {0}", rgbWorkingSpaceMatrix));
            }
        }

        /// <summary>
        /// Applies the bradford adaption between the CMF stored in the coordinate, and the display CMF.
        /// </summary>
        /// <param name="coordinate">The coordinate.</param>
        /// <param name="displayCmf">The display CMF.</param>
        /// <returns>The coordinate in the display cmf.</returns>
        internal static XYZ ApplyBradfordAdaptation(this Coordinate coordinate, CMF displayCmf)
        {
            // Bradford adaptation

            double[,] mBradford = new double[,]
                    {
                        {0.8951, -0.7502, 0.0389 },
                        {0.2664, 1.7135, -0.0685 },
                        {-0.1614, 0.0367, 1.0296 }
                    };

            // This matrix must be the inverse of mBradford in the same orientation. If one matrix
            // is edited without the other, colours come back shifted even when both whites are the
            // same.
            double[,] mInvBradford = new double[,]
                    {
                        {0.986992905466712, 0.432305269723394, -0.008528664575177},
                        {-0.14705425642099, 0.518360271536777,	0.040042821654085},
                        {0.159962651663731, 0.049291228212856,	0.96848669578755}
                    };

            XYZ xyz = coordinate as XYZ ?? coordinate.XYZ;
            CMF sampleCmfOrignalIllumination = xyz.CMF;
            CMF printCmfOriginalIllumination = displayCmf;

            // The white point is multiplied through the columns of mBradford, so the matrix is
            // laid out transposed (row-vector form). mInvBradford must use the same layout for the
            // round trip at 362 to work.
            double rWhite1 = (sampleCmfOrignalIllumination.White.X * mBradford[0, 0]) + (sampleCmfOrignalIllumination.White.Y * mBradford[1, 0]) + (sampleCmfOrignalIllumination.White.Z * mBradford[2, 0]);
            double gWhite1 = (sampleCmfOrignalIllumination.White.X * mBradford[0, 1]) + (sampleCmfOrignalIllumination.White.Y * mBradford[1, 1]) + (sampleCmfOrignalIllumination.White.Z * mBradford[2, 1]);
            double bWhite1 = (sampleCmfOrignalIllumination.White.X * mBradford[0, 2]) + (sampleCmfOrignalIllumination.White.Y * mBradford[1, 2]) + (sampleCmfOrignalIllumination.White.Z * mBradford[2, 2]);

            XYZ qWhite2 = printCmfOriginalIllumination.White;
            double rWhite2 = (qWhite2.X * mBradford[0, 0]) + (qWhite2.Y * mBradford[1, 0]) + (qWhite2.Z * mBradford[2, 0]);
            double gWhite2 = (qWhite2.X * mBradford[0, 1]) + (qWhite2.Y * mBradford[1, 1]) + (qWhite2.Z * mBradford[2, 1]);
            double bWhite2 = (qWhite2.X * mBradford[0, 2]) + (qWhite2.Y * mBradford[1, 2]) + (qWhite2.Z * mBradford[2, 2]);

            double r1 = (xyz.X * mBradford[0, 0]) + (xyz.Y * mBradford[1, 0]) + (xyz.Z * mBradford[2, 0]);
            double g1 = (xyz.X * mBradford[0, 1]) + (xyz.Y * mBradford[1, 1]) + (xyz.Z * mBradford[2, 1]);
            double b1 = (xyz.X * mBradford[0, 2]) + (xyz.Y * mBradford[1, 2]) + (xyz.Z * mBradford[2, 2]);

            // This is the von Kries scaling in cone space. A white with a zero cone response gives
            // a division by zero, which produces Infinity or NaN rather than an exception.
            r1 = r1 * (rWhite2 / rWhite1);
            g1 = g1 * (gWhite2 / gWhite1);
            b1 = b1 * (bWhite2 / bWhite1);

            // The result is tagged with displayCmf, so any later conversion treats it as if it had
            // been measured under the display white.
            XYZ xyz2 = new XYZ(
                            (r1 * mInvBradford[0, 0]) + (g1 * mInvBradford[1, 0]) + (b1 * mInvBradford[2, 0]),
                            (r1 * mInvBradford[0, 1]) + (g1 * mInvBradford[1, 1]) + (b1 * mInvBradford[2, 1]),
                            (r1 * mInvBradford[0, 2]) + (g1 * mInvBradford[1, 2]) + (b1 * mInvBradford[2, 2]),
                            displayCmf);

            return xyz2;
        }

        /// <summary>
        /// Convert a color to an hexadecimal (RGB) string
        /// </summary>
        /// <param name="rgb">The color to convert</param>
        /// <returns>The resulting hexadecimal string</returns>
        public static string ToHex(this Color rgb)
        {
            string hex = "#";

            // Red
            string reds = BitConverter.ToString(new byte[] { rgb.R });
            // BitConverter.ToString of one byte always returns two uppercase hex digits, such as
            // "0A", so the else branch is never reached in practice. The output is always
            // "#RRGGBB", for example "#0A FF 00" without the spaces.
            if (reds.Length == 2)
            {
                hex += reds;
            }
            else
            {
                hex += "0" + reds;
            }

            // Green
            string greens = BitConverter.ToString(new byte[] { rgb.G });
            if (greens.Length == 2)
            {
                hex += greens;
            }
            else
            {
                hex += "0" + greens;
            }

            // Blue
            string blues = BitConverter.ToString(new byte[] { rgb.B });
            if (blues.Length == 2)
            {
                hex += blues;
            }
            else
            {
                hex += "0" + blues;
            }

            return hex;
        }

        /// <summary>
        /// Limits a value to the given range.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="lower">The lower bound.</param>
        /// <param name="upper">The upper bound.</param>
        /// <returns>The value clamped between the lower and the upper bound.</returns>
        private static double Limit(double value, double lower, double upper)
        {
            if (value < lower)
            {
                return lower;
            }

            if (value > upper)
            {
                return upper;
            }

            return value;
        }

        /// <summary>
        /// Gets the ECCA color category of the coordinate.
        /// </summary>
        /// <param name="coordinate">The coordinate.</param>
        /// <returns>The ECCA color category.</returns>
        public static EccaColorCategory ToEccaColorCategory(this Coordinate coordinate)
        {
            Lab lab = coordinate.Lab;
            LCh lch = coordinate.LCh;

            // The tests are checked in order, and the first match wins. L above 80 is judged on
            // chroma alone, with thresholds 10, 20 and 30.
            if (lab.L > 80.0)
            {
                if (lch.C <= ASTM31315E1WIMAXC)
                {
                    return EccaColorCategory.Category1;
                }

                if (lch.C <= 20.0)
                {
                    return EccaColorCategory.Category2;
                }

                if (lch.C <= 30.0)
                {
                    return EccaColorCategory.Category3;
                }

                return EccaColorCategory.Category4;
            }

            if (lab.L > 60.0)
            {
                if (lch.C <= ASTM31315E1WIMAXC)
                {
                    return EccaColorCategory.Category2;
                }

                // The a and b windows are half-open (lower bound inclusive, upper bound
                // exclusive). A point on the upper edge, such as a = 11, falls through to the next
                // test.
                if (lch.C <= 25.0 && lab.a >= -11.0 && lab.a < 11.0 && lab.b >= -5.0 && lab.b < 25.0)
                {
                    return EccaColorCategory.Category2;
                }

                if (lch.C <= 30.0 && lab.a >= -16.0 && lab.a < 16.0 && lab.b >= -5.0 && lab.b < 25.0)
                {
                    return EccaColorCategory.Category3;
                }

                if (lch.C > 30.0)
                {
                    return EccaColorCategory.Category4;
                }

                // This is reached for 60 < L <= 80 with C between 10 and 30 but outside both a/b
                // windows. It is the only route that returns Unknown.
                return EccaColorCategory.Unknown;
            }

            // Written as !(C <= 30) so that a NaN chroma yields Category4 rather than Category3.
            if (!(lch.C <= 30.0))
            {
                return EccaColorCategory.Category4;
            }

            return EccaColorCategory.Category3;
        }

        #region Whiteness, Yellowness and Varying white-tints

        /// <summary>
        /// Determines the Whiteness (CIE 2015) of the current Yxy according to the Chinese recommendation.
        /// </summary>
        /// <param name="yxy"> The current Yxy. </param>
        /// <returns>
        /// A double containing the whiteness level.
        /// </returns>
        [Obsolete("Use WhitenessCieChina")]
        public static double Whitenness_ASTM_E313_00(this Yxy yxy)
        {
            return WhitenessCieChina(yxy);
        }

        /// <summary>
        /// Determines the Whiteness (CIE 2015) of the current Yxy according to the Chinese recommendation.
        /// </summary>
        /// <param name="yxy"> The current Yxy. </param>
        /// <returns>
        /// A double containing the whiteness level.
        /// </returns>
        [Obsolete("Use WhitenessCieChina")]
        public static double Whitenness_CIE(this Yxy yxy)
        {
            return WhitenessCieChina(yxy);
        }

        /// <summary>
        /// Determines the Yellowness (DIN 6167) of the current XYZ.
        /// </summary>
        /// <param name="xyz"> The current XYZ. </param>
        /// <returns>
        /// A double containing the Yellowness level.
        /// </returns>
        public static double Yellowness_DIN_6167(this XYZ xyz)
        {
            // The CMF is identified by a prefix of its name. A name that is too short, or any
            // other illuminant or observer, gives NaN. Y = 0 gives Infinity or NaN from the
            // division.
            if (xyz.CMF.Name.Length >= 7 && xyz.CMF.Name.Substring(0, 7) == "D65-10°")
            {
                return 100 * ((1.301 * xyz.X) - (1.149 * xyz.Z)) / xyz.Y;
            }

            if (xyz.CMF.Name.Length >= 6 && xyz.CMF.Name.Substring(0, 6) == "D65-2°")
            {
                return 100 * ((1.298 * xyz.X) - (1.133 * xyz.Z)) / xyz.Y;
            }

            if (xyz.CMF.Name.Length >= 4 && xyz.CMF.Name.Substring(0, 4) == "C-2°")
            {
                return 100 * ((1.277 * xyz.X) - (1.059 * xyz.Z)) / xyz.Y;
            }

            return double.NaN;
        }

        /// <summary>
        /// Determines the Yellowness (ASTM E1360-90) of the current XYZ.
        /// </summary>
        /// <param name="xyz"> The current XYZ. </param>
        /// <returns>
        /// A double containing the Yellowness level.
        /// </returns>
        public static double Yellowness_ASTM_E1360(this XYZ xyz)
        {
            // This formula is defined here only for D65 with the 10 degree observer. Every other
            // CMF returns NaN.
            if (xyz.CMF.Name.Length < 7 || xyz.CMF.Name.Substring(0, 7) != "D65-10°")
            {
                return double.NaN;
            }

            Yxy yxy = xyz.Yxy;

            double chxyY = yxy.Ybig * ((4.4934 * yxy.x * yxy.x) + (4.3034 * yxy.y * yxy.y) - (4.276 * yxy.x * yxy.y) - (1.3744 * yxy.x) - (2.5643 * yxy.y) + 1.8103);
            double fchxyY = 1 + ((0.042 * Math.Cbrt(chxyY - 30)) / (Math.Cbrt(chxyY) - (2.0 / 3.0)));

            double tx = 0.799 * xyz.X + 0.4194 * xyz.Y - 0.1648 * xyz.Z;
            double ty = -0.4493 * xyz.X + 1.3265 * xyz.Y + 0.0927 * xyz.Z;
            double tz = -0.1149 * xyz.X + 0.3394 * xyz.Y + 0.7170 * xyz.Z;

            tx = Math.Cbrt(tx);
            ty = Math.Cbrt(ty);
            tz = Math.Cbrt(tz);

            return fchxyY * ((1.70 * tx) + (8 * ty) - (9.70 * tz));
        }

        /// <summary>
        /// Yellownesses the ASTM e313 73.
        /// </summary>
        /// <param name="xyz">The XYZ.</param>
        /// <returns>The yellowness.</returns>
        public static double Yellowness_ASTM_E313_73(this XYZ xyz)
        {
            // There is no CMF check, so the E313-73 form is applied to any illuminant. Y = 0
            // divides by zero.
            return 100 * (1 - (0.847 * xyz.Z / xyz.Y));
        }

        /// <summary>
        /// Yellowness_s the ASTM e313 00.
        /// </summary>
        /// <param name="xyz">The XYZ.</param>
        /// <returns>The yellowness.</returns>
        public static double Yellowness_ASTM_E313_00(this XYZ xyz)
        {
            // The coefficients depend on the illuminant and observer. Only the D65-10 row uses the
            // shared constants that YellownessAstmE31315E1 also uses.
            if (xyz.CMF.Name.Length >= 4 && xyz.CMF.Name.Substring(0, 4) == "C-2°")
            {
                return 100 * ((1.2769 * xyz.X) - (1.0592 * xyz.Z)) / xyz.Y;
            }

            if (xyz.CMF.Name.Length >= 6 && xyz.CMF.Name.Substring(0, 6) == "D65-2°")
            {
                return 100 * ((1.2985 * xyz.X) - (1.1335 * xyz.Z)) / xyz.Y;
            }

            if (xyz.CMF.Name.Length >= 5 && xyz.CMF.Name.Substring(0, 5) == "C-10°")
            {
                return 100 * ((1.2871 * xyz.X) - (1.0781 * xyz.Z)) / xyz.Y;
            }

            if (xyz.CMF.Name.Length >= 7 && xyz.CMF.Name.Substring(0, 7) == "D65-10°")
            {
                return 100 * ((ASTM31315E1CXD65 * xyz.X) - (ASTM31315E1CZD65 * xyz.Z)) / xyz.Y;
            }

            return double.NaN;
        }

        /// <summary>
        /// Determines the Yellowness DIN 6175-2 TiO2 Color Classification System.
        /// </summary>
        /// <param name="yxy"> The current Yxy. </param>
        /// <returns>A double containing the yellownes level. </returns>
        public static double DIN6175(this Yxy yxy)
        {
            double x = yxy.x;
            double y = yxy.y;

            // 0.3 schone reine blaue Töne
            if (x > 0.3 && x < 0.38 && y > 0.22 && y < 0.37)
            {
                return 0.3;
            }

            // 0.5 Richtung Grundfarbe Blau
            if (y < 0.3 || x < 0.1)
            {
                return 0.5;
            }

            // 0.9 Gebiet Gelb, Violett, Rot der Pigment Rottype
            if (x >= 0.6)
            {
                return 0.9;
            }

            // x=0.10 y=0.815 ; x=0.279 y=0.41
            double x1 = 0.1;
            double y1 = 0.815;
            double x2 = 0.279;
            double y2 = 0.41;
            double m0 = (y2 - y1) / (x2 - x1);
            double y0 = y1 + ((x - x1) * m0);
            if (x <= x2 && y >= y0)
            {
                return 0.7;
            }

            // Base Value
            double yellowValue = 0.5;
            if (x >= 0.45)
            {
                yellowValue = 0.7;
            }

            if (x >= 0.279 && y >= 0.41)
            {
                yellowValue = 0.7;
            }

            // x=0.423 y=0.477 x=0.6 y=0.30
            x1 = 0.423;
            y1 = 0.477;
            x2 = 0.6;
            y2 = 0.30;
            m0 = (y2 - y1) / (x2 - x1);
            y0 = y1 + ((x - x1) * m0);
            double m1 = (0.535 - y1) / (0.465 - x1);
            double y02 = y1 + ((x - x1) * m1);
            if (x >= x1 && y >= y0 && y <= y02)
            {
                yellowValue = 0.9;
            }

            return yellowValue;
        }

        /// <summary>
        /// MY (used in DIN 67510) - Depth of color.
        /// </summary>
        /// <param name="xyz"> The current XYZ. </param>
        /// <returns>The Depth of Color.</returns>
        public static double My(this XYZ xyz)
        {
            // Y must be above 0. For Y = 10 the result is 100. Y = 100 gives 0, and Y = 0 gives
            // Infinity.
            return 100.0 * Math.Log10(100.0 / xyz.Y);
        }
        #endregion Whiteness, Yellowness and Varying white-tints

        #region Whiteness Tint ASTM E313

        /// <summary>
        /// Gets the ASTM E313-2015 TE value.
        /// </summary>
        /// <param name="yxy">The CIE Yxy Coordinate.</param>
        /// <returns>
        /// The TE value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If the Yxy coordinates is none.</exception>
        public static double TintAstmE31315E1(this Yxy yxy)
        {
            if (yxy == null)
            {
                throw new ArgumentNullException("yxy");
            }

            // Tint is 900*(xn - x) - 650*(yn - y) with the fixed C/2 degree white. At the white
            // point itself the tint is 0.
            double result = (ASTM31315E1TX * (ASTM31315E1Xn - yxy.x)) - (ASTM31315E1TY * (ASTM31315E1Yn - yxy.y));
            return result;
        }
        #endregion Whiteness Tint

        #region Whiteness

        /// <summary>
        /// Gets the whiteness ASTM E313-2015 TE value.
        /// <para>Source: http://wahp.tamu.edu/public/studdirinfo/whiteness/modelbased/astm_e31305_2015.pdf </para>
        /// </summary>
        /// <param name="coordinate">The CIE Coordinate.</param>
        /// <returns>
        /// The whiteness value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If the coordinate is none.</exception>
        public static double WhitenessAstmE31315E1(this Coordinate coordinate)
        {
            if (coordinate == null)
            {
                throw new ArgumentNullException("coordinate");
            }

            // Y>=WIMINY, H(2°) and  Chroma(2°-8°) ≤ WIMAXC
            Yxy yxy = coordinate.Yxy;
            // Samples darker than Y 65 or with chroma above 10 return 0, and this 0 marks the
            // formula as not applicable rather than being a real whiteness.
            if (yxy.Ybig < ASTM31315E1WIMINY)
            {
                return ASTM31315E1WINOTFEASIBLE;
            }

            if (coordinate.LCh.C > ASTM31315E1WIMAXC)
            {
                return ASTM31315E1WINOTFEASIBLE;
            }

            // Uses the fixed white point (0.3138, 0.3310) whatever the coordinate's CMF is. For x
            // and y at that point, the whiteness equals Y.
            return (yxy.Ybig + (ASTM31315E1WIX * (ASTM31315E1Xn - yxy.x)) + (ASTM31315E1WIY * (ASTM31315E1Yn - yxy.y)));
        }

        /// <summary>
        /// Gets the CIE Whiteness
        /// </summary>
        /// <param name="lab">The CIE Lab.</param>
        /// <returns>The whiteness value.</returns>
        /// <exception cref="System.ArgumentNullException">If the CIE Lab object is none.</exception>
        public static double Whiteness(this Lab lab)
        {
            if (lab == null)
            {
                throw new ArgumentNullException("lab");
            }

            // W = L* - 3b*. For L* 95 and b* 2, W is 89.
            return lab.L - (3.0 * lab.b);
        }

        /// <summary>
        /// Gets the hunter whiteness.
        /// </summary>
        /// <param name="lab">The Hunter LAB.</param>
        /// <returns>The whiteness value.</returns>
        /// <exception cref="System.ArgumentNullException">If the CIE Lab object is none.</exception>
        public static double HunterWhiteness(this HunterLab lab)
        {
            if (lab == null)
            {
                throw new ArgumentNullException("lab");
            }

            return lab.L - (3.0 * lab.b);
        }

        /// <summary>
        /// Determines the Whiteness (CIE 2015) of the current Yxy according to the Chinese recommendation.
        /// </summary>
        /// <param name="yxy"> The current Yxy. </param>
        /// <returns>
        /// A double containing the whiteness level.
        /// </returns>
        public static double WhitenessCieChina(this Yxy yxy)
        {
            if (yxy == null)
            {
                throw new ArgumentNullException("yxy");
            }

            // Unlike the ASTM version, the white point here is taken from the coordinate's own
            // CMF. yxy.CMF must not be null.
            Yxy cmfWhite = yxy.CMF.White.Yxy;
            return yxy.Ybig + (CIEWhitenessX * (cmfWhite.x - yxy.x)) + (CIEWhitenessY * (cmfWhite.y - yxy.y));
        }
        #endregion Whiteness

        #region Yellowness

        /// <summary>
        /// Gets the Yellowness ASTM E313-2015 TE value.
        /// </summary>
        /// <param name="coordinate">The coordinate.</param>
        /// <returns>
        /// The yellowness value.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If the coordinate is none.</exception>
        public static double YellownessAstmE31315E1(this Coordinate coordinate)
        {
            if (coordinate == null)
            {
                throw new ArgumentNullException("coordinate");
            }

            // H(2°)>=YIMIN and H(2°)=YIMAX
            LCh lch = coordinate.LCh;
            // Hue is in degrees, and outside 75..125 the method returns 0 as its not-feasible
            // marker.
            if (lch.h < ASTM31315E1YIMINh || lch.h > ASTM31315E1YIMAXh)
            {
                return ASTM31315E1YINOTFEASIBLE;
            }

            XYZ xyz = coordinate.XYZ;
            // Always uses the D65-10 coefficients, whatever the coordinate's CMF is.
            return 100 * ((ASTM31315E1CXD65 * xyz.X) - (ASTM31315E1CZD65 * xyz.Z)) / xyz.Y;
        }

        /// <summary>
        /// Gets the CIE Yellowness.
        /// </summary>
        /// <param name="lab">The CIE Lab.</param>
        /// <returns>The yellowness value.</returns>
        /// <exception cref="System.ArgumentNullException">If the CIE Lab object is none.</exception>
        public static double Yellowness(this Lab lab)
        {
            if (lab == null)
            {
                throw new ArgumentNullException("lab");
            }

            return lab.b;
        }

        /// <summary>
        /// Gets the hunter yellowness.
        /// </summary>
        /// <param name="lab">The Hunter LAB.</param>
        /// <returns>The yellowness value.</returns>
        /// <exception cref="System.ArgumentNullException">If the CIE Lab object is none.</exception>
        public static double HunterYellowness(this HunterLab lab)
        {
            if (lab == null)
            {
                throw new ArgumentNullException("lab");
            }

            return lab.b;
        }
        #endregion Yellowness

        #region Depth of Shade

        /// <summary>
        /// The Standard colour depth in five tint separated bins according to ECCA 52: Standard Colour Depth.
        /// </summary>
        /// <param name="yxy">The CIE Yxy Coordinate.</param>
        /// <returns>
        /// An Array with the containing the double values of the method.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If the Yxy coordinates is none.</exception>
        public static double[] StandardColorDepth(this Yxy yxy)
        {
            // The result length comes from CorrectionFactors, while the index check uses
            // Coefficients.Count. Both hold five entries, and they must stay the same length or
            // one of the two lookups will go out of range.
            double[] result = new double[CorrectionFactors.Length];

            for (int i = 0; i < result.Length; i++)
            {
                result[i] = StandardColorDepth(yxy, i);
            }

            return result;
        }

        /// <summary>
        /// Gets the The Standard colour depth difference according to ECCA 52: Standard Colour Depth.
        /// </summary>
        /// <param name="yxy">The CIE Yxy Coordinate.</param>
        /// <param name="methodIndex">Index of the method.</param>
        /// <returns>
        /// The standard color depth.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If the Yxy coordinates is none.</exception>
        /// <exception cref="System.ArgumentException">Method index should be below the number of methods.</exception>
        public static double StandardColorDepth(this Yxy yxy, int methodIndex)
        {
            if (yxy == null)
            {
                throw new ArgumentNullException("yxy");
            }

            // Only the upper bound is checked. A negative index passes this check and then fails
            // on the list indexer further down.
            if (methodIndex >= Coefficients.Count)
            {
                throw new ArgumentException(string.Format("Method index should be below {0}", Coefficients.Count), "methodIndex");
            }

            // Ybig is expected to be 0 or above. A negative value makes Math.Sqrt return NaN, and
            // the NaN then carries through to the result.
            double k1 = Math.Sqrt(yxy.Ybig);

            Yxy cmfWhite = yxy.CMF.White.Yxy;

            // Calculate ΔC*2
            // C2* = [(10 * x)2 + (10 * y)2]1/2  ≡ 10 * r
            double dxx = yxy.x - cmfWhite.x;
            double dyy = yxy.y - cmfWhite.y;
            // ASTM31315E1WIMAXC is used here as the factor 10 from the C2* formula, not as a
            // chroma limit. Changing that constant would also change this result.
            double c2star = ASTM31315E1WIMAXC * Math.Sqrt((dxx * dxx) + (dyy * dyy));

            // Calculate Hue Angle (Φ, positive, in degrees between 0.0 and 360.0), i.e., Φ = tan-1(y/x)
            double phi = (180.0 / Math.PI) * Math.Atan2(dyy, dxx);
            if (phi < 0)
            {
                phi = phi + 360.0;
            }

            // Bin angle into color band(s).
            // Get coefficients
            double k1K2 = GetaPhi(phi, methodIndex);

            // Apply the MacAdam formula
            return (k1 * ((c2star * k1K2) - ASTM31315E1WIMAXC)) + CorrectionFactors[methodIndex];
        }

        /// <summary>
        /// Gets the Light Reflection Value according to ASTM E784-96.
        /// </summary>
        /// <param name="xyz">The CIE Yxy Coordinate.</param>
        /// <returns>The LRV in %.</returns>
        public static double LightReflectionValue(this XYZ xyz)
        {
            return xyz.Y;
        }

        /// <summary>
        /// Gets the polynomial coefficients for the color depts in the case of the measurement light source D65.
        /// and observer angle 10°.
        /// </summary>
        /// <param name="phi">The phi.</param>
        /// <param name="methodIndex">Index of the method.</param>
        /// <returns>
        /// The phi0.
        /// </returns>
        private static double GetaPhi(double phi, int methodIndex)
        {
            // Picks the last zone whose Phi0 is at or below phi. For phi = 100 in method 0, the
            // rows at 0 and 60 qualify and the row at 156 stops the scan, so the row at 60 is used
            // and dphi is 40.
            List<PolynoomCoefficients> methodValue = Coefficients[methodIndex];
            PolynoomCoefficients processed = methodValue[0];
            foreach (PolynoomCoefficients next in methodValue)
            {
                if (next.Phi0 > phi)
                {
                    break;
                }

                processed = next;
            }

            // Compute Δφ using the point-slope formula for a straight line
            // Δφ = Φ – Φ0, where Φ is the total hue angle and Φo is the minimum angle
            // from the associated zone.
            double dphi = phi - processed.Phi0;

            // Obtain Δφ in degrees by dividing dφ by 100
            // e.g., 55.3° is 0.553
            double dphiNormalized = dphi / 100.0;

            double dphiSquared = dphiNormalized * dphiNormalized;
            // Cubic in the normalized hue offset. With dphi = 40, d = 0.4 and the result is APhi0
            // + K1*0.4 + K2*0.16 + K3*0.064.
            return processed.APhi0 + (processed.K1 * dphiNormalized) + (processed.K2 * dphiSquared)
                   + (processed.K3 * dphiSquared * dphiNormalized);
        }

        /// <summary>
        /// Holds the tint values (methods index by tint method -> Phi0 definition).
        /// </summary>
        private static readonly List<List<PolynoomCoefficients>> Coefficients = new List<List<PolynoomCoefficients>>
            {
                new List<PolynoomCoefficients>
                    {
                        // Rows must stay sorted by ascending Phi0 starting at 0, because GetaPhi
                        // walks each list in order and stops at the first row whose Phi0 exceeds
                        // the hue. The first row doubles as the fallback, so a list must never be
                        // empty.
                        new PolynoomCoefficients(1, 000.000, 2.25, 1.85034, 8.68115, -11.6328),
                        new PolynoomCoefficients(2, 060.000, 3.973, 1.51213, -6.23596, 3.89874),
                        new PolynoomCoefficients(3, 156.000, 3.127, -1.21851, 5.39038, -8.91809),
                        new PolynoomCoefficients(4, 224.000, 1.987, -4.00696, -47.8125, 284.023),
                        new PolynoomCoefficients(5, 240.000, 1.285, 7.42688, -17.5547, 8.95508),
                        new PolynoomCoefficients(6, 268.000, 2.185, 0.822426, 0.741241, -2.73209),
                        new PolynoomCoefficients(7, 340.000, 2.142, -1.032, 8.05627, -0.828125)
                    },

                new List<PolynoomCoefficients>
                    {
                        new PolynoomCoefficients(1, 000.000, 2.04, 1.80164, 9.15625, -12.6865),
                        new PolynoomCoefficients(2, 052.000, 3.669, 1.4459, -3.59046, 2.00006),
                        new PolynoomCoefficients(3, 140.000, 3.524, 1.21893, -8.80359, 7.20239),
                        new PolynoomCoefficients(4, 196.000, 2.71, -0.562195, -9.45264, 1.99219),
                        new PolynoomCoefficients(5, 236.000, 1.101, -4.18735, 16.9717, 118.672),
                        new PolynoomCoefficients(6, 252.000, 1.351, 7.98462, -9.83203, -14.2773),
                        new PolynoomCoefficients(7, 276.000, 2.504, 1.54935, -3.91061, 1.62125),
                        new PolynoomCoefficients(8, 340.000, 2.319, -2.57889, -4.03809, 50.0312)
                    },

                new List<PolynoomCoefficients>
                    {
                        new PolynoomCoefficients(1, 000.000, 2.345, -.634155, 11.2192, -7.88379),
                        new PolynoomCoefficients(2, 052.000, 3.940, 2.4057, -4.96634, 2.47712),
                        new PolynoomCoefficients(3, 148.000, 3.864, -1.28906, 1.00537, -3.8938),
                        new PolynoomCoefficients(4, 224.000, 1.756, -4.93951, -20.8896, 188.117),
                        new PolynoomCoefficients(5, 244.000, 1.438, 5.80115, -1.0498, -12.9629),
                        new PolynoomCoefficients(6, 280.000, 2.785, 1.67851, -3.35052, 1.46381),
                        new PolynoomCoefficients(7, 336.000, 2.932, -1.5271, -15.6045, 49.1836)
                    },

                new List<PolynoomCoefficients>
                    {
                        new PolynoomCoefficients(1, 000.000, 2.36, -3.05167, 11.0864, 30.0801),
                        new PolynoomCoefficients(2, 028.000, 3.035, 8.93835, -15.2949, -9.64844),
                        new PolynoomCoefficients(3, 056.000, 4.1268, -0.28082, 5.0835, -1.5742),
                        new PolynoomCoefficients(4, 096.000, 4.7271, 2.57528, -6.64651, 2.61005),
                        new PolynoomCoefficients(5, 148.000, 4.636, -2.0872, 0.12793, -3.27197),
                        new PolynoomCoefficients(6, 224.000, 1.6873, -5.801, 28.7262, 27.2941),
                        new PolynoomCoefficients(7, 244.000, 1.8945, 6.0961, -8.30859, 2.31348),
                        new PolynoomCoefficients(8, 292.000, 3.1622, 0.66899, -3.24585, 0.796387)
                    },

                new List<PolynoomCoefficients>
                    {
                        new PolynoomCoefficients(1, 000.000, 5.68, -9.19458, -19.9785, 95.9844),
                        new PolynoomCoefficients(2, 028.000, 3.646, -.990845, 12.063, -1.34961),
                        new PolynoomCoefficients(3, 080.000, 6.203, 14.1318, -49.8843, 56.0981),
                        new PolynoomCoefficients(4, 120.000, 7.464, -1.57855, 1.25879, -4.22656),
                        new PolynoomCoefficients(5, 208.000, 4.17, -8.99036, 23.0088, 15.7344),
                        new PolynoomCoefficients(6, 232.000, 3.555, 4.26904, 215.078, -723.844),
                        new PolynoomCoefficients(7, 248.000, 6.779, 10.6932, -40.9404, 58.8066),
                        new PolynoomCoefficients(8, 280.000, 7.935, -0.109528, 0.637939, -5.00452)
                    }
            };

        /// <summary>
        /// Holds the correction factors for the color depth classes.
        /// </summary>
        private static readonly double[] CorrectionFactors = new double[] { 19, 29, 41, 56, 73 };
        #endregion

        #region CVD

        /// <summary>
        /// Gets the CVD Color Group.
        /// </summary>
        /// <param name="xyz">The xyz.</param>
        /// <returns>The CVD Color group.</returns>
        public static CVDColorGroup CVDColorGroup(this XYZ xyz)
        {
            // The whole lookup is handed to CVDColorGroupFinder, and this wrapper adds no checks
            // of its own.
            return CVDColorGroupFinder.FindColorGroup(xyz);
        }
        #endregion
    }
}
