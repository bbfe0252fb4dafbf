using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Assessments on AM6i geometry sets. The AM6i has the BYK-mac i and CALLABEX geometries, so
    /// these re-wrap the sets and use the BYK-mac i and CALLABEX formulas.
    /// </summary>
    public static class AM6iExtensions
    {
        /// <summary>
        /// The VALVIVIA delta-E 2000 per geometry, as CALLABEXExtensions.VALVIVIA2000.
        /// </summary>
        public static AM6i<double> VALVIVIA2000<T>(this AM6i<T> sample, AM6i<T> reference, LCHweights w) where T : Coordinate
        {
            return new AM6i<double>(new CALLABEX<T>(sample).VALVIVIA2000(new CALLABEX<T>(reference), w));
        }

        /// <summary>
        /// The AUDI 2000 difference per geometry, as BYKmaciExtensions.AUDI2000.
        /// </summary>
        public static AM6i<double> AUDI2000<T>(this AM6i<T> sample, AM6i<T> reference, LCHweights w) where T : Coordinate
        {
            return new AM6i<double>(new BYKmaci<T>(sample).AUDI2000(new BYKmaci<T>(reference), w));
        }

        /// <summary>
        /// TaDiff with the 2007 weights, as BYKmaciExtensions.TaDiff for BYK-mac i measurements:
        /// the Wade colour difference plus the weighted diffuse-coarseness and glint differences,
        /// divided by the sum of the weights. A missing texture value gives NaN.
        /// </summary>
        public static double TaDiff(this AM6iMeasurement sample, AM6iMeasurement reference, CMF cmf = null)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            if (!sample.DiffuseCoarseness.HasValue || !sample.Glints25.HasValue || !sample.Glints75.HasValue
                || !reference.DiffuseCoarseness.HasValue || !reference.Glints25.HasValue || !reference.Glints75.HasValue)
            {
                return Double.NaN;
            }

            var tadiffConfiguration = BYKmaciExtensions.TaDiffWeights.Value;
            var m = tadiffConfiguration.ColorWeights.Sum(w => w.Value.w)
                    + tadiffConfiguration.DiffuseCoarsenessWeight + tadiffConfiguration.Glint25Weigth + tadiffConfiguration.Glint75Weigth;

            cmf = (cmf ?? CMF.D65_10).GetRanged(AM6iFactory.Range);

            return (sample.Geometries.XYZ(cmf).Wade(reference.Geometries.XYZ(cmf), tadiffConfiguration.ColorWeights)
                    + tadiffConfiguration.DiffuseCoarsenessWeight * Math.Abs((double)(sample.DiffuseCoarseness - reference.DiffuseCoarseness))
                    + tadiffConfiguration.Glint25Weigth * Math.Abs((double)(sample.Glints25 - reference.Glints25))
                    + tadiffConfiguration.Glint75Weigth * Math.Abs((double)(sample.Glints75 - reference.Glints75))) / m;
        }
    }
}
