/*
 * Converts between Geometry, TccGeometry and integer resulting angles. ToResultingAngle reports 8
 * where it would compute -8, and ToGeometry turns 8 back into -8 before searching an instrument's
 * geometries for that AspecularAngle.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Collections;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public static class GeometryExtensions
    {
        public static TccGeometry ToTccGeometry(this Geometry geometry)
        {
            return new TccGeometry(geometry);
        }
        /// <summary>
        /// The summation of the angle os the impingent beam plus the scattered one
        /// </summary>
        public static int ToResultingAngle(this Geometry geometry)
        {
            int ain = geometry.AngleIn;
            // Example: AngleIn 45 and AngleOut 30 give -30 here and a result of 15; with azimuth
            // 180 the sign flips back and the result is 75.
            int aout = geometry.AngleOut * -1;

            if(geometry.AzimuthAngle == 180)
            {
                aout *= -1;
            }

            if(aout == -8)
            {
                aout = 8;
            }
            return ain + aout;
        }

        /// <summary>
        /// The geometry of the spectrophotometer
        /// </summary>
        public static Geometry ToGeometry(this SpectrophotometerType instrument, TccGeometry geometry)
        {
            // Convert.ToInt32 turns the TccGeometry's ResultingAngle into the integer form that
            // the lookup compares.
            return ToGeometry(instrument, Convert.ToInt32(geometry.ResultingAngle));
        }
        /// <summary>
        /// The geometry of the spectrophotometer
        /// </summary>
        public static Geometry ToGeometry(this SpectrophotometerType instrument, int resultingAngle)
        {
            int correctedResultingAngle = resultingAngle == 8 ? -8:resultingAngle;  
            // Geometries are scanned in the instrument's enumeration order, and the first one with
            // that angle is returned.
            foreach(var keyValue in instrument)
            {
                var geometry = keyValue.Key;
                if(geometry.AspecularAngle == correctedResultingAngle)
                {
                    return keyValue.Key;
                }
            }
            throw new ArgumentException(string.Format("Instrument {0} does not have geometry {1}", instrument, correctedResultingAngle));
        }

        
    }
}
