/*
 * Classifies a reflectance curve into one of eight color groups. The 400–700 wavelength samples
 * are split into three bands, each band's average reflectance is compared with 70% of the curve's
 * peak, and each band that passes sets one bit of a three-bit code. The switch maps that code to a
 * group. The geometry overload picks the first pair whose key has an aspecular angle of ±25 and
 * classifies that pair's reflectance.
 */
using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public static class ColorgroupExtensions
    {
        public static ColorGroup ColorGroup(this R reflection)
        {
            // The range must start at or below 480 and end at or above 600, so the lowest and
            // highest bands can get samples.
            var r = reflection.Range;
            if (r.Offset > 480) throw new ArgumentException("Missing blue component for color group determination.", nameof(reflection));
            if (r.End < 600) throw new ArgumentException("Missing red component for color group determination.", nameof(reflection));

            var blueIndex = 0;
            var maxColorLevel = Double.MinValue;
            var colorSum = new double[3];
            var colorCount = new int[3];

            for (var i = 0; i < r.Count; i++)
            {
                var w = r[i];
                if (w < 400 || w > 700) continue;

                // Wavelengths are taken in order, and the band index moves up by at most one per
                // sample: band 0 below 480, band 1 from 480 to below 600, band 2 from 600.
                if ((w >= 480 && blueIndex == 0) || (w >= 600 && blueIndex == 1)) blueIndex++;

                var color = reflection[i];
                if (color > maxColorLevel) maxColorLevel = color;

                colorSum[blueIndex] += color;
                colorCount[blueIndex]++;
            }
            var result = 0;
            // The variable is reused as a bit mask: band 0 sets 0b100, band 1 sets 0b010 and band
            // 2 sets 0b001.
            blueIndex = 0b100;

            // For example, a peak of 0.8 gives a threshold of 0.56, and a band averaging 0.6 sets
            // its bit.
            var threshold = 0.7 * maxColorLevel;
            for (var c = 0; c < 3; c++)
            {
                var colorCounted = colorCount[c];
                if (colorCounted == 0)
                {
                    string color;
                    if (c == 0) color = "red";
                    else if (c == 1) color = "green";
                    else color = "blue";

                    throw new FractalException("Missing " + color + " component for color group determination.");
                }
                if (colorSum[c] / colorCounted > threshold) result |= blueIndex;
                blueIndex >>= 1;
            }

            // For example, if only bands 1 and 2 pass, the code is 0b011, which maps to Yellow.
            switch (result)
            {
                case 0b000: return Fractal.ColorGroup.White;
                case 0b001: return Fractal.ColorGroup.Red;
                case 0b010: return Fractal.ColorGroup.Green;
                case 0b011: return Fractal.ColorGroup.Yellow;
                case 0b100: return Fractal.ColorGroup.Blue;
                case 0b101: return Fractal.ColorGroup.Magenta;
                case 0b110: return Fractal.ColorGroup.Cyan;
                case 0b111: return Fractal.ColorGroup.Grey;
                default:
                    throw new FractalException($"Could not determine colorgroup because bitwise comparison resulted in {result}");
            }
        }

        public static ColorGroup ColorGroup(this GeometriesBase<R> geometries)
        {
            var pair = geometries.FirstOrDefault(g => Math.Abs(g.Key.AspecularAngle) == 25);
            return pair.Value.ColorGroup();
        }
    }
}
