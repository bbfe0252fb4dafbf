/*
 * Derives the values the colour group ranges test from an XYZ colour. These are its chromaticity
 * offset from the white point of its colour-matching setup, the direction of that offset in
 * degrees, and its LCh values. The constructor refuses any setup other than the two D65/10° ones.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.AM6i.CVD
{
    public class XYCalculation
    {
        public LCh LCh
        {
            get; private set;
        }

        public double XChromaticity
        {
            get; private set;
        }

        public double YChromaticity
        {
            get; private set;
        }

        public double XYAngle
        {
            get; private set;
        }

        public XYCalculation(XYZ xyz)
        {
            if(xyz == null)
            {
                throw new ArgumentNullException("xyz");
            }
            // The group bounds assume D65 with the 10° observer, the CIE or the standard (ASTM)
            // one, ranged to the colour's own range as CMF.Apply does.
            if (xyz.CMF != CMF.D65_10.GetRanged(xyz.CMF.Range) && 
                xyz.CMF != CMF.StdOneD65_10_10.GetRanged(xyz.CMF.Range))
            {
                throw new ArgumentException("Wrong implementation of Illuminants setting. Should be D65-10", "xyz");
            }

            var v1 = xyz.Yxy;
            var v2 = xyz.CMF.White.Yxy;

            // Both offsets are 0 for a colour at the white point.
            this.XChromaticity = v1.x - v2.x;
            this.YChromaticity = v1.y - v2.y;
            // Atan2 returns -180 to 180 degrees, and adding 360 then taking the remainder maps it
            // to 0 up to 360. For an offset of (1, -1) this gives -45, then 315, then 315.
            this.XYAngle = (Math.Atan2(YChromaticity, XChromaticity) * (180 / Math.PI) + 360) % 360;

            this.LCh = xyz.LCh;
        }
    }
}
