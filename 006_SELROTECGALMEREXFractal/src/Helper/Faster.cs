using System;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
    /// <summary>
    /// Contains tools for performing operations more quickly
    /// </summary>
    public static class Faster
    {
        private const double P = Math.PI;
        private const double P2 = P * 2;
        private const double Pm = -P;

        /// <summary>
        /// Calculate an approximation of the Sine of x using the Bhaskara I's sine approximation
        /// </summary>
        /// <param name="x">the value to take the approximated sine of (relative to 0°), Must be between Pi and -Pi</param>
        /// <returns>Approximation of the sine of x</returns>
        public static double Sin(double x)
        {
            // clamp values between Pi and -Pi
            while (x < Pm)
                x += P2;

            // Adding or subtracting 2π brings x into [-π, π]. The number of passes grows with |x|.
            while (x > P)
                x -= P2;

            // Calculation of the sine using Bhaskara I's sine approximation.
            double y = (x < 0) ? 1.27323954 * x + 0.405284735 * x * x : 1.27323954 * x - 0.405284735 * x * x;

            // The second stage refines the parabola. At x = π/2 the first stage gives 2 - 1 = 1,
            // and 0.225 * (1 * 1 - 1) adds 0, so the peak stays 1.
            return (y < 0) ? 0.225 * (y * -y - y) + y : 0.225 * (y * y - y) + y;
        }

        /// <summary>
        /// Calculate an approximation of the Cosine of x using Bhaskara I's sine approximation shifted by Pi/2
        /// </summary>
        /// <param name="x">the value to take the approximated cosine of (relative to 0°), Must be between Pi and -Pi</param>
        /// <returns>Approximation of the cosine of x</returns>
        public static double Cos(double x)
        {
            // Sin wraps its input, so x + π/2 may lie outside [-π, π].
            return Sin(x + 1.57079632);
        }

        /// <summary>
        /// Simultaneous computation of sine and cosine:
        /// 
        /// Computes sin(x) as in Bhaskara's I function,
        /// and computes cos(x) as sin(x+π/2)
        /// </summary>
        /// <param name="x">the value to take the approximated sine and cosine of (relative to 0°), Must be between Pi and -Pi</param>
        /// <param name="cos">the approximated cosine of x</param> 
        /// <param name="sin">the approximated sine of x</param>
        public static void SinCos(double x, out double cos, out double sin)
        {
            // clamp values between P and -P
            while (x < Pm)
            {
                x += P2;
            }

            while (x > P)
            {
                x -= P2;
            }

            // Calculation of the sine using Bhaskara's sine approximation
            sin = x < 0 ? 1.27323954 * x + .405284735 * x * x : 1.27323954 * x - 0.405284735 * x * x;
            // Same two stages as Sin.
            sin = sin < 0 ? .225 * (sin * -sin - sin) + sin : .225 * (sin * sin - sin) + sin;

            // Calculation of the cosine using Bhaskara's sine approximation with x + Pi/2
            x += 1.57079632;
            if (x > P)
            {
                x -= P2;
            }
            cos = x < 0 ? 1.27323954 * x + .405284735 * x * x : 1.27323954 * x - .405284735 * x * x;
            cos = cos < 0 ? .225 * (cos * -cos - cos) + cos : .225 * (cos * cos - cos) + cos;
        }

        /// <summary>
        /// Simultaneous computation of sine and cosine using Bhaskara's I function
        /// 
        /// Using parabolic approach y = 20 / (x^2 + 4) - 4
        /// computes both sine and cosine.
        /// </summary>
        /// <param name="x">the value to take the approximated sine and cosine of (relative to 0°), Must be between Pi and -Pi</param>
        /// <param name="cos">the approximated cosine of x</param> 
        /// <param name="sin">the approximated sine of x</param>
        public static void SinCosBhaskara_I(double x, out double cos, out double sin)
        {
            // Turns x into a fraction of a full turn. % keeps the sign of x, so negative angles
            // give a fraction in (-1, 0].
            x = (x / (Math.PI * 2)) % 1;
            double sinInput = fract(0.5 - x * 2) * 2 - 1;
            double cosInput = fract(1 - x * 2) * 2 - 1;
            double cosMult = Math.Sign(0.5 - fract(0.25 - x));
            double sinMult = Math.Sign(0.5 - fract(0.5 - x));
            // The curve 20 / (t² + 4) - 4 is 1 at t = 0 and 0 at t = ±1; the Sign factors set the
            // sign of each result.
            cos = (20 / (sinInput * sinInput + 4) - 4) * cosMult;
            sin = (20 / (cosInput * cosInput + 4) - 4) * sinMult;
        }

        static double fract(double x)
        {
            // Math.Floor rounds toward negative infinity, so the fraction is always in [0, 1):
            // fract(-1.25) is 0.75.
            return x - Math.Floor(x);
        }

        static unsafe float cbrt_5(float x)
        {
            // Builds a rough starting estimate by integer arithmetic on the bit pattern; halley
            // refines it.
            uint* word = (uint*)&x;
            *word = *word / 3 + 709921077;
            return x;
        }

        /// <summary>
        /// Only the word at offset 1 is adjusted, which is the high half on a little-endian
        /// machine; the low word is zeroed for the estimate.
        /// </summary>
        static unsafe double cbrt_5(double x)
        {
            *((int*)&x + 1) = (int)(*((uint*)&x + 1) / 3 + 715094163);
            *((int*)&x) = 0;
            return x;
        }

        static float halley(float a, float x)
        {
            float x_2 = a * a;
            float x_3 = a * x_2;
            // One Halley step toward the cube root of x from the estimate a: a(a³ + 2x) / (2a³ +
            // x). It is unchanged once a³ = x; from a = 1 with x = 8, the step gives 17 / 10 =
            // 1.7.
            return a * (x_3 + x + x) / (x_3 + x_3 + x);
        }

        static double halley(double a, double x)
        {
            double x_2 = a * a;
            double x_3 = a * x_2;
            return a * (x_3 + x + x) / (x_3 + x_3 + x);
        }

        /// <summary>
        ///   Fast cube root using Halley
        /// </summary>
        /// <param name="x">Cube to get root of</param>
        /// <returns>Cube root</returns>
        public static float Cbrt1(float x)
        {
            // Applies one refinement step; Cbrt2 and Cbrt3 add more steps, trading time for
            // accuracy.
            return halley(cbrt_5(x), x);
        }

        public static double Cbrt1(double x)
        {
            return halley(cbrt_5(x), x);
        }

        public static float Cbrt2(float x)
        {
            return halley(halley(cbrt_5(x), x), x);
        }

        public static double Cbrt2(double x)
        {
            return halley(halley(cbrt_5(x), x), x);
        }

        public static double Cbrt3(double x)
        {
            return halley(halley(halley(cbrt_5(x), x), x), x);
        }

        /// <summary>
        ///   Get the Square root of a Number as an Integer
        /// </summary>
        /// <param name="a">a</param>
        /// <returns>Integer Square root of Number</returns>
        [CLSCompliant(false)]
        public static uint ISqrt(uint a)
        {
            uint result = 0;
            uint square = 0;

            // Each of the 16 rounds brings in the next two bits of a, top first, so all 32 bits
            // are consumed.
            for (int i = 0; i < 16; i++)
            {
                square <<= 1;
                // result holds the running remainder, and a >> 30 is the two highest bits not yet
                // read.
                result = (result << 2) + (a >> 30);
                a <<= 2;
                square++;

                if (square <= result)
                {
                    result -= square;
                    square++;
                }
                else
                {
                    square--;
                }
            }

            // square ends at twice the root, so the shift gives floor(sqrt(a)): 10 gives 3, and
            // uint.MaxValue gives 65535.
            return square >> 1;
        }

        public static int ISqrt(int a)
        {
            // Negative values are rejected. Any other int fits in uint, and its root, at most
            // 46340, fits back in int.
            if (a < 0)
            {
                throw new ArgumentOutOfRangeException("a", a, "a Must be positive.");
            }
            return (int)ISqrt((uint)a);
        }



        /// <summary>
        ///   Get the Square root of a Number as an Integer
        /// </summary>
        /// <param name="a">a</param>
        /// <returns>Integer Square root of Number</returns>
        [CLSCompliant(false)]
        public static ulong ISqrt(ulong a)
        {
            ulong result = 0;
            ulong square = 0;

            // 32 rounds of two bits each cover all 64 bits of a.
            for (int i = 0; i < 32; i++)
            {
                square <<= 1;
                result = (result << 2) + (a >> 62);
                a <<= 2;
                square++;

                if (square <= result)
                {
                    result -= square;
                    square++;
                }
                else
                {
                    square--;
                }
            }

            return square >> 1;
        }

        public static long ISqrt(long a)
        {
            if (a < 0)
            {
                throw new ArgumentOutOfRangeException("a", a, "a Must be positive.");
            }
            // The root of a non-negative long is at most 3037000499, so it fits in long.
            return (long)ISqrt((ulong)a);
        }



        /// <summary>
        ///   Fast Math-like methods
        /// </summary>
        /// <param name="a">Number</param>
        /// <returns>Number squared</returns>
        public static float Sqr(float a)
        {
            return a * a;
        }

        public static double Sqr(double a)
        {
            return a * a;
        }

        public static float Cube(float a)
        {
            return a * a * a;
        }

        public static double Cube(double a)
        {
            return a * a * a;
        }
        /// <summary>
        /// Efficient pow
        /// </summary>
        /// <param name="a">Base</param>
        /// <param name="b">Exponent</param>
        /// <returns>A to the power of B</returns>
        public static float Pow(float a, int b)
        {
            // A negative exponent becomes the reciprocal of the positive power, and b = 0 also
            // takes this branch and gives 1. For int.MinValue, -b wraps back to int.MinValue in
            // unchecked code, and the uint cast yields 2147483648, the right magnitude. A zero
            // base with negative b gives infinity.
            if (b <= 0)
            {
                return 1f / Pow(a, (uint)-b);
            }
            return Pow(a, (uint)b);
        }

        /// <summary>
        /// Efficient non-negative power
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>-</returns>
        [CLSCompliant(false)]
        public static float Pow(float a, uint b)
        {
            // Exponents 0, 1 and 2 are answered directly; larger ones use square-and-multiply.
            switch (b)
            {
                case 0:
                    return 1;
                case 1:
                    return a;
                case 2:
                    return a * a;
                default:
                    float result = 1;

                    while (b != 0)
                    {
                        // Example: a = 3, b = 5 (binary 101). result becomes 3, a goes to 9 and
                        // then 81, and the last set bit multiplies in 81, giving 243.
                        if ((b & 1) == 1)
                        {
                            result *= a;
                        }
                        b >>= 1;
                        a *= a;
                    }
                    return result;
            }
        }

        /// <summary>
        /// Efficient pow
        /// </summary>
        /// <param name="a">Base</param>
        /// <param name="b">Exponent</param>
        /// <returns>A to the power of B</returns>
        public static double Pow(double a, int b)
        {
            // Same rules as the Single overload, including the case b = int.MinValue.
            if (b <= 0)
            {
                return 1d / Pow(a, (uint)-b);
            }
            return Pow(a, (uint)b);
        }

        /// <summary>
        /// Efficient non-negative power
        /// </summary>
        /// <param name="a">a</param>
        /// <param name="b">b</param>
        /// <returns>-</returns>
        [CLSCompliant(false)]
        public static double Pow(double a, uint b)
        {
            switch (b)
            {
                case 0:
                    return 1;
                case 1:
                    return a;
                case 2:
                    return a * a;
                default:
                    double result = 1;

                    while (b != 0)
                    {
                        if ((b & 1) == 1)
                        {
                            result *= a;
                        }
                        b >>= 1;
                        a *= a;
                    }
                    return result;
            }
        }
    }
}
