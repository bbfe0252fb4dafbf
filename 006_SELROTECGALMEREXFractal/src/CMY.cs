/*
 * Converts colors between RGB on a 0–255 scale and CMY or CMYK components on a 0–1 scale, and each
 * result carries the CMF of its source. CMY is the complement of each RGB channel divided by 255.
 * CMYK takes the shared darkest part out as K and rescales the other three against 1 - K, and CMY
 * from CMYK adds K back in.
 */
namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Object for conversions to and from CMYK
    /// </summary>
    public class CMY : CoordinateBase
    {
        /// <summary>
        /// Cyan
        /// </summary>
        public double C { get { return c0; } }
        /// <summary>
        /// Magenta
        /// </summary>
        public double M { get { return c1; } }
        /// <summary>
        /// Yellow
        /// </summary>
        public double Y { get { return c2; } }

        public CMY(double c, double m, double y, CMF cmf) : base(c, m, y, cmf) { }

        /// <summary>
        /// A channel of 51 gives 1 - 0.2 = 0.8, a channel of 255 gives 0, and a channel of 0 gives
        /// 1.
        /// </summary>
        public CMY (RGB rgb) : base(1 - rgb[0] / 255, 1 - rgb[1] / 255, 1 - rgb[2] / 255, rgb.CMF) { }

        /// <summary>
        /// With C = 0.5 and K = 0.2 this gives 0.5 × 0.8 + 0.2 = 0.6.
        /// </summary>
        public CMY(CMYK cmyk) : base(cmyk.C * (1 - cmyk.K) + cmyk.K, cmyk.M * (1 - cmyk.K) + cmyk.K, cmyk.Y * (1 - cmyk.K) + cmyk.K, cmyk.CMF) { }

        public RGB ToRGB()
        {
            return new RGB( (1 - c0) * 255, (1 - c1) * 255, (1 - c2) * 255, CMF );
        }

        public CMYK ToCMYK()
        {
            return new CMYK(this);
        }
    }

    /// <summary>
    /// Represents the CMYK conversions
    /// </summary>
    public class CMYK
    {
        public double C { get; }
        public double M { get; }
        public double Y { get; }
        public double K { get; }
        public CMF CMF { get; }

        public CMYK(double c, double m, double y, double k, CMF cmf)
        {
            C = c;
            M = m;
            Y = y;
            K = k;
            CMF = cmf;
        }

        public CMYK (CMY cmy)
        {
            CMF = cmy.CMF;

            C = cmy[0];
            M = cmy[1];
            Y = cmy[2];

            // K starts at 1 and falls to the smallest component, so CMY (0.6, 0.2, 0.4) gives K =
            // 0.2 and then C = 0.5, M = 0, Y = 0.25.
            K = 1;
            for (int i = 0; i < 3; ++i)
                if (cmy[i] < K)
                    K = cmy[i];

            // If K stays at 1, the rescale would divide by zero, so C, M and Y are set to 0
            // instead.
            if (K < 1)
            {
                C = (C - K) / (1 - K);
                M = (M - K) / (1 - K);
                Y = (Y - K) / (1 - K);
            }
            else { C = 0; M = 0; Y = 0; }
        }

        public CMYK (RGB rgb)
        {
            this.CMF = rgb.CMF;

            var tc = new double[3];

            double K_ = 0.0;

            for (int j = 0; j < tc.Length; ++j)
            {
                tc[j] = rgb[j] / 255;
                if (K_ < tc[j])
                    K_ = tc[j];
            }

            // K is 1 minus the largest normalized channel: RGB (204, 102, 51) gives K = 0.2, C =
            // 0, M = 0.5 and Y = 0.75, while black gives K = 1 and all zeros.
            K = 1 - K_;
            if (K < 1)
            {
                C = (1 - tc[0] - K) / (1 - K);
                M = (1 - tc[1] - K) / (1 - K);
                Y = (1 - tc[2] - K) / (1 - K);
            }
            else { C = 0; M = 0; Y = 0; }
        }

        public CMY ToCMY()
        {
            return new CMY(this);
        }

        public RGB ToRGB()
        {
            return new RGB(255 * (1 - C) * (1 - K), 255 * (1 - M) * (1 - K), 255 * (1 - Y) * (1 - K), CMF);
        }
    }
}
