/*
 * Provides colour-difference and spectral-weighting helpers as extension methods. CalculatedE2K
 * passes two Lab values to GetdE2000, which computes a CIEDE2000 difference and keeps hue angles
 * in radians internally. CalculatedEab returns the plain Euclidean distance in Lab space.
 * GetWeights supplies the three weighting rows that XYZ multiplies against a ReflectionInfo's
 * reflectance values; it recognises two range layouts and throws NotSupportedException for any
 * other. The weighting divisors _Kl, _Kc and _Kh are static state set to 1 and not changed in this
 * class.
 */
using System;

namespace AN.Drivers.SelveRa.ColorCalculations
{
    public static class ColorExtensions
    {
        //Constant
        static readonly double TWENTYFIVEPOWERSEVEN = Math.Pow(25, 7);
        /// <summary>
        /// Lightness, chroma and hue divisors; at 1 they leave SL, SC and SH unscaled.
        /// </summary>
        static double _Kl = 1;
        static double _Kc = 1;
        static double _Kh = 1;

        /// <summary>
        /// Each array is read as index 0 = L, 1 = a, 2 = b. Differences are taken as imitation
        /// minus sample, and the result is written through the out parameter.
        /// </summary>
        static void GetdE2000(double[] LabSample, double[] LabImitation, out double dE2000)
        {
            //Working variables
            double CSabSample = Math.Sqrt(LabSample[1] * LabSample[1] + LabSample[2] * LabSample[2]);
            double CSabImitation = Math.Sqrt(LabImitation[1] * LabImitation[1] + LabImitation[2] * LabImitation[2]);
            double CabBar = (CSabSample + CSabImitation) / 2;

            double CPow7 = CabBar * CabBar * CabBar * CabBar * CabBar * CabBar * CabBar;
            // GFactor rescales a to compensate near-neutral colours: with mean chroma 25, CPow7
            // equals 25^7, so GFactor = sqrt(0.5) ≈ 0.707 and a is scaled by 1 + 0.5 × 0.293 ≈
            // 1.146; as chroma grows, GFactor tends to 1 and the scale tends to 1.
            double GFactor = Math.Sqrt(CPow7 / (CPow7 + TWENTYFIVEPOWERSEVEN));
            double a1Prime = (1 + 0.5 * (1 - GFactor)) * LabSample[1];
            double a2Prime = (1 + 0.5 * (1 - GFactor)) * LabImitation[1];

            double CPrimSample = Math.Sqrt(a1Prime * a1Prime + LabSample[2] * LabSample[2]);
            double CPrimImitation = Math.Sqrt(a2Prime * a2Prime + LabImitation[2] * LabImitation[2]);

            double HuePrimSample = Math.Atan2(LabSample[2], a1Prime);
            // Atan2 returns a value in −π..π; adding 2π maps the hue into [0, 2π) so the later
            // wrap-around tests compare like with like.
            if (HuePrimSample < 0) { HuePrimSample += 2 * Math.PI; }

            double HuePrimImitation = Math.Atan2(LabImitation[2], a2Prime);
            if (HuePrimImitation < 0) { HuePrimImitation += 2 * Math.PI; }

            //Lightness difference
            double DLprim = LabImitation[0] - LabSample[0];

            //Chroma difference
            double DCprim = CPrimImitation - CPrimSample;

            //Hue different
            double DHPrim = HuePrimImitation - HuePrimSample;
            // A hue difference beyond ±π is wrapped by 2π so the shorter way round the circle is
            // used; for example, 350° to 10° gives −340°, which wraps to +20°.
            if ((Math.Abs(CPrimSample) < 0.000001) || (Math.Abs(CPrimSample) < 0.000001)) { DHPrim = 0; }
            else if (DHPrim > Math.PI) { DHPrim -= 2 * Math.PI; }
            else if (DHPrim < -Math.PI) { DHPrim += 2 * Math.PI; }

            //Hue difference in complex plane
            double DHprime = 2 * Math.Sqrt(CPrimSample * CPrimImitation) * Math.Sin(DHPrim / 2);

            //Average lightness
            double LBarPrim = (LabImitation[0] + LabSample[0]) / 2;

            //Average Chroma
            double CBarPrim = (CPrimImitation + CPrimSample) / 2;

            //Average Hue
            double HuePrimBar = (HuePrimImitation + HuePrimSample) / 2;
            // When the two hues are more than π apart, the mean is moved by π onto the shorter
            // arc: hues 350° and 10° average to 180°, their sum is not below 360°, so π is
            // subtracted, giving 0°.
            if ((Math.Abs(CPrimSample) < 0.000001) || (Math.Abs(CPrimSample) < 0.000001)) { HuePrimBar = 0; }
            else if (Math.Abs(HuePrimImitation - HuePrimSample) > Math.PI)
            {
                if ((HuePrimImitation + HuePrimSample) < 2 * Math.PI) { HuePrimBar += Math.PI; }
                else { HuePrimBar -= Math.PI; }
            }

            //Temp variables for further calculations
            double T = 1 - 0.17 * Math.Cos(HuePrimBar - Math.PI / 6) + 0.24 * Math.Cos(2 * HuePrimBar) + 0.32 * Math.Cos(3 * HuePrimBar + Math.PI / 30) - 0.20 * Math.Cos(4 * HuePrimBar - Math.PI * 63 / 180);
            // HS converts the mean hue to degrees and centres it on 275°, so DTheta peaks at 30
            // when the mean hue is 275° and falls off as a Gaussian with width 25°.
            double HS = (180 / Math.PI * HuePrimBar - 275) / 25;
            double DTheta = 30 * Math.Exp(-(HS * HS));

            double CBarprimPow7 = CBarPrim * CBarPrim * CBarPrim * CBarPrim * CBarPrim * CBarPrim * CBarPrim;
            // RC is 0 at zero mean chroma and approaches 2 as mean chroma grows.
            double RC = 2 * Math.Sqrt(CBarprimPow7 / (CBarprimPow7 + TWENTYFIVEPOWERSEVEN));
            double LValue = LBarPrim - 50;
            // SL is 1 when the mean lightness is 50 (LValue 0) and grows as the lightness moves
            // away from 50.
            double SL = 1 + 0.015 * LValue * LValue / Math.Sqrt(20 + LValue * LValue);
            double SC = 1 + 0.045 * CBarPrim;
            double SH = 1 + 0.015 * CBarPrim * T;
            // DTheta is in degrees, so it is converted to radians before the sine; RT couples the
            // chroma and hue terms, mostly around mean hue 275°.
            double RT = -1 * RC * Math.Sin(2 * DTheta * Math.PI / 180);

            double LSign = DLprim / (_Kl * SL);
            double CSign = DCprim / (_Kc * SC);
            double HSign = DHprime / (_Kh * SH);
            // RTerm can be negative, so the radicand is not only a sum of squares.
            double RTerm = RT * CSign * HSign;
            dE2000 = Math.Sqrt(LSign * LSign + CSign * CSign + HSign * HSign + RTerm);
        }

