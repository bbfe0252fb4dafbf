/*
 * Converts measurements from one instrument's geometry set into another's, producing a
 * single-geometry result keyed by the target's Geo. AutomatchicVision input takes two stages: it
 * is first converted to the diffuse 8 geometry, and that geometry's value is then corrected with
 * BernsAndPetersen.ApplyQcap and a coefficient set. Selvera and SF600 input is corrected directly
 * by ApplyQcap. BYKmaci and AM6i input goes through a linear mapping in ConvertBykToSelvera, whose
 * array is wrapped in a new R with the target's Range. The gloss argument reaches every result,
 * through .R(gloss) or the R constructor.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System.Linq;

    /// <summary>
    /// Extensions to convert from one geometry set to another.
    /// </summary>
    public static partial class Conversions
    {
        /// <summary>
        /// Stage one builds the intermediate diffuse 8 measurement. Stage two applies Qcap with the
        /// AutomatchicVision-diffuse-8-to-Selvera coefficients and turns the corrected value into
        /// an R through .R(gloss).
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.Selvera800In<SELROTEC.GALMEREX.Fractal.R> ToSelvera800In(
            this SELROTEC.GALMEREX.Fractal.Instruments.AutomatchicVision<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            // Only the AutomatchicVisionDiffuse8InFactory.Geo entry of this intermediate is read
            // below, so any other geometries it holds do not reach the result.
            var avg = measurement.ToAutomatchicVisionDiffuse8In(gloss);

            return new SELROTEC.GALMEREX.Fractal.Instruments.Selvera800In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        Selvera800InFactory.Geo,
                        BernsAndPetersen.ApplyQcap(
                            avg[AutomatchicVisionDiffuse8InFactory.Geo],
                            BnPAutomatchicVisionDiffuse8InToSelvera).R(gloss)
                    }
                });
        }

        /// <summary>
        /// Follows the same two-stage path as the Selvera 800 conversion and uses the same
        /// Selvera coefficient set, so both targets receive equal corrected values.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.SF600In<SELROTEC.GALMEREX.Fractal.R> ToSF600In(
            this SELROTEC.GALMEREX.Fractal.Instruments.AutomatchicVision<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            var avg = measurement.ToAutomatchicVisionDiffuse8In(gloss);

            // Apart from the result type, the only difference from the Selvera 800 path is the key
            // SF600InFactory.Geo.
            return new SELROTEC.GALMEREX.Fractal.Instruments.SF600In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        SF600InFactory.Geo,
                        BernsAndPetersen.ApplyQcap(
                            avg[AutomatchicVisionDiffuse8InFactory.Geo],
                            BnPAutomatchicVisionDiffuse8InToSelvera).R(gloss)
                   }
                });
        }

        /// <summary>
        /// This is a single stage with no intermediate conversion. The input must contain
        /// Selvera800InFactory.Geo, because that entry alone is corrected.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.BYKmaciDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToBYKmaciDiffuse8In(
            this SELROTEC.GALMEREX.Fractal.Instruments.Selvera800In<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            return new SELROTEC.GALMEREX.Fractal.Instruments.BYKmaciDiffuse8In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        BYKmaciDiffuse8InFactory.Geo,
                        BernsAndPetersen.ApplyQcap(
                            measurement[Selvera800InFactory.Geo],
                            BnPSelveraToBYKmaciDiffuse8In)
                            .R(gloss)
                    }
                });
        }

        /// <summary>
        /// Reuses the Selvera-to-BYK coefficients on the SF600 geometry, so this gives the same
        /// result as the Selvera 800 overload.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.BYKmaciDiffuse8In<SELROTEC.GALMEREX.Fractal.R> ToBYKmaciDiffuse8In(
            this SELROTEC.GALMEREX.Fractal.Instruments.SF600In<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            // The source entry is read under SF600InFactory.Geo, which is the key that ToSF600In
            // writes.
            return new SELROTEC.GALMEREX.Fractal.Instruments.BYKmaciDiffuse8In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    {
                        BYKmaciDiffuse8InFactory.Geo,
                        BernsAndPetersen.ApplyQcap(
                            measurement[SF600InFactory.Geo],
                            BnPSelveraToBYKmaciDiffuse8In)
                            .R(gloss)
                    }
                });
        }

        /// <summary>
        /// The array length comes from the number of rows in BykToSelveraCoeffients, not from the
        /// source, and it is paired here with Selvera800InFactory.Range.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.Selvera800In<SELROTEC.GALMEREX.Fractal.R> ToSelvera800In(
            this SELROTEC.GALMEREX.Fractal.Instruments.BYKmaci<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            double[] reflectance = ConvertBykToSelvera(measurement);

            return new SELROTEC.GALMEREX.Fractal.Instruments.Selvera800In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    { Selvera800InFactory.Geo, new SELROTEC.GALMEREX.Fractal.R(gloss,Selvera800InFactory.Range, reflectance) }
                });
        }

        /// <summary>
        /// This uses the same mapping as the Selvera 800 overload; only the key and Range change to
        /// SF600's.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.SF600In<SELROTEC.GALMEREX.Fractal.R> ToSF600In(
            this SELROTEC.GALMEREX.Fractal.Instruments.BYKmaci<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            double[] reflectance = ConvertBykToSelvera(measurement);

            return new SELROTEC.GALMEREX.Fractal.Instruments.SF600In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    { SF600InFactory.Geo, new SELROTEC.GALMEREX.Fractal.R(gloss,SF600InFactory.Range, reflectance) }
                });
        }

        /// <summary>
        /// AM6i input is passed to the same helper as BYKmaci, so both instruments share one
        /// coefficient table. The geometries named in that table must therefore be readable from an
        /// AM6i measurement too.
        /// </summary>
        public static SELROTEC.GALMEREX.Fractal.Instruments.Selvera800In<SELROTEC.GALMEREX.Fractal.R> ToSelvera800In(
            this SELROTEC.GALMEREX.Fractal.Instruments.AM6i<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            double[] reflectance = ConvertBykToSelvera(measurement);

            return new SELROTEC.GALMEREX.Fractal.Instruments.Selvera800In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    { Selvera800InFactory.Geo, new SELROTEC.GALMEREX.Fractal.R(gloss,Selvera800InFactory.Range, reflectance) }
                });
        }

        public static SELROTEC.GALMEREX.Fractal.Instruments.SF600In<SELROTEC.GALMEREX.Fractal.R> ToSF600In(
            this Instruments.AM6i<SELROTEC.GALMEREX.Fractal.R> measurement,
            double gloss)
        {
            double[] reflectance = ConvertBykToSelvera(measurement);

            return new SELROTEC.GALMEREX.Fractal.Instruments.SF600In<SELROTEC.GALMEREX.Fractal.R>(
                new SELROTEC.GALMEREX.Fractal.Geometries<SELROTEC.GALMEREX.Fractal.R>
                {
                    { SF600InFactory.Geo, new SELROTEC.GALMEREX.Fractal.R(gloss,SF600InFactory.Range, reflectance) }
                });
        }

        /// <summary>
        /// Each output point i is computed as BykToSelveraBias[i] plus, for every geometry listed
        /// in coefficient row i, the dot product of that geometry's reflectance with its
        /// coefficient vector. For example, with a bias of 0.5 and one geometry whose coefficients
        /// are [2, 3] and reflectance is [0.1, 0.2], the result is 0.5 + 0.2 + 0.6 = 1.3.
        /// </summary>
        private static double[] ConvertBykToSelvera(
            SELROTEC.GALMEREX.Fractal.GeometriesBase<SELROTEC.GALMEREX.Fractal.R> measurement)
        {
            // The output size follows the coefficient table, so the bias array must be at least
            // this long.
            var converted = new double[Conversions.BykToSelveraCoeffients.Length];
            for (var i = 0; i < converted.Length; i++)
            {
                // Starting from the bias, rather than zero, makes this an affine map.
                converted[i] = Conversions.BykToSelveraBias[i];
                foreach (var geoCoeff in Conversions.BykToSelveraCoeffients[i])
                {
                    // The R is turned into an array so that it can be indexed by j in step with
                    // the coefficient vector.
                    var reflectance = measurement[geoCoeff.Key].ToArray();
                    // The loop is bounded by the coefficient length, so extra reflectance values
                    // are ignored, while a shorter reflectance array would throw
                    // IndexOutOfRangeException.
                    for (var j = 0; j < geoCoeff.Value.Length; j++)
                    {
                        // Contributions from every listed geometry add into the same point, so one
                        // output point can mix several source geometries.
                        converted[i] += reflectance[j] * geoCoeff.Value[j];
                    }
                }
            }

            return converted;
        }
    }
}
