/*
 * Compares a sample measurement with a reference and returns either a weighted Ta.Diff number or a
 * three-way tolerance verdict (true in tolerance, false out, null grey area) for the OCC solid,
 * effect and powder criteria. Public overloads check their inputs and fill in default weights,
 * versions and CMFs, then dispatch to one private routine per version. The 2018 and 2019 effect
 * routines convert both measurements to XYZ per geometry, grade them with
 * AM6iExtensions.VALVIVIA2000, then check texture values, Lab travel and metamerism in a fixed
 * order with early returns. The VALVIVIA2000 defined here derives a tolerance for each geometry
 * from how the reference's L and C change towards a neighbouring geometry. The remaining helpers
 * turn reflectance into adjusted diffuse Y values, map graininess to coarseness and square
 * numbers, and the class keeps no fields, so calls share no state.
 */
using System;
using System.Globalization;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public static class CALLABEXExtensions
    {
        /// <summary>
        /// The TaDiff weights (2007).
        /// </summary>
        public static TaDiffConfiguration TaDiffWeights2007
        {
            // Each read builds a new configuration: six LCHweights entries passed to
            // CALLABEXFactory.Create in their argument order, followed by three texture weights,
            // so no two reads return the same instance.
            get
            {
                return new TaDiffConfiguration(
                    CALLABEXFactory.Create(
                        new LCHweights(0.04, 1.5, 1, 1),
                        new LCHweights(0.03, 1.5, 1, 1),
                        new LCHweights(0.01, 1.5, 1, 1),
                        new LCHweights(0.07, 1.5, 1, 1),
                        new LCHweights(0.06, 1.5, 1, 1),
                        new LCHweights(0.13, 1.5, 1, 1)
                    ),
                    0.25,
                    0.19,
                    0.22
                );
            }
        }

        /// <summary>
        /// Key-Value for tadiff weights.
        /// </summary>
        public static System.Collections.Generic.KeyValuePair<string, TaDiffConfiguration> TaDiffWeights
        {
            // Pairs the display label with a freshly built 2007 configuration; the TaDiff overload
            // without a configuration reads only its Value.
            get
            {
                return new System.Collections.Generic.KeyValuePair<string, TaDiffConfiguration>("TaDiff (2007)", TaDiffWeights2007);
            }
        }

        /// <summary>
        /// Calculate the Ta.Diff value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="cmf">The CMF. If null, D65 10 will be used.</param>
        /// <returns></returns>
        public static double TaDiff(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, CMF cmf = null)
        {
            // Forwards to the configurable overload with the 2007 weights; a null cmf is resolved
            // there, not here.
            return sample.TaDiff(reference, TaDiffWeights.Value, cmf);
        }

        /// <summary>
        /// Calculate the Ta.Diff value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="tadiffConfiguration"></param>
        /// <param name="cmf">The CMF. If null, D65 10 will be used.</param>
        /// <returns></returns>
        public static double TaDiff
        (
            this CALLABEXMeasurement sample,
            CALLABEXMeasurement reference,
            TaDiffConfiguration tadiffConfiguration,
            CMF cmf = null)
        {
            // Some checks
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }

            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // A missing texture value on either side yields NaN instead of an exception, so
            // callers must test with double.IsNaN; the CALLABEX<XYZ> overload below throws in the
            // same situation.
            if (sample.DiffuseCoarseness == null || sample.Glints25 == null || sample.Glints75 == null)
            {
                return double.NaN;
            }

            if (reference.DiffuseCoarseness == null || reference.Glints25 == null || reference.Glints75 == null)
            {
                return double.NaN;
            }

            // calculate sum of weights for normalization
            double wsum =
                tadiffConfiguration.ColorWeights.Sum(w => w.Value.w) +
                tadiffConfiguration.DiffuseCoarsenessWeight +
                tadiffConfiguration.Glint25Weigth +
                tadiffConfiguration.Glint75Weigth;

            if (cmf == null)
            {
                cmf = CMF.D65_10;
            }
            // The CMF is restricted to the CALLABEX wavelength range so that it lines up with the
            // measured reflectance points.
            cmf = cmf.GetRanged(CALLABEXFactory.Range);

            // Both measurements are converted with the same ranged CMF so the colour term compares
            // like with like; the result is one XYZ per geometry, which Wade then compares using
            // the configuration's colour weights.
            var xyzSample = sample.Geometries.XYZ(cmf);
            var xyzReference = reference.Geometries.XYZ(cmf);

            // The numerator is the Wade value plus each texture weight times the absolute texture
            // difference, and dividing by wsum, the sum of the six colour weights and the three
            // texture weights, normalises it. For instance a texture weight of 0.25 with diffuse
            // coarseness values 3.0 and 5.0 adds 0.5 before the division. If every weight is zero,
            // wsum is 0 and the double division gives NaN or infinity instead of throwing.
            return (xyzSample.Wade(xyzReference, tadiffConfiguration.ColorWeights)
                       + tadiffConfiguration.DiffuseCoarsenessWeight * Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value)
                       + tadiffConfiguration.Glint25Weigth * Math.Abs(sample.Glints25.Value - reference.Glints25.Value)
                       + tadiffConfiguration.Glint75Weigth * Math.Abs(sample.Glints75.Value - reference.Glints75.Value)
                       ) / wsum;
        }

        /// <summary>
        /// Same calculation on coordinates that are already converted, using the 2007 weights; the
        /// texture values come from the separate specific-data objects because only coordinates are
        /// passed.
        /// </summary>
        public static double TaDiff
        (
            this CALLABEX<XYZ> sample,
            CALLABEXSpecificData sampleSpecificData,
            CALLABEX<XYZ> reference,
            CALLABEXSpecificData referenceSpecificData)
        {
            return sample.TaDiff(sampleSpecificData, reference, referenceSpecificData, CALLABEXExtensions.TaDiffWeights2007);
        }

        /// <summary>
        /// Calculate the Ta.Diff value for CALLABEXExtended.
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="sampleSpecificData"></param>
        /// <param name="reference"></param>
        /// <param name="referenceSpecificData"></param>
        /// <param name="tadiffConfiguration"></param>
        /// <returns></returns>
        public static double TaDiff
        (
            this CALLABEX<XYZ> sample,
            CALLABEXSpecificData sampleSpecificData,
            CALLABEX<XYZ> reference,
            CALLABEXSpecificData referenceSpecificData,
            TaDiffConfiguration tadiffConfiguration)
        {
            // Some checks
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }

            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            if (sampleSpecificData == null)
            {
                throw new ArgumentNullException("sampleSpecificData");
            }

            if (referenceSpecificData == null)
            {
                throw new ArgumentNullException("referenceSpecificData");
            }

            // Unlike the measurement overload, missing texture values here raise an exception
            // rather than returning NaN.
            if (sampleSpecificData.DiffuseCoarseness == null || sampleSpecificData.Glints25 == null || sampleSpecificData.Glints75 == null)
            {
                throw new ArgumentNullException("Parameter sampleSpecificData did not contain all required texture parameters.");
            }

            if (referenceSpecificData.DiffuseCoarseness == null || referenceSpecificData.Glints25 == null || referenceSpecificData.Glints75 == null)
            {
                throw new ArgumentNullException("Parameter referenceSpecificData did not contain all required texture parameters.");
            }

            // Every geometry key of the sample is looked up in the reference, and the CMF stored
            // with each coordinate pair must match, since the coordinates are used as given and no
            // conversion happens later. Only keys present in the sample are checked, so extra
            // reference geometries are ignored here.
            if (sample.Any(geo => geo.Value.CMF != reference[geo.Key].CMF))
            {
                throw new ArgumentException("The CMF used to calculate the coordinates should be the same for sample and reference.");
            }

            // calculate sum of weights for normalization
            double wsum =
                tadiffConfiguration.ColorWeights.Sum(w => w.Value.w) +
                tadiffConfiguration.DiffuseCoarsenessWeight +
                tadiffConfiguration.Glint25Weigth +
                tadiffConfiguration.Glint75Weigth;

            // Same normalised sum as the measurement overload, but without any CMF handling; this
            // is why the CMF equality check above must run first.
            return (sample.Wade(reference, tadiffConfiguration.ColorWeights)
                       + tadiffConfiguration.DiffuseCoarsenessWeight * Math.Abs(sampleSpecificData.DiffuseCoarseness.Value - referenceSpecificData.DiffuseCoarseness.Value)
                       + tadiffConfiguration.Glint25Weigth * Math.Abs(sampleSpecificData.Glints25.Value - referenceSpecificData.Glints25.Value)
                       + tadiffConfiguration.Glint75Weigth * Math.Abs(sampleSpecificData.Glints75.Value - referenceSpecificData.Glints75.Value)
                       ) / wsum;
        }

        /// <summary>
        /// Calculate the OCC criterion for FinalDiscussion with the special rule for solid colors.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="gloss"></param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCsolid(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, double gloss)
        {
            // Follows whatever OccHelper.OccSolidLatestVersion holds, so the verdict of this
            // overload depends on that default.
            return sample.OCCsolid(reference, gloss, OccHelper.OccSolidLatestVersion);
        }

        /// <summary>
        /// Calculate the OCC criterion for FinalDiscussion with the special rule for solid colors.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="gloss"></param>
        /// <param name="version">The instrumental version of OccSolid that should be performed.</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCsolid(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, double gloss, OccSolidFdVersion version)
        {
            // Supplies the OccHelper CMFs for the directional D65, diffuse D65, A and F11
            // conversions; for OccSolidFd2021 the full overload replaces all four.
            return sample.OCCsolid(reference, gloss, version, OccHelper.OccD65Directional, OccHelper.OccD65, OccHelper.OccA, OccHelper.OccF11);
        }

        /// <summary>
        /// Calculate the OCC criterion for FinalDiscussion with the special rule for solid colors.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="gloss"></param>
        /// <param name="version">The instrumental version of OccSolid that should be performed.</param>
        /// <param name="d65Directional"></param>
        /// <param name="d65"></param>
        /// <param name="a"></param>
        /// <param name="f11"></param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCsolid(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, double gloss, OccSolidFdVersion version, SELROTEC.GALMEREX.Fractal.CMF d65Directional, SELROTEC.GALMEREX.Fractal.CMF d65, SELROTEC.GALMEREX.Fractal.CMF a, SELROTEC.GALMEREX.Fractal.CMF f11)
        {
            // Null arguments throw before the version is read, so a null sample is reported even
            // when the version is unsupported.
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }

            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // Settings that are the same among every version

            // colorweigths
            var cw = LCHweights.Paint;
            // Shared defaults: a difference above a limit's Upper fails and one above its Lower
            // makes the result grey. dl is checked against the diffuse D65 difference, da against
            // A and db against F11.
            var dl = new Limit(0.6, 1.0, RuleFlags.None);
            var da = new Limit(0.6, 1.0, RuleFlags.None);
            var db = new Limit(0.6, 1.0, RuleFlags.None);

            // y-range
            var dy = new Limit(0.2, 0.6, RuleFlags.None);

            // version specific settings
            bool considerAdditionalFdBounds;

            // The version decides whether IsBlue applies its additional FD bounds and may replace
            // the specular range, the F11 limits and the four CMFs; any value not listed throws
            // NotSupportedException before any colour work.
            switch (version)
            {
                case OccSolidFdVersion.OccSolidFd2011:
                    considerAdditionalFdBounds = true;
                    // Both bounds of the specular range become 100, so in this version the blue
                    // rule only changes the verdict when the hue difference exceeds 100, and then
                    // straight to false.
                    dy = new Limit(100, 100, RuleFlags.None);
                    break;
                case OccSolidFdVersion.OccSolidFd2014:
                    // Keeps the default specular range, like 2015, but passes false to
                    // OccHelper.IsBlue.
                    considerAdditionalFdBounds = false;
                    break;
                case OccSolidFdVersion.OccSolidFd2015:
                    considerAdditionalFdBounds = true;
                    break;
                case OccSolidFdVersion.OccSolidFd2021:
                    considerAdditionalFdBounds = true;
                    // For 2021 the caller's CMFs are discarded: all four are rebuilt from
                    // CMF.D65_10, CMF.A_10 and CMF.F11_10 restricted to AM6iFactory.Range, with
                    // the D65 table used for both the directional and the diffuse conversions.
                    d65Directional = SELROTEC.GALMEREX.Fractal.CMF.D65_10.GetRanged(AM6iFactory.Range);
                    d65 = SELROTEC.GALMEREX.Fractal.CMF.D65_10.GetRanged(AM6iFactory.Range);
                    a = SELROTEC.GALMEREX.Fractal.CMF.A_10.GetRanged(AM6iFactory.Range);
                    f11 = SELROTEC.GALMEREX.Fractal.CMF.F11_10.GetRanged(AM6iFactory.Range);
                    // Only the F11 limits change here; the D65 and A limits keep their shared
                    // defaults.
                    db = new Limit(0.55, 0.85, RuleFlags.None);
                    dy = new Limit(100, 100, RuleFlags.None);
                    break;
                default:
                    throw new NotSupportedException(string.Format("OccSolidFdVersion {0} is not supported", version));
            }

            // covert to diff 
            CALLABEXDiffuse8In<R> sampleDiffuse = CALLABEXDiffuse8InFactory.Convert(new CALLABEX<R>(sample.Geometries), gloss);
            // Both reflectance sets are converted into a single diffuse geometry with the same
            // gloss value, so the diffuse sample and reference remain comparable.
            CALLABEXDiffuse8In<R> referenceDiffuse = CALLABEXDiffuse8InFactory.Convert(new CALLABEX<R>(reference.Geometries), gloss);

            // convert to lab
            var sample25 = sample.Geometries[CALLABEXFactory.Geo25].XYZ(CALLABEXFactory.Geo25, d65Directional).Lab;
            // Geo25 and Geo110 use the directional CMF, while the diffuse geometry is converted
            // three times, once per illuminant CMF, for the three diffuse differences below.
            var sample110 = sample.Geometries[CALLABEXFactory.Geo110].XYZ(CALLABEXFactory.Geo110, d65Directional).Lab;
            var sampleDiffuseD65 = sampleDiffuse[CALLABEXDiffuse8InFactory.Geo].XYZ(CALLABEXDiffuse8InFactory.Geo, d65).Lab;
            var sampleDiffuseF11 = sampleDiffuse[CALLABEXDiffuse8InFactory.Geo].XYZ(CALLABEXDiffuse8InFactory.Geo, f11).Lab;
            var sampleDiffuseA = sampleDiffuse[CALLABEXDiffuse8InFactory.Geo].XYZ(CALLABEXDiffuse8InFactory.Geo, a).Lab;

            var reference25 = reference.Geometries[CALLABEXFactory.Geo25].XYZ(CALLABEXFactory.Geo25, d65Directional).Lab;
            var reference110 = reference.Geometries[CALLABEXFactory.Geo110].XYZ(CALLABEXFactory.Geo110, d65Directional).Lab;
            var referenceDiffuseD65 = referenceDiffuse[CALLABEXDiffuse8InFactory.Geo].XYZ(CALLABEXDiffuse8InFactory.Geo, d65).Lab;
            var referenceDiffuseF11 = referenceDiffuse[CALLABEXDiffuse8InFactory.Geo].XYZ(CALLABEXDiffuse8InFactory.Geo, f11).Lab;
            var referenceDiffuseA = referenceDiffuse[CALLABEXDiffuse8InFactory.Geo].XYZ(CALLABEXDiffuse8InFactory.Geo, a).Lab;

            // additional FD bound
            bool darkRefSample = Math.Abs(referenceDiffuseD65.L) <= 10;

            // XYZ based color difference: no limit specified in FD so just used an general dEcmc, lets just add it here
            double delta25 = (sample25 - reference25).dEcmc(cw);
            double delta110 = (sample110 - reference110).dEcmc(cw);
            // A reference whose diffuse D65 L is at most 10 in absolute value counts as dark, and
            // colorStep1 is set when either directional dEcmc exceeds 1.5, e.g. 1.6 at Geo25 and
            // 0.4 at Geo110. Dark plus colorStep1 returns false at once in every version, because
            // considerAdditionalFdBounds is not consulted for this rule.
            bool colorStep1 = (delta25 > 1.5 || delta110 > 1.5);

            // additional FD bound 
            if (darkRefSample && colorStep1)
            {
                return false;
            }

            // Starts as in tolerance; the later steps can only lower it to null or return false.
            bool? result = true;

            // lab based color difference in diffuse light
            double deltaD65 = (sampleDiffuseD65 - referenceDiffuseD65).dEcmc(cw);
            double deltaA = (sampleDiffuseA - referenceDiffuseA).dEcmc(cw);
            double deltaF11 = (sampleDiffuseF11 - referenceDiffuseF11).dEcmc(cw);

            // The fail test runs before the grey test, so a difference above Upper returns false
            // instead of being reported as grey. For example a D65 difference of 1.2 exceeds both
            // default bounds and fails.
            if (deltaD65 > dl.Upper || deltaA > da.Upper || deltaF11 > db.Upper)
            {
                return false;
            }
            // Any of the three differences above its lower bound lowers the result to null, but
            // the method continues so the blue rule can still turn it into false.
            if (deltaD65 > dl.Lower || deltaA > da.Lower || deltaF11 > db.Lower)
            {
                result = null;
            }

            // blue specular rules, those can overrule(declare as out of tolerance) the results above, but not in the soulution (In tolerance) way!
            if (!OccHelper.IsBlue(referenceDiffuseD65.XYZ, considerAdditionalFdBounds))
            {
                // Non-blue references end here; the specular range and the hue check apply only to
                // colours OccHelper.IsBlue accepts, with considerAdditionalFdBounds passed through
                // from the version switch.
                return result;
            }

            bool? specularResult = true;

            // The FD specifies only an upper limit, lets still consider the lower limit lowering the result to null
            double dYxy = Math.Abs((sampleDiffuseD65 - referenceDiffuseD65).dHab());
            // dYxy holds the absolute dHab of the diffuse D65 Lab difference; above dy.Upper the
            // specular part is out of tolerance, above dy.Lower it is grey.
            if (dYxy > dy.Upper)
            {
                specularResult = false;
            }
            else if (dYxy > dy.Lower)
            {
                specularResult = null;
            }

            // OccHelper.LogicTable merges the diffuse verdict with the specular verdict into the
            // final three-way answer.
            return OccHelper.LogicTable(result, specularResult);
        }

        /// <summary>
        /// Calculate the OCC eFFect value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="log">A log of the comparison. (Only this version allows logging)</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCeffect(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, out string log)
        {
            // Uses OccHelper.OccEffectLatestVersion; the log starts with the name of the version
            // that actually ran.
            return sample.OCCeffect(reference, OccHelper.OccEffectLatestVersion, out log);
        }

        /// <summary>
        /// Calculate the OCC eFFect value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param> 
        /// <param name="version">The instrumental version of OccEffect that should be performed.</param>
        /// <param name="log">A log of the comparison. (Only this version allows logging)</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCeffect(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, OccEffectFdVersion version, out string log)
        {
            // Only the 2013 version takes the OccHelper CMFs; every other version gets CMF.D65_10,
            // CMF.A_10 and CMF.F11_10 as they are.
            if (version == OccEffectFdVersion.OccEffectFd2013)
            {
                return sample.OCCeffect(reference, version, OccHelper.OccD65, OccHelper.OccA, OccHelper.OccF11, out log);
            }

            return sample.OCCeffect(reference, version, CMF.D65_10, CMF.A_10, CMF.F11_10, out log);
        }

        /// <summary>
        /// Calculate the OCC eFFect value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="version">The instrumental version of OccEffect that should be performed.</param>
        /// <param name="d65">The CMF that should be used in the D65 calculations.</param> 
        /// <param name="a">The CMF that should be used in the A calculations.</param>
        /// <param name="f11">The CMF that should be used in the F11 calculations.</param>
        /// <param name="log">A log of the comparison. (Only this version allows logging)</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCeffect(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, OccEffectFdVersion version, SELROTEC.GALMEREX.Fractal.CMF d65, SELROTEC.GALMEREX.Fractal.CMF a, SELROTEC.GALMEREX.Fractal.CMF f11, out string log)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }

            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // Could potentially be refactored so we don't prohibit calculation of double.Nan and just return null in this case
            // However I don't feel like doing so, it is a little error prone, because we would return null more often than we should
            // and that is bad imo.
            if (sample.Coarseness == null || sample.DiffuseCoarseness == null || sample.Glints25 == null || sample.Glints45 == null || sample.Glints75 == null)
            {
                // Every version needs all five texture values, so this check throws
                // ArgumentException before the version is examined; a measurement lacking any one
                // of them cannot be graded at all.
                throw new ArgumentException("Some required texture values in sample are missing.", "sample");
            }

            if (reference.Coarseness == null || reference.DiffuseCoarseness == null || reference.Glints25 == null || reference.Glints45 == null || reference.Glints75 == null)
            {
                throw new ArgumentException("Some required texture values in reference are missing.", "reference");
            }

            // Each case sets log itself; an unsupported version throws, which needs no value for
            // log because the method does not return normally.
            switch (version)
            {
                case OccEffectFdVersion.OccEffectFd2013:
                    return sample.OCCeffect2013(reference, d65, a, f11, out log);
                case OccEffectFdVersion.OccEffectFd2018:
                    return sample.OCCeffect2018(reference, d65, a, f11, out log);
                case OccEffectFdVersion.OccEffectFd2018V2:
                    return sample.OCCeffect2018V2(reference, d65, a, f11, out log);
                case OccEffectFdVersion.OccEffectFd2019:
                    return sample.OCCeffect2019(reference, d65, a, f11, out log);
                default:
                    throw new NotSupportedException(string.Format("OccEffectFdVersion {0} is not supported", version));
            }
        }

        /// <summary>
        /// Calculate the OCC eFFect value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        [Obsolete("Use the constructor with the log out parameter")]
        public static bool? OCCeffect(this CALLABEXMeasurement sample, CALLABEXMeasurement reference)
        {
            string log;
            // The log produced by the call is discarded and only the verdict is returned.
            return sample.OCCeffect(reference, OccHelper.OccEffectLatestVersion, out log);
        }

        /// <summary>
        /// Calculate the OCC eFFect value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param> 
        /// <param name="version">The instrumental version of OccEffect that should be performed.</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        [Obsolete("Use the constructor with the log out parameter")]
        public static bool? OCCeffect(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, OccEffectFdVersion version)
        {
            string log;
            return sample.OCCeffect(reference, version, out log);
        }

        /// <summary>
        /// Calculate the OCC eFFect value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="version">The instrumental version of OccEffect that should be performed.</param>
        /// <param name="d65">The CMF that should be used in the D65 calculations.</param> 
        /// <param name="a">The CMF that should be used in the A calculations.</param>
        /// <param name="f11">The CMF that should be used in the F11 calculations.</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        [Obsolete("Use the constructor with the log out parameter")]
        public static bool? OCCeffect(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, OccEffectFdVersion version, SELROTEC.GALMEREX.Fractal.CMF d65, SELROTEC.GALMEREX.Fractal.CMF a, SELROTEC.GALMEREX.Fractal.CMF f11)
        {
            string log;
            return sample.OCCeffect(reference, version, d65, a, f11, out log);
        }

        /// <summary>
        /// Under the 2013 rules, per-geometry LCh differences under d65, five absolute texture
        /// differences and Wade differences under three illuminants each have a fail bound and a
        /// grey bound. All fail tests run first, so any hard breach returns false before a grey
        /// finding can return null. The grey tests then run in the order geometry, texture, Wade,
        /// and the first match returns null. The log receives only its header line.
        /// </summary>
        private static bool? OCCeffect2013(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, SELROTEC.GALMEREX.Fractal.CMF d65, SELROTEC.GALMEREX.Fractal.CMF a, SELROTEC.GALMEREX.Fractal.CMF f11, out string log)
        {
            log = "OCC effect 2013\n";
            // The Wade limits are the same for all three illuminants.
            var dmiD65WadeLimits = new Limit(1.0, 1.3, RuleFlags.None);
            var dmiAWadeLimits = new Limit(1.0, 1.3, RuleFlags.None);
            var dmiF11WadeLimits = new Limit(1.0, 1.3, RuleFlags.None);
            // One set of L, C and h limits per geometry; the set with 75 in its name is applied to
            // the Geo110 difference below.
            var dl25deltaEcmcLimits = new Limit(1.4, 2.7, RuleFlags.None);
            var dc25deltaEcmcLimits = new Limit(1.3, 2.2, RuleFlags.None);
            var dh25deltaEcmcLimits = new Limit(0.6, 1.3, RuleFlags.None);
            var dl45deltaEcmcLimits = new Limit(1.3, 1.9, RuleFlags.None);
            var dc45deltaEcmcLimits = new Limit(1.1, 1.4, RuleFlags.None);
            var dh45deltaEcmcLimits = new Limit(0.6, 1.2, RuleFlags.None);
            var dl75deltaEcmcLimits = new Limit(0.9, 1.2, RuleFlags.None);
            var dc75deltaEcmcLimits = new Limit(1.0, 1.2, RuleFlags.None);
            var dh75deltaEcmcLimits = new Limit(0.5, 1.5, RuleFlags.None);
            // Texture limits; only the Glints75 pair differs, with a narrower band between its two
            // bounds.
            var ddCoarsenessAbsoluteLimits = new Limit(1.0, 1.2, RuleFlags.None);
            var ddDiffuseCoarsenessAbsoluteLimits = new Limit(1.0, 1.2, RuleFlags.None);
            var dd25GlintsAbsoluteLimits = new Limit(1.0, 1.2, RuleFlags.None);
            var dd45GlintsAbsoluteLimits = new Limit(1.0, 1.2, RuleFlags.None);
            var dd75GlintsAbsoluteLimits = new Limit(1.1, 1.2, RuleFlags.None);

            // Convert both to LCh
            var sampleLCh = sample.Geometries.XYZ(d65).LCh();
            // LCh under A and F11 is needed only for the Wade comparison; the per-geometry limits
            // use D65 alone.
            var sampleLCHa = sample.Geometries.XYZ(a).LCh();
            var sampleLCHf11 = sample.Geometries.XYZ(f11).LCh();

            var referenceLCh = reference.Geometries.XYZ(d65).LCh();
            var referenceLCHa = reference.Geometries.XYZ(a).LCh();
            var referenceLCHf11 = reference.Geometries.XYZ(f11).LCh();

            // calculate different LCh deltas
            var deltaLCh25D65 = sampleLCh[AM6iFactory.Geo25] - referenceLCh[AM6iFactory.Geo25];
            // deltaLCh75D65 is taken at AM6iFactory.Geo110, so the 75 limits are checked against
            // that geometry.
            var deltaLCh45D65 = sampleLCh[AM6iFactory.Geo45] - referenceLCh[AM6iFactory.Geo45];
            var deltaLCh75D65 = sampleLCh[AM6iFactory.Geo110] - referenceLCh[AM6iFactory.Geo110];

            // Absolute LCh differences per geometry
            if (Math.Abs(deltaLCh25D65.d0) > dl25deltaEcmcLimits.Upper || Math.Abs(deltaLCh25D65.d1) > dc25deltaEcmcLimits.Upper || Math.Abs(deltaLCh25D65.dHab()) > dh25deltaEcmcLimits.Upper)
            {
                // d0, d1 and dHab of each difference are compared with that geometry's L, C and h
                // limits, and any one above its upper bound fails. For example an absolute dHab of
                // 1.5 at Geo25 exceeds both of its bounds and returns false.
                return false;
            }
            if (Math.Abs(deltaLCh45D65.d0) > dl45deltaEcmcLimits.Upper || Math.Abs(deltaLCh45D65.d1) > dc45deltaEcmcLimits.Upper || Math.Abs(deltaLCh45D65.dHab()) > dh45deltaEcmcLimits.Upper)
            {
                return false;
            }
            if (Math.Abs(deltaLCh75D65.d0) > dl75deltaEcmcLimits.Upper || Math.Abs(deltaLCh75D65.d1) > dc75deltaEcmcLimits.Upper || Math.Abs(deltaLCh75D65.dHab()) > dh75deltaEcmcLimits.Upper)
            {
                return false;
            }

            // Delta Absolut texture value difference

            // for D65 coarseness
            var deltaCDiff = Math.Abs(reference.Coarseness.Value - sample.Coarseness.Value);
            // Differences are absolute, so swapping sample and reference gives the same values.
            var deltaDCDiff = Math.Abs(reference.DiffuseCoarseness.Value - sample.DiffuseCoarseness.Value);
            var deltaGlints25Diff = Math.Abs(reference.Glints25.Value - sample.Glints25.Value);
            var deltaGlints45Diff = Math.Abs(reference.Glints45.Value - sample.Glints45.Value);
            var deltaGlints75Diff = Math.Abs(reference.Glints75.Value - sample.Glints75.Value);

            // Any one of the five texture differences above its upper bound fails; e.g. coarseness
            // values 4.0 and 5.5 differ by 1.5, above both of its bounds.
            if (deltaCDiff > ddCoarsenessAbsoluteLimits.Upper || deltaDCDiff > ddDiffuseCoarsenessAbsoluteLimits.Upper || deltaGlints25Diff > dd25GlintsAbsoluteLimits.Upper || deltaGlints45Diff > dd45GlintsAbsoluteLimits.Upper || deltaGlints75Diff > dd75GlintsAbsoluteLimits.Upper)
            {
                return false;
            }

            // calculate Wade difference
            var cw = new CALLABEXFactory().Wade.Value;
            // Wade weights come from a new CALLABEXFactory instance's Wade value and are applied
            // to the whole LCh sets, one comparison per illuminant.
            var deltaMiD65 = sampleLCh.Wade(referenceLCh, cw);
            var deltaMiA = sampleLCHa.Wade(referenceLCHa, cw);
            var deltaMiF11 = sampleLCHf11.Wade(referenceLCHf11, cw);

            // Checked only after the geometry and texture fail tests, so each of these three fail
            // tests can be reached only when the earlier ones passed.
            if (deltaMiD65 > dmiD65WadeLimits.Upper || deltaMiA > dmiAWadeLimits.Upper || deltaMiF11 > dmiF11WadeLimits.Upper)
            {
                return false;
            }

            // The grey test for Geo25 is entered when any component exceeds its lower bound, and
            // it returns null when any component is also below its upper bound.
            if (Math.Abs(deltaLCh25D65.d0) > dl25deltaEcmcLimits.Lower || Math.Abs(deltaLCh25D65.d1) > dc25deltaEcmcLimits.Lower || Math.Abs(deltaLCh25D65.dHab()) > dh25deltaEcmcLimits.Lower)
            {
                if (Math.Abs(deltaLCh25D65.d0) < dl25deltaEcmcLimits.Upper || Math.Abs(deltaLCh25D65.d1) < dc25deltaEcmcLimits.Upper || Math.Abs(deltaLCh25D65.dHab()) < dh25deltaEcmcLimits.Upper)
                {
                    // Tolerance: return null
                    return null;
                }
            }

            if (Math.Abs(deltaLCh45D65.d0) > dl45deltaEcmcLimits.Lower || Math.Abs(deltaLCh45D65.d1) > dc45deltaEcmcLimits.Lower || Math.Abs(deltaLCh45D65.dHab()) > dh45deltaEcmcLimits.Lower)
            {
                if (Math.Abs(deltaLCh45D65.d0) < dl45deltaEcmcLimits.Upper || Math.Abs(deltaLCh45D65.d1) < dc45deltaEcmcLimits.Upper || Math.Abs(deltaLCh45D65.dHab()) < dh45deltaEcmcLimits.Upper)
                {
                    // Tolerance: return null
                    return null;
                }
            }

            if (Math.Abs(deltaLCh75D65.d0) > dl75deltaEcmcLimits.Lower || Math.Abs(deltaLCh75D65.d1) > dc75deltaEcmcLimits.Lower || Math.Abs(deltaLCh75D65.dHab()) > dh75deltaEcmcLimits.Lower)
            {
                if (Math.Abs(deltaLCh75D65.d0) < dl75deltaEcmcLimits.Upper || Math.Abs(deltaLCh75D65.d1) < dc75deltaEcmcLimits.Upper || Math.Abs(deltaLCh75D65.dHab()) < dh75deltaEcmcLimits.Upper)
                {
                    // Tolerance: return null
                    return null;
                }
            }

            // Delta Absolut texture value difference
            if (deltaCDiff > ddCoarsenessAbsoluteLimits.Lower || deltaDCDiff > ddDiffuseCoarsenessAbsoluteLimits.Lower || deltaGlints25Diff > dd25GlintsAbsoluteLimits.Lower || deltaGlints45Diff > dd45GlintsAbsoluteLimits.Lower || deltaGlints75Diff > dd75GlintsAbsoluteLimits.Lower)
            {
                // The same two-stage grey test is applied to the five texture differences
                // together.
                if (deltaCDiff < ddCoarsenessAbsoluteLimits.Upper || deltaDCDiff < ddDiffuseCoarsenessAbsoluteLimits.Upper || deltaGlints25Diff < dd25GlintsAbsoluteLimits.Upper || deltaGlints45Diff < dd45GlintsAbsoluteLimits.Upper || deltaGlints75Diff < dd75GlintsAbsoluteLimits.Upper)
                {
                    // Tolerance: return null
                    return null;
                }
            }

            // Wade difference
            if (deltaMiD65 > dmiD65WadeLimits.Lower || deltaMiA > dmiAWadeLimits.Lower || deltaMiF11 > dmiF11WadeLimits.Lower)
            {
                // The Wade grey test comes last; only when every grey test is passed does the
                // method return true.
                if (deltaMiD65 < dmiD65WadeLimits.Upper || deltaMiA < dmiAWadeLimits.Upper || deltaMiF11 < dmiF11WadeLimits.Upper)
                {
                    return null;
                }
            }

            return true;
        }

        /// <summary>
        /// The 2018 rules grade three stages as 2, 1 or 0, matching the green, yellow and red
        /// scheme named in the comment below: the VALVIVIA value for the colour group, then the
        /// five texture differences, then Lab travel and metamerism at Geo45. A red VALVIVIA or
        /// texture grade returns false, while red travel returns null. A yellow VALVIVIA grade
        /// returns null right after the texture check, so travel and metamerism are only reached
        /// when VALVIVIA is green.
        /// </summary>
        private static bool? OCCeffect2018(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, SELROTEC.GALMEREX.Fractal.CMF d65, SELROTEC.GALMEREX.Fractal.CMF a, SELROTEC.GALMEREX.Fractal.CMF f11, out string log)
        {
            log = "OCC effect 2018\n";
            // Convert both to XYZ
            var sampleXYZ = new AM6i<XYZ>(sample.Geometries.XYZ(d65));
            // Both sets are wrapped as AM6i<XYZ> under the d65 CMF; A and F11 conversions happen
            // later and only for the metamerism check.
            var referenceXYZ = new AM6i<XYZ>(reference.Geometries.XYZ(d65));

            // calculate deltaE
            var deltaE00 = AM6iExtensions.VALVIVIA2000(sampleXYZ, referenceXYZ, LCHweights.Empty);

            // The mean is taken over all six geometries of the VALVIVIA result.
            var deltaEAverage = deltaE00.Select(g => g.Value).Average();

            int valviviaResult;
            // Order of the groups: a reference flagged by OccHelper.IsXirallic on its Glints25
            // value, or by IsRed at Geo45, gets the wider bounds even if it is also dark.
            if (OccHelper.IsXirallic(reference.Glints25.Value) || OccHelper.IsRed(referenceXYZ[AM6iFactory.Geo45]))
            {
                // An average of at most 1.45 is green, at most 2.30 yellow and above that red;
                // e.g. 2.0 gives 1.
                valviviaResult = deltaEAverage <= 1.45 ? 2 : (deltaEAverage <= 2.30 ? 1 : 0);
            }
            else if (referenceXYZ.Lab()[AM6iFactory.Geo45].L <= 10)
            {
                // Dark references (Geo45 L at most 10) use a weighted sum instead of the average;
                // the weights 0.11, 0.06 and 0.83 add up to 1.0, so equal per-geometry values pass
                // through unchanged. Example: 1.0, 1.0 and 1.2 at Geo25, Geo45 and Geo110 give
                // 0.11 + 0.06 + 0.996 = 1.166, which is yellow. The other geometries do not enter
                // this sum.
                double darkColors = 0.11 * deltaE00[AM6iFactory.Geo25] + 0.06 * deltaE00[AM6iFactory.Geo45] + 0.83 * deltaE00[AM6iFactory.Geo110];
                valviviaResult = darkColors <= 1.10 ? 2 : (darkColors <= 1.70 ? 1 : 0);
            }
            else
            {
                valviviaResult = deltaEAverage <= 1.10 ? 2 : (deltaEAverage <= 1.70 ? 1 : 0);
            }

            if (valviviaResult == 0)
            {
                return false;
            }

            // Green needs all five texture differences within 0.8, while yellow allows 1.35 for
            // the two coarseness values and 1.25 for the three glint values. Only a result of 0 is
            // acted on below, so a yellow texture grade by itself still allows true; e.g. Glints45
            // differing by 1.0 gives 1 and the outcome is unchanged.
            var phisicalChecks =
                Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value) <= 0.8
                && Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value) <= 0.8
                && Math.Abs(sample.Glints25.Value - reference.Glints25.Value) <= 0.8
                && Math.Abs(sample.Glints45.Value - reference.Glints45.Value) <= 0.8
                && Math.Abs(sample.Glints75.Value - reference.Glints75.Value) <= 0.8
                    ? 2
                    :
                        Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value) <= 1.35
                        && Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value) <= 1.35
                        && Math.Abs(sample.Glints25.Value - reference.Glints25.Value) <= 1.25
                        && Math.Abs(sample.Glints45.Value - reference.Glints45.Value) <= 1.25
                        && Math.Abs(sample.Glints75.Value - reference.Glints75.Value) <= 1.25
                            ? 1
                            : 0;

            if (phisicalChecks == 0)
            {
                return false;
            }

            // if any result is RED than we can not be green
            // Enum.  RED = 0, YELLOW = 1, GREEN = 2
            if (valviviaResult == 1)
            {
                // A yellow colour grade ends here as grey, skipping the travel and metamerism
                // checks.
                return null;
            }

            // Compairs pairs the sample and reference Lab values per geometry; indexes 0, 1 and 2
            // are the components the 2019 version logs as dL, da and db travel.
            var deltas = new Compairs<Lab>(sampleXYZ.Lab().Values, referenceXYZ.Lab().Values);

            // Travel is the spread (Max minus Min) of one component across the geometries, not a
            // single difference.
            var labL = deltas[0].Max - deltas[0].Min;
            var laba = deltas[1].Max - deltas[1].Min;
            var labb = deltas[2].Max - deltas[2].Min;

            var labTravels =
                labL <= 1.9 && laba <= 1.9 && labb <= 1.9
                    ? 2
                    : (labL <= 5.4 && laba <= 5.4 && labb <= 5.4 ? 1 : 0);

            // All three spreads within 1.9 grade green and within 5.4 yellow, but only red,
            // meaning any spread above 5.4, is acted on, so this stage can make the result grey
            // but never false. Example: spreads of 2.0, 1.0 and 1.0 give 1 and the check
            // continues.
            if (labTravels == 0)
            {
                return null;
            }

            // Metamerism compares the Geo45 pair under d65 with the same pair under A, and
            // separately under F11, through Compair.MI; A and F11 XYZ are computed for every
            // geometry although only Geo45 is read.
            var deltaPrimeD65A = new Compair<XYZ>(sampleXYZ[AM6iFactory.Geo45], referenceXYZ[AM6iFactory.Geo45]).MI(new Compair<XYZ>(sample.Geometries.XYZ(a)[AM6iFactory.Geo45], reference.Geometries.XYZ(a)[AM6iFactory.Geo45]));
            var deltaPrimeD65F11 = new Compair<XYZ>(sampleXYZ[AM6iFactory.Geo45], referenceXYZ[AM6iFactory.Geo45]).MI(new Compair<XYZ>(sample.Geometries.XYZ(f11)[AM6iFactory.Geo45], reference.Geometries.XYZ(f11)[AM6iFactory.Geo45]));

            // Either value above 1 makes the result grey; a value of exactly 1 still passes.
            if (deltaPrimeD65A > 1 || deltaPrimeD65F11 > 1)
            {
                return null;
            }

            // Reached only when VALVIVIA was green, the textures were not red, the travel was not
            // red and both metamerism values were at most 1.
            return true;
        }

        /// <summary>
        /// Same flow as OCCeffect2018; only the choice of colour group and its VALVIVIA bounds
        /// differ.
        /// </summary>
        private static bool? OCCeffect2018V2(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, SELROTEC.GALMEREX.Fractal.CMF d65, SELROTEC.GALMEREX.Fractal.CMF a, SELROTEC.GALMEREX.Fractal.CMF f11, out string log)
        {
            log = "OCC effect 2018 V2\n";
            // Convert both to XYZ
            var sampleXYZ = new AM6i<XYZ>(sample.Geometries.XYZ(d65));
            var referenceXYZ = new AM6i<XYZ>(reference.Geometries.XYZ(d65));

            // calculate deltaE
            var deltaE00 = AM6iExtensions.VALVIVIA2000(sampleXYZ, referenceXYZ, LCHweights.Empty);

            var deltaEAverage = deltaE00.Select(g => g.Value).Average();

            int valviviaResult;
            // The Xirallic branch is absent here; red references keep the 1.45 green bound with a
            // tighter 2.00 yellow bound.
            if (OccHelper.IsRed(referenceXYZ[AM6iFactory.Geo45]))
            {
                valviviaResult = deltaEAverage <= 1.45 ? 2 : (deltaEAverage <= 2.00 ? 1 : 0);
            }
            else if (referenceXYZ.Lab()[AM6iFactory.Geo45].L <= 15 && OccHelper.IsNeutral(referenceXYZ[AM6iFactory.Geo45]))
            {
                // The dark branch needs both a Geo45 L of at most 15 and OccHelper.IsNeutral,
                // rather than an L of at most 10 alone; the weighted sum is the same as in 2018.
                double darkColors = 0.11 * deltaE00[AM6iFactory.Geo25] + 0.06 * deltaE00[AM6iFactory.Geo45] + 0.83 * deltaE00[AM6iFactory.Geo110];
                valviviaResult = darkColors <= 1.10 ? 2 : (darkColors <= 1.70 ? 1 : 0);
            }
            else
            {
                valviviaResult = deltaEAverage <= 1.10 ? 2 : (deltaEAverage <= 1.70 ? 1 : 0);
            }

            if (valviviaResult == 0)
            {
                return false;
            }

            var phisicalChecks =
                Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value) <= 0.8
                && Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value) <= 0.8
                && Math.Abs(sample.Glints25.Value - reference.Glints25.Value) <= 0.8
                && Math.Abs(sample.Glints45.Value - reference.Glints45.Value) <= 0.8
                && Math.Abs(sample.Glints75.Value - reference.Glints75.Value) <= 0.8
                    ? 2
                    :
                        Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value) <= 1.35
                        && Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value) <= 1.35
                        && Math.Abs(sample.Glints25.Value - reference.Glints25.Value) <= 1.25
                        && Math.Abs(sample.Glints45.Value - reference.Glints45.Value) <= 1.25
                        && Math.Abs(sample.Glints75.Value - reference.Glints75.Value) <= 1.25
                            ? 1
                            : 0;

            if (phisicalChecks == 0)
            {
                return false;
            }

            // if any result is RED than we can not be green
            // Enum.  RED = 0, YELLOW = 1, GREEN = 2
            if (valviviaResult == 1)
            {
                return null;
            }

            // From here on the steps are identical to 2018.
            var deltas = new Compairs<Lab>(sampleXYZ.Lab().Values, referenceXYZ.Lab().Values);

            var labL = deltas[0].Max - deltas[0].Min;
            var laba = deltas[1].Max - deltas[1].Min;
            var labb = deltas[2].Max - deltas[2].Min;

            var labTravels =
                labL <= 1.9 && laba <= 1.9 && labb <= 1.9
                    ? 2
                    : (labL <= 5.4 && laba <= 5.4 && labb <= 5.4 ? 1 : 0);

            if (labTravels == 0)
            {
                return null;
            }

            var deltaPrimeD65A = new Compair<XYZ>(sampleXYZ[AM6iFactory.Geo45], referenceXYZ[AM6iFactory.Geo45]).MI(new Compair<XYZ>(sample.Geometries.XYZ(a)[AM6iFactory.Geo45], reference.Geometries.XYZ(a)[AM6iFactory.Geo45]));
            var deltaPrimeD65F11 = new Compair<XYZ>(sampleXYZ[AM6iFactory.Geo45], referenceXYZ[AM6iFactory.Geo45]).MI(new Compair<XYZ>(sample.Geometries.XYZ(f11)[AM6iFactory.Geo45], reference.Geometries.XYZ(f11)[AM6iFactory.Geo45]));

            if (deltaPrimeD65A > 1 || deltaPrimeD65F11 > 1)
            {
                return null;
            }

            return true;
        }

        /// <summary>
        /// The 2019 rules test stage by stage with early returns and append a line to log for the
        /// chosen colour group and for each failing or grey finding. VALVIVIA can fail or mark
        /// grey, the 75 and 110 geometries can mark grey, and each texture value can fail. Travel
        /// and metamerism can only mark grey and are reached only when nothing before them was
        /// grey.
        /// </summary>
        private static bool? OCCeffect2019(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, SELROTEC.GALMEREX.Fractal.CMF d65, SELROTEC.GALMEREX.Fractal.CMF a, SELROTEC.GALMEREX.Fractal.CMF f11, out string log)
        {
            log = "OCC effect 2019\n";
            // Convert both to XYZ
            var sampleXYZ = new AM6i<XYZ>(sample.Geometries.XYZ(d65));
            var referenceXYZ = new AM6i<XYZ>(reference.Geometries.XYZ(d65));

            // calculate deltaE
            var deltaE00 = AM6iExtensions.VALVIVIA2000(sampleXYZ, referenceXYZ, LCHweights.Empty);

            var deltaEAverage = deltaE00.Select(g => g.Value).Average();

            // Starts green; each branch may return false or lower the value to 1, so afterwards it
            // is only ever 2 or 1.
            var valviviaResult = 2;
            // Red references are tested first, so a red reference that is also dark and neutral
            // stays in the red group.
            if (OccHelper.IsRed(referenceXYZ[AM6iFactory.Geo45]))
            {
                log += "Colorgroup red\n";
                // Example: an average of 1.8 is not above 2.2 but is above 1.45, so a GreyArea
                // line is logged and the method continues with valviviaResult 1.
                if (deltaEAverage > 2.2)
                {
                    log += string.Format("{0}: Valvivia average > 2.20 ({1})\n", InstrumentalStatus.NOK, deltaEAverage.ToString("0.00", CultureInfo.InvariantCulture));
                    return false;
                }
                if (deltaEAverage > 1.45)
                {
                    log += string.Format("{0}: Valvivia average > 1.45 ({1})\n", InstrumentalStatus.GreyArea, deltaEAverage.ToString("0.00", CultureInfo.InvariantCulture));
                    valviviaResult = 1;
                }
            }
            else if (referenceXYZ.Lab()[AM6iFactory.Geo45].L <= 15 && OccHelper.IsNeutral(referenceXYZ[AM6iFactory.Geo45]))
            {
                log += "Colorgroup neutral\n";
                // Dark neutral references now share the red bounds and use the plain average, not
                // the weighted sum of 2018.
                if (deltaEAverage > 2.2)
                {
                    log += string.Format("{0}: Valvivia average > 2.20 ({1})\n", InstrumentalStatus.NOK, deltaEAverage.ToString("0.00", CultureInfo.InvariantCulture));
                    return false;
                }
                if (deltaEAverage > 1.45)
                {
                    log += string.Format("{0}: Valvivia average > 1.45 ({1})\n", InstrumentalStatus.GreyArea, deltaEAverage.ToString("0.00", CultureInfo.InvariantCulture));
                    valviviaResult = 1;
                }
            }
            else
            {
                log += "Colorgroup other\n";
                // For other colours an average above 1.70 fails and one above 1.05 is grey;
                // exactly 1.05 stays green.
                if (deltaEAverage > 1.7)
                {
                    log += string.Format("{0}: Valvivia average > 1.70 ({1})\n", InstrumentalStatus.NOK, deltaEAverage.ToString("0.00", CultureInfo.InvariantCulture));
                    return false;
                }
                if (deltaEAverage > 1.05)
                {
                    log += string.Format("{0}: Valvivia average > 1.05 ({1})\n", InstrumentalStatus.GreyArea, deltaEAverage.ToString("0.00", CultureInfo.InvariantCulture));
                    valviviaResult = 1;
                }
            }

            // additional criterion for the 75 and 110 geometries
            if (valviviaResult == 2)
            {
                // Checked only while still green; both geometries are tested, so both can add a
                // log line before the grade becomes 1.
                var dE75 = deltaE00[CALLABEXFactory.Geo75];
                if (dE75 > 1.5)
                {
                    log += string.Format("{0}: Valvivia 75 > 1.50 ({1})\n", InstrumentalStatus.GreyArea, dE75.ToString("0.00", CultureInfo.InvariantCulture));
                    valviviaResult = 1;
                }
                var dE110 = deltaE00[CALLABEXFactory.Geo110];
                if (dE110 > 1.5)
                {
                    log += string.Format("{0}: Valvivia 110 > 1.50 ({1})\n", InstrumentalStatus.GreyArea, dE110.ToString("0.00", CultureInfo.InvariantCulture));
                    valviviaResult = 1;
                }
            }

            // No green tier for textures here: each difference is compared with the yellow bound
            // used in 2018 (1.35 for coarseness, 1.25 for glints), and the first one above it
            // returns false with a NOK line. These checks run even when VALVIVIA was grey, so a
            // texture breach turns grey into false.
            var deltaDc = Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value);
            if (deltaDc > 1.35)
            {
                log += string.Format("{0}: Diffuse coarseness > 1.35 ({1})\n", InstrumentalStatus.NOK, deltaDc.ToString("0.00", CultureInfo.InvariantCulture));
                return false;
            }

            var deltaC = Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value);
            if (deltaC > 1.35)
            {
                log += string.Format("{0}: Coarseness > 1.35 ({1})\n", InstrumentalStatus.NOK, deltaC.ToString("0.00", CultureInfo.InvariantCulture));
                return false;
            }

            var deltaGlints25 = Math.Abs(sample.Glints25.Value - reference.Glints25.Value);
            if (deltaGlints25 > 1.25)
            {
                log += string.Format("{0}: Glints25 > 1.25 ({1})\n", InstrumentalStatus.NOK, deltaGlints25.ToString("0.00", CultureInfo.InvariantCulture));
                return false;
            }

            var deltaGlints45 = Math.Abs(sample.Glints45.Value - reference.Glints45.Value);
            if (deltaGlints45 > 1.25)
            {
                log += string.Format("{0}: Glints45 > 1.25 ({1})\n", InstrumentalStatus.NOK, deltaGlints45.ToString("0.00", CultureInfo.InvariantCulture));
                return false;
            }

            var deltaGlints75 = Math.Abs(sample.Glints75.Value - reference.Glints75.Value);
            if (deltaGlints75 > 1.25)
            {
                log += string.Format("{0}: Glints75 > 1.25 ({1})\n", InstrumentalStatus.NOK, deltaGlints75.ToString("0.00", CultureInfo.InvariantCulture));
                return false;
            }

            // if any result is RED than we can not be green
            // Enum.  RED = 0, YELLOW = 1, GREEN = 2
            if (valviviaResult == 1)
            {
                // Grey from VALVIVIA or from the 75 and 110 check ends here, after the textures
                // had their chance to fail.
                return null;
            }

            // Travel uses only the 5.4 bound, without the 1.9 tier of 2018, and each component is
            // tested and logged in turn, starting with L.
            var deltas = new Compairs<Lab>(sampleXYZ.Lab().Values, referenceXYZ.Lab().Values);

            var labL = deltas[0].Max - deltas[0].Min;
            if (labL > 5.4)
            {
                log += string.Format("{0}: dL travel > 5.40 ({1})\n", InstrumentalStatus.GreyArea, labL.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            var laba = deltas[1].Max - deltas[1].Min;
            if (laba > 5.4)
            {
                log += string.Format("{0}: da travel > 5.40 ({1})\n", InstrumentalStatus.GreyArea, laba.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            var labb = deltas[2].Max - deltas[2].Min;
            if (labb > 5.4)
            {
                log += string.Format("{0}: db travel > 5.40 ({1})\n", InstrumentalStatus.GreyArea, labb.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            // Metamerism against A is tested and logged before F11, so a log holds at most one
            // metamerism line.
            var deltaPrimeD65A = new Compair<XYZ>(sampleXYZ[AM6iFactory.Geo45], referenceXYZ[AM6iFactory.Geo45]).MI(new Compair<XYZ>(sample.Geometries.XYZ(a)[AM6iFactory.Geo45], reference.Geometries.XYZ(a)[AM6iFactory.Geo45]));
            if (deltaPrimeD65A > 1)
            {
                log += string.Format("{0}: Metamerism D65/A > 1.00 ({1})\n", InstrumentalStatus.GreyArea, deltaPrimeD65A.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            var deltaPrimeD65F11 = new Compair<XYZ>(sampleXYZ[AM6iFactory.Geo45], referenceXYZ[AM6iFactory.Geo45]).MI(new Compair<XYZ>(sample.Geometries.XYZ(f11)[AM6iFactory.Geo45], reference.Geometries.XYZ(f11)[AM6iFactory.Geo45]));
            if (deltaPrimeD65F11 > 1)
            {
                log += string.Format("{0}: Metamerism D65/F11 > 1.00 ({1})\n", InstrumentalStatus.GreyArea, deltaPrimeD65F11.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            // On this path log holds only the header and the colour group line, since green paths
            // add no other lines.
            return true;
        }

        /// <summary>
        /// Calculate the OCC eFFectPowder value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCeffectPowder(this CALLABEXMeasurement sample, CALLABEXMeasurement reference)
        {
            // Uses OccHelper.OccEffectPowderVersion and the CMF.D65_10 table.
            return sample.OCCeffectPowder(reference, OccHelper.OccEffectPowderVersion, CMF.D65_10);
        }

        /// <summary>
        /// Calculate the OCC eFFectPowder value.
        /// </summary>
        /// <param name="sample">The sample CALLABEXMeasurement</param>
        /// <param name="reference">The reference CALLABEXMeasurement</param>
        /// <param name="version">The instrumental version of OccEffectPowder that should be performed.</param>
        /// <param name="d65">The CMF that should be used in the D65 calculations.</param>
        /// <returns>true: In tolerance, false: Out of tolerance, null: GreyArea</returns>
        public static bool? OCCeffectPowder(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, OccEffectPowderVersion version, SELROTEC.GALMEREX.Fractal.CMF d65)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }

            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // Graininess is the only texture value the powder rule needs; null on either side
            // throws rather than yielding grey.
            if (sample.Graininess == null)
            {
                throw new ArgumentException("Sample has no graininess", "sample");
            }

            if (reference.Graininess == null)
            {
                throw new ArgumentException("Reference has no graininess", "reference");
            }

            // OccEffectPowder2019V1 is the only case; any other value throws NotSupportedException
            // after the input checks.
            switch (version)
            {
                case OccEffectPowderVersion.OccEffectPowder2019V1:
                    return sample.OCCeffectPowder2019V1(reference, d65);
                default:
                    throw new NotSupportedException(string.Format("OccEffectPowderVersion {0} is not supported", version));
            }
        }

        private static bool? OCCeffectPowder2019V1(this CALLABEXMeasurement sample, CALLABEXMeasurement reference, SELROTEC.GALMEREX.Fractal.CMF d65)
        {
            // Whole-set Wade difference under d65 with CALLABEXFactory.Wade2008 weights; above 1
            // the sample fails whatever its graininess.
            var useWade = sample.Geometries.XYZ(d65).Wade(reference.Geometries.XYZ(d65), CALLABEXFactory.Wade2008) > 1;
            if (useWade)
            {
                return false;
            }

            // A graininess difference below 1.30 passes and anything else fails, so this version
            // never returns null. Example: 10.0 and 11.2 differ by 1.2 and pass.
            return Math.Abs(reference.Graininess.Value - sample.Graininess.Value) < 1.30f;
        }

        /// <summary>
        /// Calculates the VALVIVIA delta-E 2000 for n geometries.
        /// </summary>
        /// <param name="sample">The sample</param>
        /// <param name="reference">We use this reference for L / c</param>
        /// <param name="w">Disable weights by using LCHweights.Empty</param>
        /// <returns></returns>
        public static CALLABEX<double> VALVIVIA2000<T>(this CALLABEX<T> sample, CALLABEX<T> reference, LCHweights w) where T : Coordinate
        {
            // Convert both to LCh
            var sampleLCh = sample.LCh();
            // Both sets go to LCh first, and every tolerance below is derived from the reference
            // alone, so swapping sample and reference can change the result.
            var referenceLCh = reference.LCh();

            // ReSharper disable InconsistentNaming
            var C45 = referenceLCh[CALLABEXFactory.Geo45].C;

            // C45, the reference chroma at Geo45, enters every tolerance: each unit adds 0.002 to
            // the L tolerance, 0.014 to C and 0.004 to h, so C45 = 50 adds 0.1, 0.7 and 0.2. For
            // GeoMin15 the step runs from the reference at GeoPlus15 to the reference at Geo25.
            var lower = referenceLCh[CALLABEXFactory.GeoPlus15];
            var upper = referenceLCh[CALLABEXFactory.Geo25];

            // For GeoMin15 the difference is sample minus reference at GeoMin15 itself, while its
            // tolerance comes from the GeoPlus15 to Geo25 change of the reference.
            var deltaMi = sampleLCh[CALLABEXFactory.GeoMin15] - referenceLCh[CALLABEXFactory.GeoMin15];

            var deltaL = 10d;
            // The L tolerance uses the absolute reference L change divided by the step deltaL,
            // raised to 2/3; the C and h tolerances use the absolute reference C change divided by
            // deltaL; each adds its C45 term and a constant. For GeoMin15 every slope factor is
            // 1.2 times the middle ones (1.7736 = 1.2 × 1.478, 0.96 = 1.2 × 0.8).
            var deltaL27 = 1.2 * Math.Pow(Math.Abs(upper.L - lower.L) / deltaL, 2d / 3d) + 0.002 * C45 + 0.33;
            var deltaC27 = 1.7736 * Math.Abs(upper.C - lower.C) / deltaL + 0.014 * C45 + 0.27;
            var deltaH27 = 0.96 * Math.Abs(upper.C - lower.C) / deltaL + 0.004 * C45 + .3;

            // When the C tolerance is smaller than the h tolerance, both are replaced by their
            // mean, so C is never tighter than h. Example: no chroma change and C45 = 0 give 0.27
            // and 0.3, and both become 0.285.
            if (deltaC27 < deltaH27)
            {
                deltaC27 = deltaH27 = 0.5 * (deltaC27 + deltaH27);
            }

            // Each component difference is divided by its weight times its tolerance, and the
            // three quotients are combined as a Euclidean length; a zero weight makes its quotient
            // infinite or NaN.
            var deltaEMin15 =
                Math.Sqrt
                    (
                        Sqr(deltaMi.d0 / (w.l * deltaL27))
                        + Sqr(deltaMi.d1 / (w.c * deltaC27))
                        + Sqr(deltaMi.dHab() / (w.h * deltaH27))
                    );

            lower = referenceLCh[CALLABEXFactory.GeoPlus15];
            upper = referenceLCh[CALLABEXFactory.Geo25];

            // GeoPlus15 compares against the reference at the same geometry, which is also the
            // lower end of its step.
            deltaMi = sampleLCh[CALLABEXFactory.GeoPlus15] - lower;

            deltaL = 10;
            deltaL27 = 1.0 * Math.Pow(Math.Abs(upper.L - lower.L) / deltaL, 2d / 3d) + 0.002 * C45 + 0.33;
            deltaC27 = 1.478 * Math.Abs(upper.C - lower.C) / deltaL + 0.014 * C45 + 0.27;
            deltaH27 = 0.8 * Math.Abs(upper.C - lower.C) / deltaL + 0.004 * C45 + .3;

            if (deltaC27 < deltaH27)
            {
                deltaC27 = deltaH27 = 0.5 * (deltaC27 + deltaH27);
            }

            var deltaEPlus15 =
                Math.Sqrt
                    (
                        Sqr(deltaMi.d0 / (w.l * deltaL27))
                        + Sqr(deltaMi.d1 / (w.c * deltaC27))
                        + Sqr(deltaMi.dHab() / (w.h * deltaH27))
                    );

            // The middle geometries follow one pattern: the lower end is the reference at the
            // geometry being graded and the upper end is the next geometry, with steps 20, 30 and
            // 35 for Geo25, Geo45 and Geo75. For Geo25, a reference L change of 20 over step 20
            // gives 1^(2/3) = 1, so with C45 = 50 the L tolerance is 1 + 0.1 + 0.33 = 1.43. A C
            // change of 10 gives a C tolerance of 0.739 + 0.7 + 0.27 = 1.709 and an h tolerance of
            // 0.4 + 0.2 + 0.3 = 0.9, so no averaging happens.
            lower = referenceLCh[CALLABEXFactory.Geo25];
            upper = referenceLCh[CALLABEXFactory.Geo45];

            deltaMi = sampleLCh[CALLABEXFactory.Geo25] - lower;

            deltaL = 20;
            deltaL27 = 1.0 * Math.Pow(Math.Abs(upper.L - lower.L) / deltaL, 2d / 3d) + 0.002 * C45 + 0.33;
            deltaC27 = 1.478 * Math.Abs(upper.C - lower.C) / deltaL + 0.014 * C45 + 0.27;
            deltaH27 = 0.8 * Math.Abs(upper.C - lower.C) / deltaL + 0.004 * C45 + .3;

            if (deltaC27 < deltaH27)
            {
                deltaC27 = deltaH27 = 0.5 * (deltaC27 + deltaH27);
            }

            var deltaE25 =
                Math.Sqrt
                    (
                        Sqr(deltaMi.d0 / (w.l * deltaL27))
                        + Sqr(deltaMi.d1 / (w.c * deltaC27))
                        + Sqr(deltaMi.dHab() / (w.h * deltaH27))
                    );

            lower = referenceLCh[CALLABEXFactory.Geo45];
            upper = referenceLCh[CALLABEXFactory.Geo75];

            deltaMi = sampleLCh[CALLABEXFactory.Geo45] - lower;

            deltaL = 30;
            deltaL27 = 1.0 * Math.Pow(Math.Abs(upper.L - lower.L) / deltaL, 2d / 3d) + 0.002 * C45 + 0.33;
            deltaC27 = 1.478 * Math.Abs(upper.C - lower.C) / deltaL + 0.014 * C45 + 0.27;
            deltaH27 = 0.8 * Math.Abs(upper.C - lower.C) / deltaL + 0.004 * C45 + .3;

            if (deltaC27 < deltaH27)
            {
                deltaC27 = deltaH27 = 0.5 * (deltaC27 + deltaH27);
            }

            var deltaE45 =
                Math.Sqrt
                    (
                        Sqr(deltaMi.d0 / (w.l * deltaL27))
                        + Sqr(deltaMi.d1 / (w.c * deltaC27))
                        + Sqr(deltaMi.dHab() / (w.h * deltaH27))
                    );

            lower = referenceLCh[CALLABEXFactory.Geo75];
            upper = referenceLCh[CALLABEXFactory.Geo110];

            deltaMi = sampleLCh[CALLABEXFactory.Geo75] - lower;

            deltaL = 35;
            deltaL27 = 1.0 * Math.Pow(Math.Abs(upper.L - lower.L) / deltaL, 2d / 3d) + 0.002 * C45 + 0.33;
            deltaC27 = 1.478 * Math.Abs(upper.C - lower.C) / deltaL + 0.014 * C45 + 0.27;
            deltaH27 = 0.8 * Math.Abs(upper.C - lower.C) / deltaL + 0.004 * C45 + .3;

            if (deltaC27 < deltaH27)
            {
                deltaC27 = deltaH27 = 0.5 * (deltaC27 + deltaH27);
            }

            var deltaE75 =
                Math.Sqrt
                    (
                        Sqr(deltaMi.d0 / (w.l * deltaL27))
                        + Sqr(deltaMi.d1 / (w.c * deltaC27))
                        + Sqr(deltaMi.dHab() / (w.h * deltaH27))
                    );

            // Geo110 reuses the Geo75 to Geo110 step but compares against the reference at Geo110,
            // the upper end; its slope factors are half the middle ones (0.739 = 0.5 × 1.478, 0.4
            // = 0.5 × 0.8).
            lower = referenceLCh[CALLABEXFactory.Geo75];
            upper = referenceLCh[CALLABEXFactory.Geo110];

            deltaMi = sampleLCh[CALLABEXFactory.Geo110] - upper;

            deltaL = 35;
            deltaL27 = 0.5 * Math.Pow(Math.Abs(upper.L - lower.L) / deltaL, 2d / 3d) + 0.002 * C45 + 0.33;
            deltaC27 = .739 * Math.Abs(upper.C - lower.C) / deltaL + 0.014 * C45 + 0.27;
            deltaH27 = .4 * Math.Abs(upper.C - lower.C) / deltaL + 0.004 * C45 + .3;

            if (deltaC27 < deltaH27)
            {
                deltaC27 = deltaH27 = 0.5 * (deltaC27 + deltaH27);
            }

            // deltaE110 is the last value; all six are passed to CALLABEXFactory.Create in the
            // order GeoMin15, GeoPlus15, Geo25, Geo45, Geo75, Geo110.
            var deltaE110 =
                Math.Sqrt
                    (
                        Sqr(deltaMi.d0 / (w.l * deltaL27))
                        + Sqr(deltaMi.d1 / (w.c * deltaC27))
                        + Sqr(deltaMi.dHab() / (w.h * deltaH27))
                    );

            // ReSharper restore InconsistentNaming

            return CALLABEXFactory.Create(deltaEMin15, deltaEPlus15, deltaE25, deltaE45, deltaE75, deltaE110);
        }

        /// <summary>
        /// Returns the Y value of measurement according to Ralsaro TLM + CMF = C_2_old
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns></returns>
        public static double RalsaroY(this CALLABEXMeasurement measurement)
        {
            // The reflectance is converted to the diffuse geometry with gloss 0 through
            // Conversions.ToCALLABEXDiffuse8In, then to XYZ under CMF.C_2_old, and the Y of that
            // diffuse geometry is read.
            var y = Conversions.ToCALLABEXDiffuse8In(new CALLABEX<R>(measurement.Geometries), 0).XYZ(CMF.C_2_old)[CALLABEXDiffuse8InFactory.Geo].Y;

            // Linear correction of the diffuse Y; e.g. Y = 50 gives 49.296 − 4.311 ≈ 44.99, and
            // any Y below about 4.37 comes out negative.
            return 0.985928051 * y - 4.310742379;
        }

        /// <summary>
        /// Returns the Y value of measurement according to Rentero TLM + D65_10
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns></returns>
        public static double RenteroY(this CALLABEXMeasurement measurement)
        {
            // Same diffuse conversion as RalsaroY, but under CMF.D65_10.
            var y = Conversions.ToCALLABEXDiffuse8In(new CALLABEX<R>(measurement.Geometries), 0).XYZ(CMF.D65_10)[CALLABEXDiffuse8InFactory.Geo].Y;

            // Y = 50 gives 47.738 + 0.253 ≈ 47.99, and Y = 0 returns just the offset 0.253.
            return 0.954752696 * y + 0.253287722;
        }

        /// <summary>
        /// Returns the Y value of measurement according to Obsavo TLM + D65_10
        /// </summary>
        /// <param name="measurement"></param>
        /// <returns></returns>
        public static double ObsavoY(this CALLABEXMeasurement measurement)
        {
            var y = Conversions.ToCALLABEXDiffuse8In(new CALLABEX<R>(measurement.Geometries), 0).XYZ(CMF.D65_10)[CALLABEXDiffuse8InFactory.Geo].Y;

            // Uncorrected diffuse Y under CMF.D65_10, the same value RenteroY starts from.
            return y;
        }

        /// <summary>
        /// Null passes through; otherwise the value is clamped to 8 below 0.56 and to 0 above 18.9,
        /// with a logarithmic curve in between.
        /// </summary>
        public static float? ToCoarseness(float? graininess)
        {
            if (graininess == null)
            {
                return null;
            }

            // The float is compared against double bounds; 0.56 itself falls through to the
            // formula.
            if (graininess.Value < 0.56)
            {
                return 8.0f;
            }
            if (graininess.Value > 18.9)
            {
                return 0.0f;
            }

            // Example: graininess 1 gives ln 1 = 0 and coarseness 6.6634; at 0.56 the curve gives
            // about 7.98 and at 18.9 about 0.01, close to the clamp values, so higher graininess
            // means lower coarseness. A NaN input fails both comparisons and returns NaN.
            return Convert.ToSingle(6.6634 - 2.264 * Math.Log(graininess.Value));
        }

        /// <summary>
        /// Squares a value for the VALVIVIA2000 terms, so each term is non-negative before the
        /// square root.
        /// </summary>
        private static double Sqr(double a)
        {
            return a * a;
        }
    }
}
