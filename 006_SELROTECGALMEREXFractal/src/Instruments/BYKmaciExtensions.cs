/*
 * Extension methods that compare a sample measurement with a reference and turn their differences
 * into a score or a verdict. TaDiff adds a weighted Wade color difference to weighted absolute
 * differences of three texture values and divides the total by the sum of all weights. The OCC
 * methods return a three-valued verdict: true passes, false fails, and null marks a grey area.
 * Their public overloads fill in a default version and default CMFs, check inputs, then switch on
 * the version enum to a private rule method, which relies on those checks having already run.
 * AUDI2000 builds the per-geometry difference set that the effect rules grade, and the remaining
 * helpers derive a single Y value or a coarseness value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;
using System.Globalization;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public static class BYKmaciExtensions
    {
        /// <summary>
        /// Builds a new configuration on every get, so a caller that edits the result does not
        /// affect later callers. It holds six LCHweights, one per geometry in the order
        /// BYKmaciFactory.Create takes them, plus three texture weights.
        /// </summary>
        public static TaDiffConfiguration TaDiffWeights2007
        {
            get
            {
                return new TaDiffConfiguration(BYKmaciFactory.Create(
                    new LCHweights(0.04, 1.5, 1.0, 1.0),
                    new LCHweights(0.03, 1.5, 1.0, 1.0),
                    new LCHweights(0.01, 1.5, 1.0, 1.0),
                    new LCHweights(0.07, 1.5, 1.0, 1.0),
                    new LCHweights(0.06, 1.5, 1.0, 1.0),
                    new LCHweights(0.13, 1.5, 1.0, 1.0)), 0.25, 0.19, 0.22);
            }
        }

        /// <summary>
        /// Pairs the default configuration with a display label. The single-configuration TaDiff
        /// overload reads Value from this pair, so both properties give the same weights.
        /// </summary>
        public static KeyValuePair<string, TaDiffConfiguration> TaDiffWeights
        {
            get { return new KeyValuePair<string, TaDiffConfiguration>("TaDiff (2007)", TaDiffWeights2007); }
        }

        /// <summary>
        /// Uses the labelled default weights and passes cmf through unchanged; when it is null, the
        /// main overload substitutes D65_10.
        /// </summary>
        public static double TaDiff(this BYKmaciMeasurement sample, BYKmaciMeasurement reference,
            CMF cmf = null)
        {
            return sample.TaDiff(reference, TaDiffWeights.Value, cmf);
        }


        /// <summary>
        /// When either measurement lacks any of the three texture values, the method returns NaN
        /// instead of throwing. Only a null measurement throws.
        /// </summary>
        public static double TaDiff(this BYKmaciMeasurement sample, BYKmaciMeasurement reference,
            TaDiffConfiguration tadiffConfiguration, CMF cmf = null)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // NaN lets callers that score many pairs skip incomplete ones without catching
            // exceptions. Any comparison with NaN is false, so a threshold test on the result
            // never passes.
            if (!sample.DiffuseCoarseness.HasValue || !sample.Glints25.HasValue || !sample.Glints75.HasValue)
            {
                return Double.NaN;
            }

            if (!reference.DiffuseCoarseness.HasValue || !reference.Glints25.HasValue || !reference.Glints75.HasValue)
            {
                return Double.NaN;
            }

            // The normaliser m is the sum of every color weight's w plus the three texture
            // weights, which makes the result a weighted average of its parts. For example, if the
            // weights total 2.0 and the weighted sum is 3.0, the score is 1.5. If m is zero,
            // double division yields infinity or NaN, not an exception.
            var m = tadiffConfiguration.ColorWeights.Sum(w => w.Value.w)
                    + tadiffConfiguration.DiffuseCoarsenessWeight + tadiffConfiguration.Glint25Weigth + tadiffConfiguration.Glint75Weigth;

            if (cmf == null)
            {
                cmf = CMF.D65_10;
            }
            // The CMF is trimmed to the instrument's wavelength range on every call, including a
            // caller-supplied one, so callers need not range it first.
            cmf = cmf.GetRanged(BYKmaciFactory.Range);

            // The casts to double work because the nullable differences were checked above and
            // hold values. Abs makes each texture term order-independent, so swapping sample and
            // reference changes only the Wade part, if that part is asymmetric.
            return (sample.Geometries.XYZ(cmf).Wade(reference.Geometries.XYZ(cmf), tadiffConfiguration.ColorWeights)
                    + tadiffConfiguration.DiffuseCoarsenessWeight * Math.Abs((double) (sample.DiffuseCoarseness - reference.DiffuseCoarseness))
                    + tadiffConfiguration.Glint25Weigth * Math.Abs((double) (sample.Glints25 - reference.Glints25))
                    + tadiffConfiguration.Glint75Weigth * Math.Abs((double) (sample.Glints75 - reference.Glints75))) / m;
        }

        /// <summary>
        /// Overload for XYZ values that are already computed, with texture data supplied
        /// separately; it uses the default weights.
        /// </summary>
        public static double TaDiff(this BYKmaci<XYZ> sample, BYKmaciSpecificData sampleSpecificData, BYKmaci<XYZ> reference, BYKmaciSpecificData referenceSpecificData)
        {
            return sample.TaDiff(sampleSpecificData, reference, referenceSpecificData, TaDiffWeights2007);
        }

        /// <summary>
        /// Unlike the measurement overload, missing texture values throw here instead of producing
        /// NaN. Because the coordinates arrive already computed, no CMF is chosen or ranged; the
        /// method only checks that sample and reference used the same one.
        /// </summary>
        public static double TaDiff(this BYKmaci<XYZ> sample, BYKmaciSpecificData sampleSpecificData, BYKmaci<XYZ> reference, BYKmaciSpecificData referenceSpecificData, TaDiffConfiguration tadiffConfiguration)
        {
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

            // Missing texture values fail with an exception here; the overload that takes
            // measurements returns NaN for the same case.
            if (!sampleSpecificData.DiffuseCoarseness.HasValue || !sampleSpecificData.Glints25.HasValue || !sampleSpecificData.Glints75.HasValue)
            {
                throw new ArgumentNullException("Parameter sampleSpecificData did not contain all required texture parameters.");
            }

            if (!referenceSpecificData.DiffuseCoarseness.HasValue || !referenceSpecificData.Glints25.HasValue || !referenceSpecificData.Glints75.HasValue)
            {
                throw new ArgumentNullException("Parameter referenceSpecificData did not contain all required texture parameters.");
            }

            // Looks up the reference entry by each sample geometry key and compares their CMF
            // objects. This check must pass before Wade runs, so that both coordinate sets
            // describe the same observer and illuminant.
            if(sample.Any(geo => geo.Value.CMF != reference[geo.Key].CMF))
            {
                throw new ArgumentException("The CMF used to calculate the coordinates should be the same for sample and reference.");
            }

            // The normaliser and the weighted sum match the measurement overload exactly, so both
            // overloads give the same score for the same coordinates.
            var m = tadiffConfiguration.ColorWeights.Sum(w => w.Value.w)
                    + tadiffConfiguration.DiffuseCoarsenessWeight + tadiffConfiguration.Glint25Weigth + tadiffConfiguration.Glint75Weigth;

            return (sample.Wade(reference, tadiffConfiguration.ColorWeights)
                    + tadiffConfiguration.DiffuseCoarsenessWeight * Math.Abs((double)(sampleSpecificData.DiffuseCoarseness - referenceSpecificData.DiffuseCoarseness))
                    + tadiffConfiguration.Glint25Weigth * Math.Abs((double)(sampleSpecificData.Glints25 - referenceSpecificData.Glints25))
                    + tadiffConfiguration.Glint75Weigth * Math.Abs((double)(sampleSpecificData.Glints75 - referenceSpecificData.Glints75))) / m;
        }

        /// <summary>
        /// Uses the newest solid rule version that OccHelper lists, together with its default CMFs.
        /// </summary>
        public static bool? OCCsolid(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, double gloss)
        {
            return sample.OCCsolid(reference, gloss, OccHelper.OccSolidLatestVersion);
        }

        public static bool? OCCsolid(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, double gloss, OccSolidFdVersion version)
        {
            // Supplies OccHelper's four default CMFs. One version case in the main overload
            // replaces them anyway.
            return sample.OCCsolid(reference, gloss, version, OccHelper.OccD65Directional, OccHelper.OccD65, OccHelper.OccA, OccHelper.OccF11);
        }

        /// <summary>
        /// Solid-color verdict built from three rule blocks. Rule -3 may fail outright or set
        /// notMetallic to null. Rule -2 returns early for non-blue references. Rule -1 grades the
        /// hue shift, and OccHelper.LogicTable combines the last two results.
        /// </summary>
        public static bool? OCCsolid(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, double gloss, OccSolidFdVersion version, CMF d65Directional, CMF d65, CMF a, CMF f11)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            // w supplies the paint weights for every dEcmc call below. Each Limit is read as a
            // Lower grey threshold and an Upper fail threshold.
            var w = LCHweights.Paint;
            var l1_Lower_1V = new Limit(0.6, 1.0);
            var l2_Lower_1V = new Limit(0.6, 1.0);
            var l3_Lower_1V = new Limit(0.6, 1.0);
            var l4_Lower = new Limit(0.2, 0.6);
            // Passed to OccHelper.IsBlue. The version switch below sets it per rule version.
            var blueLowerPossible10 = true;

            // Each supported version adjusts the thresholds and flags declared above, and any
            // other value throws before measurement data is touched.
            switch (version)
            {
                case OccSolidFdVersion.OccSolidFd2011:
                    blueLowerPossible10 = true;
                    // With both bounds at 100, the hue test in Rule -1 can never exceed Upper or
                    // Lower, because a hue difference of over 100 would be needed. badBlue then
                    // stays true.
                    l4_Lower = new Limit(100.0, 100.0);
                    break;
                case OccSolidFdVersion.OccSolidFd2014:
                    blueLowerPossible10 = false;
                    break;
                case OccSolidFdVersion.OccSolidFd2015:
                    blueLowerPossible10 = true;
                    break;
                case OccSolidFdVersion.OccSolidFd2021:
                    blueLowerPossible10 = true;
                    // This case replaces all four CMF arguments with 10-degree D65, A and F11
                    // curves ranged to AM6iFactory.Range, so caller-supplied CMFs have no effect
                    // for this version.
                    d65Directional = CMF.D65_10.GetRanged(AM6iFactory.Range);
                    d65 = CMF.D65_10.GetRanged(AM6iFactory.Range);
                    a = CMF.A_10.GetRanged(AM6iFactory.Range);
                    f11 = CMF.F11_10.GetRanged(AM6iFactory.Range);
                    // Only the F11 limit is changed for this version; the D65 and A limits keep
                    // their defaults.
                    l3_Lower_1V = new Limit(0.55, 0.85);
                    l4_Lower = new Limit(100.0, 100.0);
                    break;
                default:
                    throw new NotSupportedException(string.Format("OccSolidFdVersion {0} is not supported", version));
            }
            
            // Converts each measurement's reflectances into the diffuse geometry set, using gloss.
            // Only the entry at BYKmaciDiffuse8InFactory.Geo is read later.
            var txy8 = BYKmaciDiffuse8InFactory.Convert(new BYKmaci<R>(sample.Geometries), gloss);
            var restxy8 = BYKmaciDiffuse8InFactory.Convert(new BYKmaci<R>(reference.Geometries), gloss);

            #region Rule -3
            // The two angle values at 25 and 110 use d65Directional. The diffuse values are
            // computed under d65, f11 and a, for both sample and reference.
            Lab sLab25 = sample.Geometries[BYKmaciFactory.Geo25].XYZ(BYKmaciFactory.Geo25, d65Directional).Lab,
                sLab110 = sample.Geometries[BYKmaciFactory.Geo110].XYZ(BYKmaciFactory.Geo110, d65Directional).Lab,
                dis65 = txy8[BYKmaciDiffuse8InFactory.Geo].XYZ(BYKmaciDiffuse8InFactory.Geo, d65).Lab,
                disF11 = txy8[BYKmaciDiffuse8InFactory.Geo].XYZ(BYKmaciDiffuse8InFactory.Geo, f11).Lab,
                disA = txy8[BYKmaciDiffuse8InFactory.Geo].XYZ(BYKmaciDiffuse8InFactory.Geo, a).Lab,
                rLab25 = reference.Geometries[BYKmaciFactory.Geo25].XYZ(BYKmaciFactory.Geo25, d65Directional).Lab,
                rLab110 = reference.Geometries[BYKmaciFactory.Geo110].XYZ(BYKmaciFactory.Geo110, d65Directional).Lab,
                redis65 = restxy8[BYKmaciDiffuse8InFactory.Geo].XYZ(BYKmaciDiffuse8InFactory.Geo, d65).Lab,
                redisF11 = restxy8[BYKmaciDiffuse8InFactory.Geo].XYZ(BYKmaciDiffuse8InFactory.Geo, f11).Lab,
                redisA = restxy8[BYKmaciDiffuse8InFactory.Geo].XYZ(BYKmaciDiffuse8InFactory.Geo, a).Lab;

            // The angle check applies only when the reference's diffuse lightness has a magnitude
            // of at most 10.
            var usediffuse = Math.Abs(redis65.L) <= 10;

            // A CMC difference above 1.5 at either the 25 or the 110 geometry, combined with
            // usediffuse, returns false. For example, a reference diffuse L of 8 and a difference
            // of 2.0 at 25 gives a fail.
            var surfaceOKperByK = (sLab25 - rLab25).dEcmc(w) > 1.5;
            var surfaceOKperAsperA = (sLab110 - rLab110).dEcmc(w) > 1.5;

            var surfaceOK = usediffuse && (surfaceOKperByK || surfaceOKperAsperA);
            if (surfaceOK)
                return false;

            // notMetallic starts as true and is lowered to null by the grey band below. Any
            // reading above an Upper limit returns false before that.
            bool? notMetallic = true;
            var hl = (dis65 - redis65).dEcmc(w);
            var ha = (disA - redisA).dEcmc(w);
            var hf = (disF11 - redisF11).dEcmc(w);

            // Any diffuse difference above its Upper limit fails at once. Only after all three
            // pass this test can one of them set the grey state.
            if ((hl > l1_Lower_1V.Upper) || (ha > l2_Lower_1V.Upper) || (hf > l3_Lower_1V.Upper))
                return false;

            if ((hl > l1_Lower_1V.Lower) || (ha > l2_Lower_1V.Lower) || (hf > l3_Lower_1V.Lower))
                notMetallic = null;
            #endregion

            #region Rule -2
            // Non-blue references skip the hue test, so their verdict comes from Rule -3 alone.
            var isBlue = OccHelper.IsBlue(redis65.XYZ, blueLowerPossible10);
            if (!isBlue)
                return notMetallic;
            #endregion

            #region Rule -1
            bool? badBlue = true;
            // Only the magnitude of the D65 hue difference counts, so a hue shift in either
            // direction is graded the same way.
            var dHuab65 = Math.Abs((dis65 - redis65).dHab());
            if (dHuab65 > l4_Lower.Upper)
                badBlue = false;
            else if (dHuab65 > l4_Lower.Lower)
                badBlue = null;
            #endregion
            // LogicTable is reached only for blue references, and it merges the two three-valued
            // results.
            return OccHelper.LogicTable(notMetallic, badBlue);
        }

        public static bool? OCCeffect(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, out string log)
        {
            // Uses the newest effect rule version that OccHelper lists.
            return sample.OCCeffect(reference, OccHelper.OccEffectLatestVersion, out log);
        }

        public static bool? OCCeffect(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, OccEffectFdVersion version, out string log)
        {
            // Only the first listed version uses OccHelper's CMFs. Every other value, including an
            // unsupported one, gets unranged 10-degree D65, A and F11 curves, and unsupported
            // values then throw in the next overload.
            switch (version)
            {
                case OccEffectFdVersion.OccEffectFd2013:
                    return sample.OCCeffect(reference, version, OccHelper.OccD65, OccHelper.OccA, OccHelper.OccF11, out log);
                default:
                    return sample.OCCeffect(reference, version, CMF.D65_10, CMF.A_10, CMF.F11_10, out log);
            }
        }

        /// <summary>
        /// Validates nulls and all five texture values before dispatching. The private rule methods
        /// read .Value on these nullables without checking, so they must only be reached through
        /// here.
        /// </summary>
        public static bool? OCCeffect(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, OccEffectFdVersion version, CMF d65, CMF a, CMF f11, out string log)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            if (!sample.Coarseness.HasValue || !sample.DiffuseCoarseness.HasValue || !sample.Glints25.HasValue || !sample.Glints45.HasValue || !sample.Glints75.HasValue)
            {
                throw new ArgumentException("Some required texture values in sample are missing.", "sample");
            }
            if (!reference.Coarseness.HasValue || !reference.DiffuseCoarseness.HasValue || !reference.Glints25.HasValue || !reference.Glints45.HasValue || !reference.Glints75.HasValue)
            {
                throw new ArgumentException("Some required texture values in reference are missing.", "reference");
            }

            // Each supported version has its own private rule method. Any other value throws
            // NotSupportedException after validation has passed.
            switch (version)
            {
                case OccEffectFdVersion.OccEffectFd2013:
                    return OCCeffect2013(sample, reference, d65, a, f11, out log);
                case OccEffectFdVersion.OccEffectFd2018:
                    return OCCeffect2018(sample, reference, d65, a, f11, out log);
                case OccEffectFdVersion.OccEffectFd2018V2:
                    return OCCeffect2018V2(sample, reference, d65, a, f11, out log);
                case OccEffectFdVersion.OccEffectFd2019:
                    return OCCeffect2019(sample, reference, d65, a, f11, out log);
                default:
                    throw new NotSupportedException(string.Format("OccEffectFdVersion {0} is not supported", version));
            }
        }


#pragma warning disable 1591
        /// <summary>
        /// These obsolete wrappers discard the log and otherwise follow the same paths as the
        /// overloads that return it.
        /// </summary>
        [Obsolete("Use the constructor with the log out parameter")]
        public static bool? OCCeffect(this BYKmaciMeasurement sample, BYKmaciMeasurement reference)
        {
            string log;
            return sample.OCCeffect(reference, OccHelper.OccEffectLatestVersion, out log);            
        }

        [Obsolete("Use the constructor with the log out parameter")]
        public static bool? OCCeffect(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, OccEffectFdVersion version)
        {
            string log;
            return sample.OCCeffect(reference, version, out log); 
        }

        [Obsolete("Use the constructor with the log out parameter")]
        public static bool? OCCeffect(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, OccEffectFdVersion version, CMF d65, CMF a, CMF f11)
        {
            string log;
            return sample.OCCeffect(reference, version, d65, a, f11, out log); 
        }
#pragma warning restore 1591

        /// <summary>
        /// The log receives only its header line in this rule set. Hard failures are checked first:
        /// the LCh differences at three geometries, then the texture differences, then Wade under
        /// each illuminant. After that come the grey-zone tests, which return null. true is
        /// returned only when no test fires.
        /// </summary>
        private static bool? OCCeffect2013(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, CMF d65, CMF a, CMF f11, out string log)
        {
            log = "OCC effect 2013\n";
            var lr_diffuse_1_65 = new Limit(1.0, 1.3);
            var lr_diffuse_1_a = new Limit(1.0, 1.3);
            var lr_diffuse_1_h65 = new Limit(1.0, 1.3);
            var lr_diffuse_Lv25 = new Limit(1.4, 2.7);
            var lr_diffuse_Lv45 = new Limit(1.3, 2.2);
            var lr_diffuse_Lvo45Hab = new Limit(0.6, 1.3);
            var lr_diffuse_Lh25 = new Limit(1.3, 1.9);
            var lr_diffuse_Lh45 = new Limit(1.1, 1.4);
            var lr_diffuse_LhoHab = new Limit(0.6, 1.2);
            var lr_diffuse_Lah25 = new Limit(0.9, 1.2);
            var lr_diffuse_Lah45 = new Limit(1.0, 1.2);
            var lr_diffuse_LahoHab = new Limit(0.5, 1.5);
            var lr_diffuse_C = new Limit(1.0, 1.2);
            var lr_diffuse_DC = new Limit(1.0, 1.2);
            var lr_diffuse_G25 = new Limit(1.0, 1.2);
            var lr_diffuse_G45 = new Limit(1.0, 1.2);
            var lr_diffuse_G75 = new Limit(1.1, 1.2);

            // The lab...7 sets hold the reference and the ...r sets hold the sample, each
            // converted to LCh under one illuminant.
            var lab657 = ConversionExtensions.LCh(reference.Geometries.XYZ(d65));
            var labA7 = ConversionExtensions.LCh(reference.Geometries.XYZ(a));
            var labF117 = ConversionExtensions.LCh(reference.Geometries.XYZ(f11));

            var lab65r = ConversionExtensions.LCh(sample.Geometries.XYZ(d65));
            var labAr = ConversionExtensions.LCh(sample.Geometries.XYZ(a));
            var labF11r = ConversionExtensions.LCh(sample.Geometries.XYZ(f11));

            // The sets are indexed with AM6iFactory keys. space65 holds the Geo25 difference,
            // space45 the Geo45 one and space110 the Geo110 one, all under D65.
            var space65 = (lab65r[AM6iFactory.Geo25] - lab657[AM6iFactory.Geo25]);
            var space45 = (lab65r[AM6iFactory.Geo45] - lab657[AM6iFactory.Geo45]);
            var space110 = (lab65r[AM6iFactory.Geo110] - lab657[AM6iFactory.Geo110]);

            // d0, d1 and the hue difference are compared as magnitudes, so the sign of the shift
            // does not matter.
            if (Math.Abs(space65.d0) > lr_diffuse_Lv25.Upper || Math.Abs(space65.d1) > lr_diffuse_Lv45.Upper || Math.Abs(space65.dHab()) > lr_diffuse_Lvo45Hab.Upper)
            {
                return false;
            }

            if (Math.Abs(space45.d0) > lr_diffuse_Lh25.Upper || Math.Abs(space45.d1) > lr_diffuse_Lh45.Upper || Math.Abs(space45.dHab()) > lr_diffuse_LhoHab.Upper)
            {
                return false;
            }

            if (Math.Abs(space110.d0) > lr_diffuse_Lah25.Upper || Math.Abs(space110.d1) > lr_diffuse_Lah45.Upper || Math.Abs(space110.dHab()) > lr_diffuse_LahoHab.Upper)
            {
                return false;
            }

            // galmerex holds the diffuse coarseness difference. All five texture differences are
            // absolute values.
            var dc = Math.Abs(reference.Coarseness.Value - sample.Coarseness.Value);
            var galmerex = Math.Abs(reference.DiffuseCoarseness.Value - sample.DiffuseCoarseness.Value);
            var dg25 = Math.Abs(reference.Glints25.Value - sample.Glints25.Value);
            var dg45 = Math.Abs(reference.Glints45.Value - sample.Glints45.Value);
            var dg75 = Math.Abs(reference.Glints75.Value - sample.Glints75.Value);

            if (dc > lr_diffuse_C.Upper || galmerex > lr_diffuse_DC.Upper || dg25 > lr_diffuse_G25.Upper || dg45 > lr_diffuse_G45.Upper || dg75 > lr_diffuse_G75.Upper)
            {
                return false;
            }

            // The weights from the AM6iFactory Wade property apply to all three illuminants.
            var AUDIS = new AM6iFactory().Wade;
            var wade65 = lab65r.Wade(lab657, AUDIS.Value);
            var wadeA = labAr.Wade(labA7, AUDIS.Value);
            var wadeF11 = labF11r.Wade(labF117, AUDIS.Value);

            if (wade65 > lr_diffuse_1_65.Upper || wadeA > lr_diffuse_1_a.Upper || wadeF11 > lr_diffuse_1_h65.Upper)
            {
                return false;
            }

            // Every value has already passed the Upper checks, so the inner test is false only
            // when every value sits exactly on its Upper limit. In practice, any value above its
            // Lower limit returns null.
            if (wade65 > lr_diffuse_1_65.Lower || wadeA > lr_diffuse_1_a.Lower || wadeF11 > lr_diffuse_1_h65.Lower)
            {
                if (wade65 < lr_diffuse_1_65.Upper || wadeA < lr_diffuse_1_a.Upper || wadeF11 < lr_diffuse_1_h65.Upper)
                {
                    return null;
                }
            }
            if (Math.Abs(space65.d0) > lr_diffuse_Lv25.Lower || Math.Abs(space65.d1) > lr_diffuse_Lv45.Lower || Math.Abs(space65.dHab()) > lr_diffuse_Lvo45Hab.Lower)
            {
                if (Math.Abs(space65.d0) < lr_diffuse_Lv25.Upper || Math.Abs(space65.d1) < lr_diffuse_Lv45.Upper || Math.Abs(space65.dHab()) < lr_diffuse_Lvo45Hab.Upper)
                {
                    return null;
                }
            }
            if (Math.Abs(space45.d0) > lr_diffuse_Lh25.Lower || Math.Abs(space45.d1) > lr_diffuse_Lh45.Lower || Math.Abs(space45.dHab()) > lr_diffuse_LhoHab.Lower)
            {
                if (Math.Abs(space45.d0) < lr_diffuse_Lh25.Upper || Math.Abs(space45.d1) < lr_diffuse_Lh45.Upper || Math.Abs(space45.dHab()) < lr_diffuse_LhoHab.Upper)
                {
                    return null;
                }
            }
            if (Math.Abs(space110.d0) > lr_diffuse_Lah25.Lower || Math.Abs(space110.d1) > lr_diffuse_Lah45.Lower || Math.Abs(space110.dHab()) > lr_diffuse_LahoHab.Lower)
            {
                if (Math.Abs(space110.d0) < lr_diffuse_Lah25.Upper || Math.Abs(space110.d1) < lr_diffuse_Lah45.Upper || Math.Abs(space110.dHab()) < lr_diffuse_LahoHab.Upper)
                {
                    return null;
                }
            }
            // The texture grey test is last, so a pair whose color is clean but whose texture
            // difference is only slightly off still ends as null.
            if (dc > lr_diffuse_C.Lower || galmerex > lr_diffuse_DC.Lower || dg25 > lr_diffuse_G25.Lower || dg45 > lr_diffuse_G45.Lower || dg75 > lr_diffuse_G75.Lower)
            {
                if (dc < lr_diffuse_C.Upper || galmerex < lr_diffuse_DC.Upper || dg25 < lr_diffuse_G25.Upper || dg45 < lr_diffuse_G45.Upper || dg75 < lr_diffuse_G75.Upper)
                {
                    return null;
                }
            }
            // Reached only when every color, texture and Wade value is at or below its Lower
            // limit.
            return true;
        }

        /// <summary>
        /// Grades the pair with three tables plus a metamerism check, and the log receives only its
        /// header. tableA25 comes from the color group, tableBH from the texture bins and tableC
        /// from the Lab travel. A zero in tableA25 or tableBH fails the pair. Grey or large-travel
        /// results give null, and only the remaining pairs reach the metamerism test.
        /// </summary>
        private static bool? OCCeffect2018(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, CMF d65, CMF a, CMF f11, out string log)
        {
            log = "OCC effect 2018\n";
            // So all computations are done with y65
            var s65 = new AM6i<XYZ>(sample.Geometries.XYZ(d65));
            var r65 = new AM6i<XYZ>(reference.Geometries.XYZ(d65));

            // Calculate AUDI
            var audi = s65.AUDI2000(r65, LCHweights.Empty);

            // Calculate the average audi so we know what the chroma is roughly going on
            var audiaverage = audi.Select(g => g.Value).Average();
            // Table values are 0 for NOK, 1 for grey area and 2 for OK.
            int tableA25,
                tableBH;

            // Graph 1
            if (reference.Glints25.Value.IsXirallic() || r65[AM6iFactory.Geo45].IsRed())
            {
                // Metallic
                // > 2.3 NOK
                // <= 2.3 > 1.45 GA
                // <= 1.45 OK
                if (audiaverage > 2.3) tableA25 = 0;
                else if (audiaverage > 1.45) tableA25 = 1;
                else tableA25 = 2;
            }
            // Check if it is a neutral (Lab* <= 10)..
            else if (r65.Lab()[AM6iFactory.Geo45].L <= 10)
            {
                // EXCEPTION! Use G*avg for color flop
                var Gstar = (0.11 * audi[AM6iFactory.Geo25]) + (0.06 * audi[AM6iFactory.Geo45]) + (0.83 * audi[AM6iFactory.Geo110]);

                // Neutral
                // > 1.7 NOK
                // <= 1.7 > 1.1 GA
                // <= 1.1 OK
                if (Gstar > 1.7) tableA25 = 0;
                else if (Gstar > 1.1) tableA25 = 1;
                else tableA25 = 2;
            }
            else
            {
                // Chrome
                // > 1.7 NOK
                // <= 1.7 > 1.1 GA
                // <= 1.1 OK
                if (audiaverage > 1.7) tableA25 = 0;
                else if (audiaverage > 1.1) tableA25 = 1;
                else tableA25 = 2;
            }

            // NOK, return!
            if (tableA25 == 0)
                return false;

            // Graph 2
            // Rule 3, check attributes
            var daDC = Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value);
            // Worked bin example: a diffuse coarseness difference of 1.0 with all other
            // differences at 0.5 misses the 0.8 bin but fits the 1.35/1.25 bin, so tableBH becomes
            // 1. Beyond the zero test, bins 1 and 2 lead down the same path.
            var daC = Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value);
            var leeG25 = Math.Abs(sample.Glints25.Value - reference.Glints25.Value);
            var leeG45 = Math.Abs(sample.Glints45.Value - reference.Glints45.Value);
            var leeG75 = Math.Abs(sample.Glints75.Value - reference.Glints75.Value);

            // Which bin are we in?
            if (daDC <= 0.8 && daC <= 0.8 && leeG25 <= 0.8 && leeG45 <= 0.8 && leeG75 <= 0.8)
                tableBH = 2;
            else if (daDC <= 1.35 && daC <= 1.35 && leeG25 <= 1.25 && leeG45 <= 1.25 && leeG75 <= 1.25)
                tableBH = 1;
            else
                tableBH = 0;

            // No table check needed, not in bin
            if (tableBH == 0)
                return false;

            // Result can't be OK in reliability 1
            if (tableA25 == 1)
                return null;

            // Graph 3
            // to Lab
            var sLab = new AM6i<Lab>(s65.Lab());
            // The Lab sets are derived from the D65 XYZ values used above, so travel is measured
            // under the same light as the AUDI grading.
            var rLab = new AM6i<Lab>(r65.Lab());

            // Calculate the direction
            var labDiff = new Compairs<Lab>(sLab.Values, rLab.Values);
            // Each channel's travel is the spread between the Max and Min that Compairs reports
            // for that channel. Travel of 5.4 or less in all three channels continues, and tableC
            // values 1 and 2 continue the same way.
            var dL = labDiff[0].Max - labDiff[0].Min;
            var da = labDiff[1].Max - labDiff[1].Min;
            var db = labDiff[2].Max - labDiff[2].Min;

            // Which direction are we?
            int tableC;
            if (dL <= 1.9 && da <= 1.9 && db <= 1.9)
            {
                tableC = 2;
            }
            else if (dL <= 5.4 && da <= 5.4 && db <= 5.4)
            {
                tableC = 1;
            }
            else
            {
                tableC = 0;
            }
            // Travel too large, grey area
            if (tableC == 0)
                return null;

            // if we find any result NOK, we stop, becasue NOK in NOK not OK!
            var scan = new Compair<XYZ>(s65[AM6iFactory.Geo45], r65[AM6iFactory.Geo45]);
            // Both metamerism indices compare the D65 pair at Geo45 with the same pair under A and
            // under F11. Either index above 1.0 gives null, never false.
            var MIa = scan.MI(new Compair<XYZ>(sample.Geometries.XYZ(a)[AM6iFactory.Geo45], reference.Geometries.XYZ(a)[AM6iFactory.Geo45]));
            var MIf = scan.MI(new Compair<XYZ>(sample.Geometries.XYZ(f11)[AM6iFactory.Geo45], reference.Geometries.XYZ(f11)[AM6iFactory.Geo45]));

            if (MIa > 1.0 || MIf > 1.0)
                return null;

            // In all other cases, samples need DE < 1.0 in both FD-lights to ensure metamerisms are OK!
            return true;
        }

        /// <summary>
        /// Same flow as the previous rule set, except in the color grouping. The red group fails
        /// above 2.0 instead of 2.3, and no Xirallic glint test is applied. The neutral group needs
        /// a lightness of 15 or less and OccHelper's IsNeutral test to be true.
        /// </summary>
        private static bool? OCCeffect2018V2(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, CMF d65, CMF a, CMF f11, out string log)
        {
            log = "OCC effect 2018 V2\n";
            // So all computations are done with y65
            var s65 = new AM6i<XYZ>(sample.Geometries.XYZ(d65));
            var r65 = new AM6i<XYZ>(reference.Geometries.XYZ(d65));

            // Calculate AUDI
            var audi = s65.AUDI2000(r65, LCHweights.Empty);

            // Calculate the average audi so we know what the chroma is roughly going on
            var audiaverage = audi.Select(g => g.Value).Average();
            int tableA25,
                tableBH;

            // Graph 1
            if (r65[AM6iFactory.Geo45].IsRed())
            {
                // Metallic
                // > 2.0 NOK
                // <= 2.0 > 1.45 GA
                // <= 1.45 OK
                if (audiaverage > 2.0) tableA25 = 0;
                else if (audiaverage > 1.45) tableA25 = 1;
                else tableA25 = 2;
            }
            // Check if it is a neutral (Lab* <= 15)..
            else if (r65.Lab()[AM6iFactory.Geo45].L <= 15 && r65[AM6iFactory.Geo45].IsNeutral())
            {
                // EXCEPTION! Use G*avg for color flop
                var Gstar = (0.11 * audi[AM6iFactory.Geo25]) + (0.06 * audi[AM6iFactory.Geo45]) + (0.83 * audi[AM6iFactory.Geo110]);

                // Neutral
                // > 1.7 NOK
                // <= 1.7 > 1.1 GA
                // <= 1.1 OK
                if (Gstar > 1.7) tableA25 = 0;
                else if (Gstar > 1.1) tableA25 = 1;
                else tableA25 = 2;
            }
            else
            {
                // Chrome
                // > 1.7 NOK
                // <= 1.7 > 1.1 GA
                // <= 1.1 OK
                if (audiaverage > 1.7) tableA25 = 0;
                else if (audiaverage > 1.1) tableA25 = 1;
                else tableA25 = 2;
            }

            // NOK, return!
            if (tableA25 == 0)
                return false;

            // Graph 2
            // Rule 3, check attributes
            var daDC = Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value);
            // The texture bins, travel limits and metamerism test below are identical to the
            // previous rule set.
            var daC = Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value);
            var leeG25 = Math.Abs(sample.Glints25.Value - reference.Glints25.Value);
            var leeG45 = Math.Abs(sample.Glints45.Value - reference.Glints45.Value);
            var leeG75 = Math.Abs(sample.Glints75.Value - reference.Glints75.Value);

            // Which bin are we in?
            if (daDC <= 0.8 && daC <= 0.8 && leeG25 <= 0.8 && leeG45 <= 0.8 && leeG75 <= 0.8)
                tableBH = 2;
            else if (daDC <= 1.35 && daC <= 1.35 && leeG25 <= 1.25 && leeG45 <= 1.25 && leeG75 <= 1.25)
                tableBH = 1;
            else
                tableBH = 0;

            // No table check needed, not in bin
            if (tableBH == 0)
                return false;

            // Result can't be OK in reliability 1
            if (tableA25 == 1)
                return null;

            // Graph 3
            // to Lab
            var sLab = new AM6i<Lab>(s65.Lab());
            // The Lab sets are derived from the D65 XYZ values, as in the previous rule set.
            var rLab = new AM6i<Lab>(r65.Lab());

            // Calculate the direction
            var labDiff = new Compairs<Lab>(sLab.Values, rLab.Values);
            var dL = labDiff[0].Max - labDiff[0].Min;
            var da = labDiff[1].Max - labDiff[1].Min;
            var db = labDiff[2].Max - labDiff[2].Min;

            // Which direction are we?
            int tableC;
            if (dL <= 1.9 && da <= 1.9 && db <= 1.9)
            {
                tableC = 2;
            }
            else if (dL <= 5.4 && da <= 5.4 && db <= 5.4)
            {
                tableC = 1;
            }
            else
            {
                tableC = 0;
            }
            // Travel too large, grey area
            if (tableC == 0)
                return null;

            // if we find any result NOK, we stop, becasue NOK in NOK not OK!
            var scan = new Compair<XYZ>(s65[AM6iFactory.Geo45], r65[AM6iFactory.Geo45]);
            // The A and F11 pairs are compared against the D65 pair at Geo45, and either index
            // above 1.0 gives null.
            var MIa = scan.MI(new Compair<XYZ>(sample.Geometries.XYZ(a)[AM6iFactory.Geo45], reference.Geometries.XYZ(a)[AM6iFactory.Geo45]));
            var MIf = scan.MI(new Compair<XYZ>(sample.Geometries.XYZ(f11)[AM6iFactory.Geo45], reference.Geometries.XYZ(f11)[AM6iFactory.Geo45]));

            if (MIa > 1.0 || MIf > 1.0)
                return null;

            // In all other cases, samples need DE < 1.0 in both FD-lights to ensure metamerisms are OK!
            return true;
        }

        /// <summary>
        /// Each test appends a line to the log, showing its InstrumentalStatus and the offending
        /// value with two decimals in invariant culture. Failing tests return as soon as they fire.
        /// The color group can set tableA25 to 1 instead of returning. After that come the AUDI 75
        /// and 110 checks, the individual texture limits, the Lab travel limits and metamerism.
        /// </summary>
        private static bool? OCCeffect2019(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, CMF d65, CMF a, CMF f11, out string log)
        {
            log = "OCC effect 2019\n";
            // So all computations are done with y65
            var s65 = new AM6i<XYZ>(sample.Geometries.XYZ(d65));
            var r65 = new AM6i<XYZ>(reference.Geometries.XYZ(d65));

            // Calculate AUDI
            var audi = s65.AUDI2000(r65, LCHweights.Empty);

            // Calculate the average audi so we know what the chroma is roughly going on
            var audiaverage = audi.Select(g => g.Value).Average();
            // tableA25 starts at OK and can only be lowered to 1 here; a NOK grouping returns
            // false directly.
            var tableA25 = 2;

            // Graph 1
            if (r65[AM6iFactory.Geo45].IsRed())
            {
                // Worked example: a red reference with an AUDI average of 1.6 logs the group line
                // and a GreyArea line and sets tableA25 to 1. The Graph 2 AUDI checks are then
                // skipped.
                log += "Colorgroup red\n";
                // Metallic
                // > 2.2 NOK
                // <= 2.2 > 1.45 GA
                // <= 1.45 OK
                if (audiaverage > 2.2)
                {
                    log += string.Format("{0}: Audi average > 2.20 ({1})\n", InstrumentalStatus.NOK, audiaverage.ToString("0.00", CultureInfo.InvariantCulture));
                    return false;
                }

                if (audiaverage > 1.45)
                {
                    log += string.Format("{0}: Audi average > 1.45 ({1})\n", InstrumentalStatus.GreyArea, audiaverage.ToString("0.00", CultureInfo.InvariantCulture));

                    tableA25 = 1;
                }
            }
            // Check if it is a neutral (Lab* <= 15)..
            else if (r65.Lab()[AM6iFactory.Geo45].L <= 15 && r65[AM6iFactory.Geo45].IsNeutral())
            {
                log += "Colorgroup neutral\n";
                // Neutral
                // > 2.2 NOK
                // <= 2.2 > 1.45 GA
                // <= 1.45 OK
                if (audiaverage > 2.2)
                {
                    log += string.Format("{0}: Audi average > 2.20 ({1})\n", InstrumentalStatus.NOK, audiaverage.ToString("0.00", CultureInfo.InvariantCulture));
                    return false;
                }

                if (audiaverage > 1.45)
                {
                    log += string.Format("{0}: Audi average > 1.45 ({1})\n", InstrumentalStatus.GreyArea, audiaverage.ToString("0.00", CultureInfo.InvariantCulture));
                    tableA25 = 1;
                }
            }
            else
            {
                // Both thresholds for other colors are stricter than for red and neutral: NOK
                // above 1.7 and grey above 1.05.
                log += "Colorgroup other\n";
                // Chrome
                // > 1.7 NOK
                // <= 1.7 > 1.05 GA
                // <= 1.05 OK
                if (audiaverage > 1.7)
                {
                    log += string.Format("{0}: Audi average > 1.70 ({1})\n", InstrumentalStatus.NOK, audiaverage.ToString("0.00", CultureInfo.InvariantCulture));
                    return false;
                }

                if (audiaverage > 1.05)
                {
                    log += string.Format("{0}: Audi average > 1.05 ({1})\n", InstrumentalStatus.GreyArea, audiaverage.ToString("0.00", CultureInfo.InvariantCulture));
                    tableA25 = 1;
                }
            }

            // Graph 2
            if (tableA25 == 2)
            {
                // Check audi ranges
                var audi75 = audi[BYKmaciFactory.Geo75];
                if (audi75 > 1.5)
                {
                    log += string.Format("{0}: Audi 75 > 1.50 ({1})\n", InstrumentalStatus.GreyArea, audi75.ToString("0.00", CultureInfo.InvariantCulture));

                    tableA25 = 1;
                }

                var audi110 = audi[BYKmaciFactory.Geo110];
                if (audi110 > 1.5)
                {
                    log += string.Format("{0}: Audi 110 > 1.50 ({1})\n", InstrumentalStatus.GreyArea, audi110.ToString("0.00", CultureInfo.InvariantCulture));

                    tableA25 = 1;
                }
            }
            // Rule 3, check attributes
            var daDC = Math.Abs(sample.DiffuseCoarseness.Value - reference.DiffuseCoarseness.Value);
            if (daDC > 1.35)
            {
                log += string.Format("{0}: Diffuse coarseness > 1.35 ({1})\n", InstrumentalStatus.NOK, daDC.ToString("0.00", CultureInfo.InvariantCulture));

                return false;
            }
            var daC = Math.Abs(sample.Coarseness.Value - reference.Coarseness.Value);
            if (daC > 1.35)
            {
                log += string.Format("{0}: Coarseness > 1.35 ({1})\n", InstrumentalStatus.NOK, daC.ToString("0.00", CultureInfo.InvariantCulture));

                return false;
            }
            var leeG25 = Math.Abs(sample.Glints25.Value - reference.Glints25.Value);
            if (leeG25 > 1.25)
            {
                log += string.Format("{0}: Glints25 > 1.25 ({1})\n", InstrumentalStatus.NOK, leeG25.ToString("0.00", CultureInfo.InvariantCulture));

                return false;
            }
            var leeG45 = Math.Abs(sample.Glints45.Value - reference.Glints45.Value);
            if (leeG45 > 1.25)
            {
                log += string.Format("{0}: Glints45 > 1.25 ({1})\n", InstrumentalStatus.NOK, leeG45.ToString("0.00", CultureInfo.InvariantCulture));

                return false;
            }
            var leeG75 = Math.Abs(sample.Glints75.Value - reference.Glints75.Value);
            if (leeG75 > 1.25)
            {
                log += string.Format("{0}: Glints75 > 1.25 ({1})\n", InstrumentalStatus.NOK, leeG75.ToString("0.00", CultureInfo.InvariantCulture));

                return false;
            }

            // Result can't be OK in reliability 1
            if (tableA25 == 1)
            { 
                return null;
            }

            // Graph 3
            // to Lab
            var sLab = new AM6i<Lab>(s65.Lab());
            var rLab = new AM6i<Lab>(r65.Lab());

            // Calculate the direction
            var labDiff = new Compairs<Lab>(sLab.Values, rLab.Values);
            var dL = labDiff[0].Max - labDiff[0].Min;
            // Each channel's travel is tested on its own. The first one above 5.4 logs GreyArea
            // and returns null, so later channels are neither computed nor logged.
            if (dL > 5.4)
            {
                log += string.Format("{0}: dL travel > 5.40 ({1})\n", InstrumentalStatus.GreyArea, dL.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            var da = labDiff[1].Max - labDiff[1].Min;
            if (da > 5.4)
            {
                log += string.Format("{0}: da travel > 5.40 ({1})\n", InstrumentalStatus.GreyArea, da.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            var db = labDiff[2].Max - labDiff[2].Min;
            if (db > 5.4)
            {
                log += string.Format("{0}: db travel > 5.40 ({1})\n", InstrumentalStatus.GreyArea, db.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            // if we find any result NOK, we stop, becasue NOK in NOK not OK!
            var scan = new Compair<XYZ>(s65[AM6iFactory.Geo45], r65[AM6iFactory.Geo45]);
            // The F11 index is computed only when the A index passes, so the log holds at most one
            // metamerism line.
            var MIa = scan.MI(new Compair<XYZ>(sample.Geometries.XYZ(a)[AM6iFactory.Geo45], reference.Geometries.XYZ(a)[AM6iFactory.Geo45]));
            if (MIa > 1.0)
            {
                log += string.Format("{0}: Metamerism D65/A > 1.00 ({1})\n", InstrumentalStatus.GreyArea, MIa.ToString("0.00", CultureInfo.InvariantCulture));

                return null;
            }

            var MIf = scan.MI(new Compair<XYZ>(sample.Geometries.XYZ(f11)[AM6iFactory.Geo45], reference.Geometries.XYZ(f11)[AM6iFactory.Geo45]));
            if (MIf > 1.0)
            {
                log += string.Format("{0}: Metamerism D65/F11 > 1.00 ({1})\n", InstrumentalStatus.GreyArea, MIf.ToString("0.00", CultureInfo.InvariantCulture));
                return null;
            }

            // In all other cases, samples need DE < 1.0 in both FD-lights to ensure metamerisms are OK!
            return true;
        }

        /// <summary>
        /// Uses OccHelper's default powder version and unranged 10-degree D65.
        /// </summary>
        public static bool? OCCeffectPowder(this BYKmaciMeasurement sample, BYKmaciMeasurement reference)
        {
            return sample.OCCeffectPowder(reference, OccHelper.OccEffectPowderVersion, CMF.D65_10);
        }

        /// <summary>
        /// Both measurements must carry a graininess value, because the powder rule compares them
        /// directly.
        /// </summary>
        public static bool? OCCeffectPowder(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, OccEffectPowderVersion version, CMF d65)
        {
            if (sample == null)
            {
                throw new ArgumentNullException("sample");
            }
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }
            if (!sample.Graininess.HasValue)
            {
                throw new ArgumentException("Sample has no graininess", "sample");
            }
            if (!reference.Graininess.HasValue)
            {
                throw new ArgumentException("Reference has no graininess", "reference");
            }

            switch (version)
            {
                case OccEffectPowderVersion.OccEffectPowder2019V1:
                    return OCCeffectPowder2019V1(sample, reference, d65);
                default:
                    throw new NotSupportedException(string.Format("OccEffectPowderVersion {0} is not supported", version));
            }
        }

        /// <summary>
        /// Never returns null. A Wade difference above 1.0 with the Wade2008 weights fails.
        /// Otherwise the pair passes only when the graininess difference is below 1.3; for example,
        /// a reference at 5.0 and a sample at 6.2 differ by 1.2 and pass.
        /// </summary>
        private static bool? OCCeffectPowder2019V1(this BYKmaciMeasurement sample, BYKmaciMeasurement reference, CMF d65)
        {
            if (sample.Geometries.XYZ(d65).Wade(reference.Geometries.XYZ(d65), BYKmaciFactory.Wade2008) > 1.0)
            {
                return false;
            }

            return Math.Abs((double) (reference.Graininess - sample.Graininess)) < 1.3f;
        }

        /// <summary>
        /// Produces six values, one per geometry, for the sample/reference difference. Each value
        /// divides the L, C and hue parts of the LCh difference by k1, k2 and k3 and by the
        /// matching LCHweights field, then takes the Euclidean length. The k factors grow with how
        /// much the reference's L and C change between two neighbouring geometries, scaled by step
        /// L1, and with the reference's Geo45 chroma Cab. A zero weight or k factor makes the
        /// result infinity or NaN.
        /// </summary>
        public static BYKmaci<double> AUDI2000<T>(this BYKmaci<T> sample, BYKmaci<T> reference, LCHweights w) where T : Coordinate
        {
            var sampleLch = ConversionExtensions.LCh((GeometriesBase<T>) sample);
            var referenceLch = ConversionExtensions.LCh((GeometriesBase<T>) reference);

            var Cab = referenceLch[BYKmaciFactory.Geo45].C;
            double k1;
            double k2;
            double k3;

            var r1 = referenceLch[BYKmaciFactory.GeoPlus15];
            var s1 = referenceLch[BYKmaciFactory.Geo25];

            var r1m = sampleLch[BYKmaciFactory.GeoMin15] - referenceLch[BYKmaciFactory.GeoMin15];

            var L1 = 10.0;

            // 1 / 1.5 is double division, so the exponent is two thirds, not zero. With a
            // lightness change of 10 and L1 at 10, the power term is 1; at a Cab of 50, k1 = 1.2 +
            // 0.1 + 0.33 = 1.63.
            k1 = 1.2 * Math.Pow(Math.Abs(s1.L - r1.L) / L1, 1 / 1.5)
                 + 0.002 * Cab + 0.33;
            k2 = 1.2 * 1.478 * Math.Abs(s1.C - r1.C) / L1 + 0.014 * Cab + 0.27;
            k3 = 0.96 * Math.Abs(s1.C - r1.C) / L1 + 0.004 * Cab + 0.30;

            // When k2 < k3, both are set to their mean; for example, 0.4 and 0.5 both become 0.45.
            // After this step k2 is never smaller than k3.
            if (k2 < k3)
            {
                k2 = k3 = 0.5 * (k2 + k3);
            }

            // The first value grades the GeoMin15 difference, using factors taken from the
            // reference's GeoPlus15 to Geo25 change with the 1.2 and 0.96 multipliers.
            var audi1 = Math.Sqrt(Sqr(r1m.d0 / (w.l * k1)) + Sqr(r1m.d1 / (w.c * k2)) + Sqr(r1m.dHab() / (w.h * k3)));

            r1 = referenceLch[BYKmaciFactory.GeoPlus15];
            s1 = referenceLch[BYKmaciFactory.Geo25];
            // The second value grades the GeoPlus15 difference against the same pair of reference
            // geometries, with unscaled multipliers.
            var r2 = sampleLch[BYKmaciFactory.GeoPlus15] - r1;

            L1 = 10.0;

            k1 = 1.00 * Math.Pow(Math.Abs(s1.L - r1.L) / L1, 1 / 1.5)
                 + 0.002 * Cab + 0.33;
            k2 = 1.478 * Math.Abs(s1.C - r1.C) / L1 + 0.014 * Cab + 0.27;
            k3 = 0.8 * Math.Abs(s1.C - r1.C) / L1 + 0.004 * Cab + 0.30;

            if (k2 < k3)
            {
                k2 = k3 = 0.5 * (k2 + k3);
            }

            var audi2 = Math.Sqrt(Sqr(r2.d0 / (w.l * k1)) + Sqr(r2.d1 / (w.c * k2)) + Sqr(r2.dHab() / (w.h * k3)));

            s1 = referenceLch[BYKmaciFactory.Geo25];
            var s2 = referenceLch[BYKmaciFactory.Geo45];
            // The third value grades the Geo25 difference, with factors from the reference's Geo25
            // to Geo45 change over a step of 20.
            var r3 = sampleLch[BYKmaciFactory.Geo25] - s1;

            L1 = 20.0;

            k1 = 1.00 * Math.Pow(Math.Abs(s2.L - s1.L) / L1, 1 / 1.5)
                 + 0.002 * Cab + 0.33;
            k2 = 1.478 * Math.Abs(s2.C - s1.C) / L1 + 0.014 * Cab + 0.27;
            k3 = 0.8 * Math.Abs(s2.C - s1.C) / L1 + 0.004 * Cab + 0.30;

            if (k2 < k3)
            {
                k2 = k3 = 0.5 * (k2 + k3);
            }

            var audi3 = Math.Sqrt(Sqr(r3.d0 / (w.l * k1)) + Sqr(r3.d1 / (w.c * k2)) + Sqr(r3.dHab() / (w.h * k3)));

            var s4 = referenceLch[BYKmaciFactory.Geo45];
            var s5 = referenceLch[BYKmaciFactory.Geo75];


            // The fourth value grades Geo45, with factors from the reference's Geo45 to Geo75
            // change over a step of 30.
            var r4 = sampleLch[BYKmaciFactory.Geo45] - s4;

            L1 = 30.0;

            k1 = 1.00 * Math.Pow(Math.Abs(s5.L - s4.L) / L1, 1 / 1.5)
                 + 0.002 * Cab + 0.33;
            k2 = 1.478 * Math.Abs(s5.C - s4.C) / L1 + 0.014 * Cab + 0.27;
            k3 = 0.8 * Math.Abs(s5.C - s4.C) / L1 + 0.004 * Cab + 0.30;

            if (k2 < k3)
            {
                k2 = k3 = 0.5 * (k2 + k3);
            }

            var audi4 = Math.Sqrt(Sqr(r4.d0 / (w.l * k1)) + Sqr(r4.d1 / (w.c * k2)) + Sqr(r4.dHab() / (w.h * k3)));

            s4 = referenceLch[BYKmaciFactory.Geo75];
            var s23 = referenceLch[BYKmaciFactory.Geo110];
            // The fifth value grades Geo75, with factors from the reference's Geo75 to Geo110
            // change over a step of 35.
            var r5 = sampleLch[BYKmaciFactory.Geo75] - s4;

            L1 = 35.0;

            k1 = 1.00 * Math.Pow(Math.Abs(s23.L - s4.L) / L1, 1 / 1.5)
                 + 0.002 * Cab + 0.33;
            k2 = 1.478 * Math.Abs(s23.C - s4.C) / L1 + 0.014 * Cab + 0.27;
            k3 = 0.8 * Math.Abs(s23.C - s4.C) / L1 + 0.004 * Cab + 0.30;

            if (k2 < k3)
            {
                k2 = k3 = 0.5 * (k2 + k3);
            }

            var audi5 = Math.Sqrt(Sqr(r5.d0 / (w.l * k1)) + Sqr(r5.d1 / (w.c * k2)) + Sqr(r5.dHab() / (w.h * k3)));

            s4 = referenceLch[BYKmaciFactory.Geo75];
            s23 = referenceLch[BYKmaciFactory.Geo110];
            // The sixth value grades Geo110 over the same reference pair, but each slope
            // multiplier is halved, so large lightness or chroma changes there widen the tolerance
            // less.
            var r6 = sampleLch[BYKmaciFactory.Geo110] - s23;

            L1 = 35.0;

            k1 = 0.5 * Math.Pow(Math.Abs(s23.L - s4.L) / L1, 1 / 1.5)
                 + 0.002 * Cab + 0.33;
            k2 = 0.739 * Math.Abs(s23.C - s4.C) / L1 + 0.014 * Cab + 0.27;
            k3 = 0.4 * Math.Abs(s23.C - s4.C) / L1 + 0.004 * Cab + 0.30;

            if (k2 < k3)
            {
                k2 = k3 = 0.5 * (k2 + k3);
            }

            var audi6 = Math.Sqrt(Sqr(r6.d0 / (w.l * k1)) + Sqr(r6.d1 / (w.c * k2)) + Sqr(r6.dHab() / (w.h * k3)));

            // The values are passed to BYKmaciFactory.Create in the order of their computation,
            // and callers index the result with BYKmaciFactory geometry keys.
            return BYKmaciFactory.Create(audi1, audi2, audi3, audi4, audi5, audi6);
        }

        /// <summary>
        /// Converts the reflectances into the diffuse geometry set with a gloss of 0 and reads Y
        /// under CMF.C_2_old. It then applies a linear map; for example, Y = 50 gives 49.296 −
        /// 4.311 ≈ 44.99.
        /// </summary>
        public static double AirbusY(this BYKmaciMeasurement measurement)
        {
            var xyz = Conversions.ToBYKmaciDiffuse8In(new BYKmaci<R>(measurement.Geometries), 0).XYZ(CMF.C_2_old)[BYKmaciDiffuse8InFactory.Geo];
            return 0.985928051 * xyz.Y - 4.310742379;
        }

        /// <summary>
        /// Same diffuse conversion under 10-degree D65, with a different linear map; Y = 50 gives
        /// 47.738 + 0.253 ≈ 47.99.
        /// </summary>
        public static double BoeingY(this BYKmaciMeasurement measurement)
        {
            var xyz = Conversions.ToBYKmaciDiffuse8In(new BYKmaci<R>(measurement.Geometries), 0).XYZ(CMF.D65_10)[BYKmaciDiffuse8InFactory.Geo];
            return 0.954752696 * xyz.Y + 0.253287722;
        }

        /// <summary>
        /// Returns the diffuse D65 Y without any mapping.
        /// </summary>
        public static double EmbraerY(this BYKmaciMeasurement measurement)
        {
            return Conversions.ToBYKmaciDiffuse8In(new BYKmaci<R>(measurement.Geometries), 0).XYZ(CMF.D65_10)[BYKmaciDiffuse8InFactory.Geo].Y;
        }

        /// <summary>
        /// Maps graininess to coarseness with 6.6634 − 2.264·ln(g), clamped to 8 below 0.56 and to
        /// 0 above 18.9. At g = 0.56 the curve gives about 7.976, and at 18.9 it gives about 0.009,
        /// so the clamps join it with only small jumps. g = 1 gives 6.6634. A null input returns
        /// null.
        /// </summary>
        public static float? ToCoarseness(float? graininess)
        {
            if (!graininess.HasValue)
                return null;
            if (graininess.Value < 0.56f)
                return 8f;
            if (graininess.Value > 18.9f)
                return 0f;
            return (float)(Convert.ToSingle(6.6634 - 2.264 * Math.Log(graininess.Value)));
        }

        
        #region Private functions

        private static double Sqr(double a)
        {
            return a * a;
        }

        #endregion
    }
}
