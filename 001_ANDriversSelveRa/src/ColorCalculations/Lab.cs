/*
 * Holds an immutable CIELAB colour and derives it from normalised XYZ values using the CIELAB
 * cube-root transfer, which has a linear segment for small values; the ReflectionInfo constructor
 * chains through XYZ.
 */
using System;

namespace AN.Drivers.SelveRa.ColorCalculations
{
    public class Lab
    {
        public double L { get; }
        public double A { get; }
        public double B { get; }

        public Lab(double l, double a, double b)
        {
            L = l;
            A = a;
            B = b;
        }

        public Lab(XYZ xyz)
        {
            var fx = xyz.Xnorm <= 0.008856451679035631 ? 903.2962962962963 * xyz.Xnorm / 116.0 + 16.0 / 116.0 : Math.Pow(xyz.Xnorm, 0.3333333333333333);
            var fy = xyz.Ynorm <= 0.008856451679035631 ? 903.2962962962963 * xyz.Ynorm / 116.0 + 16.0 / 116.0 : Math.Pow(xyz.Ynorm, 0.3333333333333333);
            var fz = xyz.Znorm <= 0.008856451679035631 ? 903.2962962962963 * xyz.Znorm / 116.0 + 16.0 / 116.0 : Math.Pow(xyz.Znorm, 0.3333333333333333);
            // For example, a flat reflectance that normalises to 1 on all three axes gives fx = fy
            // = fz = 1, so L = 100 and A = B = 0.
            L = 116 * fy - 16;
            A = 500 * (fx - fy);
            B = 200 * (fy - fz);
        }


        public Lab(ReflectionInfo info, double gloss = 0.032) : this(new XYZ(info, gloss)) { }

        public override string ToString()
        {
            return $"{L}, {A}, {B}";
        }
    }
}
