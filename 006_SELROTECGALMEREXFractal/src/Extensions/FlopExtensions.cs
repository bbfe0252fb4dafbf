/*
 * Computes flop values from the L* lightness stored at fixed aspecular angles of a geometry
 * collection, throwing ArgumentException for the first required angle it cannot find.
 */
using System;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public static class FlopExtensions
    {
        public static double FlopIndex<T>(this GeometriesBase<T> geometries) where T : Coordinate
        {
            Coordinate c15 = geometries.FirstOrDefault(g => g.Key.AspecularAngle == 15).Value;
            if (c15 == null)
            {
                throw new ArgumentException("No 15 degree angle provided", "geometries");
            }
            Coordinate c45 = geometries.FirstOrDefault(g => g.Key.AspecularAngle == 45).Value;
            if (c45 == null)
            {
                throw new ArgumentException("No 45 degree angle provided", "geometries");
            }
            Coordinate c110 = geometries.FirstOrDefault(g => g.Key.AspecularAngle == 110).Value;
            if (c110 == null)
            {
                throw new ArgumentException("No 110 degree angle provided", "geometries");
            }
            // Example: L15 = 100, L110 = 20 and L45 = 50 give 2.69 * 80^1.11 / 50^0.86, about 2.69
            // * 129.5 / 28.9 = 12.05. If L15 is below L110, Math.Pow of a negative base with this
            // fractional exponent returns NaN.
            return 2.69 * Math.Pow(c15.Lab.L - c110.Lab.L, 1.11) / Math.Pow(c45.Lab.L, 0.86);
        }

        public static double FlopIndexMascot<T>(this GeometriesBase<T> geometries) where T : Coordinate
        {
            // Either sign of 25 is accepted here, while 110 must match exactly.
            Coordinate c25 = geometries.FirstOrDefault(g => Math.Abs(g.Key.AspecularAngle) == 25).Value;
            if (c25 == null)
            {
                throw new ArgumentException("No 25 degree angle provided", "geometries");
            }
            Coordinate c110 = geometries.FirstOrDefault(g => g.Key.AspecularAngle == 110).Value;
            if (c110 == null)
            {
                throw new ArgumentException("No 110 degree angle provided", "geometries");
            }
            return c25.Lab.L - c110.Lab.L;
        }
    }
}