        /// <summary>
        /// The reference goes into the first (sample) slot and this value into the second, so
        /// differences come out as this minus reference; for example, L 60 against a reference L of
        /// 50 gives DLprim = 10.
        /// </summary>
        public static double CalculatedE2K(this Lab sample, Lab reference)
        {
            GetdE2000(new[] { reference.L, reference.A, reference.B }, new[] { sample.L, sample.A, sample.B }, out var dE2000);
            return dE2000;
        }
        /// <summary>
        /// Euclidean distance in Lab; for example, (50, 0, 0) against (53, 4, 0) gives sqrt(9 + 16)
        /// = 5.
        /// </summary>
        public static double CalculatedEab(this Lab sample, Lab reference)
        {
            return Math.Sqrt((sample.L - reference.L) * (sample.L - reference.L) + (sample.A - reference.A) * (sample.A - reference.A) + (sample.B - reference.B) * (sample.B - reference.B));
        }

        /// <summary>
        /// Rows are returned in X, Y, Z order with one entry per range step: 31 entries for start
        /// 400 with step 10, and 16 entries for start 400 with step 20.
        /// </summary>
        public static double[][] GetWeights(this ReflectionInfo info)
        {
            if (info.RangeStart == 400 && info.RangeStep == 10 && info.RangeCount == 31)
                return new[]{
                    new[] { 0.16013070800, 0.69481215700, 1.61513329900, 2.42421716000, 3.39227905700, 3.65644870400, 3.03519964900, 1.93172340500, 0.82960184100, 0.18709173600, 0.06609027200, 0.37312676800, 1.08965424000, 2.18567095300, 3.39999519000, 4.73780946700, 6.06453296600, 7.28599186400, 8.27933243200, 8.58231541900, 8.63940314200, 7.89194733600, 6.43447264700, 4.67116297300, 3.12146760800, 1.88184641600, 1.07511608300, 0.58400368000, 0.28329105000, 0.12646599000, 0.06093640400 },
                    new[] { 0.01672810600, 0.07169027400, 0.17193962700, 0.30367412500, 0.56072317600, 0.89727070900, 1.30090655100, 1.84401549500, 2.53105767600, 3.23598468100, 4.33815939600, 5.62486353800, 6.88606016100, 8.04671075100, 8.63356260700, 8.83734018800, 8.56099697900, 7.92871353400, 7.11266924000, 5.99089787200, 5.08278739700, 4.06453743200, 3.00809336700, 2.05098016700, 1.30487626100, 0.75767565400, 0.42517374100, 0.22874624300, 0.11035703500, 0.04914937100, 0.02365864600 },
                    new[] { 0.72369743100, 3.20930778000, 7.70275127800, 11.98739116000, 17.42480289000, 19.68707357000, 17.54436335000, 12.96380438000, 7.78867065100, 4.03275523500, 2.11015025800, 1.08004494000, 0.56034186900, 0.28652175500, 0.12618230400, 0.03801152800, 0.00239519800, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000}
                };
            if (info.RangeStart == 400 && info.RangeStep == 20 && info.RangeCount == 16)
                return new[]{
                    new[] { 0.51600593400, 3.17443706500, 6.43218466900, 5.82889846200, 1.88888392400, 0.34617652500, 2.36889572400, 6.86127957200, 12.07563139000, 16.21240901000, 16.87541341000, 12.71518307000, 6.39754728300, 2.30788780700, 0.63848346800, 0.13893040500},
                    new[] { 0.05347602200, 0.35959793700, 1.16111845400, 2.67137218100, 5.07072089200, 8.76800100600, 13.72093576000, 17.07445374000, 16.94289824000, 14.07154010000, 10.10983340000, 6.06544921000, 2.70902419800, 0.91832368100, 0.24928828100, 0.05396688800},
                    new[] { 2.36607701400, 15.30008429000, 33.25982564000, 33.86755234000, 16.28586851000, 4.66624034500, 1.24354260200, 0.28842978400, 0.02139954000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000, 0.00000000000}
                };


            // Any other combination of start, step and count is rejected; the message lists them
            // in start, count, step order.
            throw new NotSupportedException($"Range {info.RangeStart},{info.RangeCount},{info.RangeStep} not supported");
        }
    }
}
