using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public static class TAMExtensions
    {
        /// <summary>
        /// Version used by the two-argument OAC overload; changing it changes the result of every
        /// call that does not pass a version.
        /// </summary>
        public static readonly OacVersion LatestVersion = OacVersion.OAC2021;

        /// <summary>
        /// Optical appearance change (OAC) determines whether a sample and a reference are
        /// the same or different.
        ///
        /// The OAC algorithm uses a pretrained support vector machine (SVM) to compute whether the
        /// differences between a given sample and a reference fall into the perceptibility or 
        /// acceptability tolerance regions.
        ///
        /// For a given sample and reference, if the distance between the sample and reference exceed
        /// the tolerance specifications, then the sample is considered Different. This is similar
        /// to delta e being larger than 1 for a color measurement. The metrics forcElization/coarseness and 
        /// directional appearance are used in this process to ensure that perceptually equivalent
        /// samples are treated as the same. *Note: Make sure both sample and reference data were obtained
        /// using the exact same measurement setting
        /// </summary>
        /// <param name="sample"> Sample measurement</param>
        /// <param name="reference"> Reference measurement</param>
        /// <returns> 
        /// Returns whether the reference and sample are above the tolerance/threshold for perceptibility or acceptability respectively.
        /// (e.g., "true" if both sample and reference match, "false" if sample and reference do not match, "null" if
        /// "sample and reference are indeterminant")
        /// </returns>
        public static bool? OAC(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference)
        {
            // Delegates with LatestVersion, so null checks and fine/coarse validation are those of
            // the selected version.
            return OAC(sample, reference, LatestVersion);
        }

        /// <summary>
        /// Optical appearance change (OAC) determines whether a sample and a reference are
        /// the same or different.
        ///
        /// The OAC algorithm uses a pretrained support vector machine (SVM) to compute whether the
        /// differences between a given sample and a reference fall into the perceptibility or 
        /// acceptability tolerance regions.
        ///
        /// For a given sample and reference, if the distance between the sample and reference exceed
        /// the tolerance specifications, then the sample is considered Different. This is similar
        /// to delta e being larger than 1 for a color measurement. The metrics forcElization/coarseness and 
        /// directional appearance are used in this process to ensure that perceptually equivalent
        /// samples are treated as the same. *Note: Make sure both sample and reference data were obtained
        /// using the exact same measurement setting
        /// </summary>
        /// <param name="sample"> Sample measurement</param>
        /// <param name="reference"> Reference measurement</param>
        /// <param name="version"> OAC Version </param>
        /// <returns> 
        /// Returns whether the reference and sample are above the tolerance/threshold for perceptibility or acceptability respectively.
        /// (e.g., "true" if both sample and reference match, "false" if sample and reference do not match, "null" if
        /// "sample and reference are indeterminant")
        /// </returns>
        public static bool? OAC(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference, OacVersion version)
        {
            // Dispatch on version. OAC2019 always yields true or false; OAC2020 and OAC2020V2 also
            // never return null. Only the 2021 rules can answer null for the tolerance zone.
            switch (version)
            {
                case OacVersion.OAC2019: return OAC2019(sample, reference);
                case OacVersion.OAC2020: return OAC2020(sample, reference);
                case OacVersion.OAC2020V2: return OAC2020V2(sample, reference);
                // Fine and coarse measurements are compared on different metrics, so a mixed pair,
                // or a pair where either side is neither fine nor coarse, is rejected rather than
                // compared.
                case OacVersion.OAC2021: return reference.IsFine && sample.IsFine ? OAC2021Fine(sample, reference) :
                                       reference.IsCoarse && sample.IsCoarse ? OAC2021Coarse(sample, reference) :
                                       throw new ArgumentException("Sample and reference measurements should both be coarse or both be fine.");
                // V2 changes only the fine rule, adding a Zheight check; coarse pairs go through
                // the same OAC2021Coarse as version 2021.
                case OacVersion.OAC2021V2: return reference.IsFine && sample.IsFine ? OAC2021FineV2(sample, reference) :
                                          reference.IsCoarse && sample.IsCoarse ? OAC2021Coarse(sample, reference) :
                                          throw new ArgumentException("Sample and reference measurements should both be coarse or both be fine.");
                // Any enum value added later must get its own case here, otherwise callers get
                // NotSupportedException.
                default: throw new NotSupportedException($"OAC version {version} not supported");
            }
        }

        /// <summary>
        /// Basic measure of the size and strength of the forcElization and directionalization
        /// on a surface (OAC2019)
        /// <param name="sample">TAM for a sample of unknown delta OAC</param>
        /// <param name="reference">An OAC reference TAM to compare with</param>
        /// <returns>boolean - different OAC</returns>
        private static bool? OAC2019(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference)
        {
            if (sample == null) throw new ArgumentNullException("sample", "No sample");
            if (reference == null) throw new ArgumentNullException("reference", "No reference");

            // Nullable metrics are checked before use so a missing value fails with a named
            // ArgumentException instead of InvalidOperationException from .Value.
            double? ar = reference.MeanPeakDistance;
            double? br = reference.MeanLocalAmplitude;
            double? ap = sample.MeanPeakDistance;
            double? bp = sample.MeanLocalAmplitude;

            if (!ar.HasValue) throw new ArgumentException("Reference has no mean peak distance", "reference");
            if (!br.HasValue) throw new ArgumentException("Reference has no mean local amplitude", "reference");
            if (!ap.HasValue) throw new ArgumentException("Sample has no mean peak distance", "sample");
            if (!bp.HasValue) throw new ArgumentException("Sample has no mean local amplitude", "sample");

            // Standardisation constants for the absolute differences; they must stay paired with
            // the support vectors in A, which are in the same standardised units.
            double mu_x1 = 6.1967995151804750;
            double sigma_x1 = 7.2764431623147310;

            double mu_x2 = 2.7626651363786670;
            double sigma_x2 = 3.1828787826064655;

            // Preprocessing X data
            double Xs1 = (Math.Abs(Convert.ToDouble(ar.Value) - ap.Value) - mu_x1) / sigma_x1;
            // Each feature is the absolute difference, shifted by its mean and divided by its
            // spread. For example a peak distance difference of 13.47 gives (13.47 - 6.20) / 7.28,
            // about 1.0.
            double Xs2 = (Math.Abs(Convert.ToDouble(br.Value) - bp.Value) - mu_x2) / sigma_x2;
            // 36 support vectors of two standardised coordinates each; row i pairs with ds[i], so
            // both arrays must keep the same order and length 36.
            double[,] A =
            {
                {1.64396017, 0.00869275}, {1.98654217, 0.17719449}, {0.14346324, -0.45296274}, {-0.52683629, -0.85425405}, {2.2941023, 3.06956779}, {0.5941878, 0.9654767}, {1.69506214, 0.72932279}, {-0.61077426, -0.18635988}, {-0.64712046, -0.32941609}, {-0.79416463, 1.25462132}, {-0.58205684, 1.15227928}, {-0.21510714, 0.88230417}, {-0.09620471, 1.03192453}, {-0.6777244, -0.25607769}, {3.58151298, 0.53993562}, {0.98015931, 3.11073452}, {-0.25864094, 1.17698677}, {-0.0755103, 3.11547519}, {0.58681085, -0.46603266}, {1.56552903, -0.67567696}, {-0.77241638, -0.85887245}, {0.6221328, -0.39598427}, {0.788225, -0.47004124}, {1.07217646, -0.63999488}, {0.6850296, -0.65902604}, {0.6933932, -0.04406707}, {-0.48822284, 0.25064489}, {-0.83816732, -0.82226287}, {-0.51917042, 0.1313749}, {-0.34659263, 0.17450785}, {-0.73465035, -0.86613585}, {-0.51519457, 0.40633876}, {-0.7564727, 0.3047367}, {0.74690498, 1.29643615}, {-0.20579031, 0.41274788}, {1.64842161, 0.29915628}
            };

            // Per-vector weights, bounded to the range -1 to 1; their sign sets which side of the
            // boundary a vector pulls toward.
            double[] ds = { -1.00000000, -0.15744722, -1.00000000, -1.00000000, -0.36065323, -1.00000000, -0.93339241, -1.000000, -1.00000000, -0.27513534, -1.000000, -1.00000000, -1.00000000, -1.00000000, -0.26981124, -0.19785829, -0.17334384, -0.08939511, -1.00000000, -1.00000000, 1.00000000, 0.06270648, 1.00000000, 1.00000000, 1.00000000, 1.00000000, 1.00000000, 1.00000000, 0.6078476, 1.00000000, 0.78648259, 1.00000000, 1.00000000, 1.00000000, 1.00000000, 1.00000000 };

            double intercept = -0.5300021454944598;

            // The loop bound 36 is hard-coded and must match the row count of A and the length of
            // ds.
            double[] expo = new double[36];

            double s2 = 0;
            double gamma = 0.333333333333333333;

            for (int i = 0; i < 36; i++)
            {
                // Squared Euclidean distance in standardised space feeds an RBF kernel exp(-gamma
                // * d). With gamma = 1/3, a point at distance 1.5 from a vector (d = 2.25) gets
                // weight exp(-0.75), about 0.47.
                double distance = Math.Pow(Xs1 - A[i, 0], 2) + Math.Pow(Xs2 - A[i, 1], 2);
                expo[i] = Math.Exp(-gamma * distance);
                s2 += ds[i] * expo[i];
            }

            double total = s2 + intercept;

            // Decision value of zero counts as true, so a point exactly on the boundary is
            // reported as a match.
            return total >= 0;
        }

        /// <summary>
        /// Simple acceptability criteria for differences in deltaDA and forcEmax (OAC2020)
        /// <param name="sample">TAM of the sample</param>
        /// <param name="reference">TAM of the reference</param>
        /// <returns>boolean - different OAC</returns>
        private static bool? OAC2020(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference)
        {
            if (sample == null) throw new ArgumentNullException("sample", "No sample");
            if (reference == null) throw new ArgumentNullException("reference", "No reference");

            double? referencePeakDistance = reference.MeanPeakDistance;
            double? referenceAmplitude = reference.MeanLocalAmplitude;
            double? samplePeakDistance = sample.MeanPeakDistance;
            double? sampleAmplitude = sample.MeanLocalAmplitude;

            if (!referencePeakDistance.HasValue) throw new ArgumentException("Reference has no mean peak distance", "reference");
            if (!referenceAmplitude.HasValue) throw new ArgumentException("Reference has no mean local amplitude", "reference");
            if (!samplePeakDistance.HasValue) throw new ArgumentException("Sample has no mean peak distance", "sample");
            if (!sampleAmplitude.HasValue) throw new ArgumentException("Sample has no mean local amplitude", "sample");

            // Hard cut-offs with >=: an amplitude difference of exactly 2.0 already returns false.
            // Either test failing is enough to return false.
            if (Math.Abs(sampleAmplitude.Value - referenceAmplitude.Value) >= 2.0)
                return false;

            if (Math.Abs(samplePeakDistance.Value - referencePeakDistance.Value) >= 2.5)
                return false;

            return true;
        }

        /// <summary>
        /// Simple acceptability criteria for differences in deltaDA and forcEmax (OAC2020V2)
        /// <param name="sample">TAM of the sample</param>
        /// <param name="reference">TAM of the reference</param>
        /// <returns>boolean - different OAC</returns>
        private static bool? OAC2020V2(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference)
        {
            if (sample == null) throw new ArgumentNullException("sample", "No sample");
            if (reference == null) throw new ArgumentNullException("reference", "No reference");

            double? referencePeakDistance = reference.MeanPeakDistance;
            double? referenceAmplitude = reference.MeanLocalAmplitude;
            double? samplePeakDistance = sample.MeanPeakDistance;
            double? sampleAmplitude = sample.MeanLocalAmplitude;

            if (!referencePeakDistance.HasValue) throw new ArgumentException("Reference has no mean peak distance", "reference");
            if (!referenceAmplitude.HasValue) throw new ArgumentException("Reference has no mean local amplitude", "reference");
            if (!samplePeakDistance.HasValue) throw new ArgumentException("Sample has no mean peak distance", "sample");
            if (!sampleAmplitude.HasValue) throw new ArgumentException("Sample has no mean local amplitude", "sample");

            // Same rule as OAC2020 but with the wider thresholds that equal the upper limits used
            // by OAC2021Fine, so V2 matches wherever 2021 would not return false.
            if (Math.Abs(sampleAmplitude.Value - referenceAmplitude.Value) >= 9.1284227037)
                return false;

            if (Math.Abs(samplePeakDistance.Value - referencePeakDistance.Value) >= 24.387907425)
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether the sample is perceptibly or acceptably different from
        /// the reference based on the direction appearance and forcElization metrics.
        /// <para>This method is to be used with fine TAMs</para>
        /// </summary>
        /// <param name="sample"> Sample measurement</param>
        /// <param name="reference"> Reference measurement</param>
        /// <returns> Returns whether the reference and sample are above the tolerance/threshold for perceptibility or acceptability respectively.
        /// (e.g., "true" if both sample and reference match, "false" if sample and reference do not match, "null" if
        /// "sample and reference are indeterminant")
        /// <para>This on is based on a bivariate normal CDF with the interval for a transition zone</para>
        /// <para>Used in 2021 version 1 code base</para>
        /// </returns>
        private static bool? OAC2021Fine(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference)
        {
            // Each Limit holds the match bound and the tolerance bound. Below both lower bounds is
            // a match; below both upper bounds is the null zone; anything else is different.
            Limit limit1 = new Limit(4.3541045309, 9.1284227037);
            Limit limit2 = new Limit(17.111464263, 24.387907425);

            // Despite the variable names, the first difference is of local amplitude, checked
            // against limit1, and the second is of peak distance, checked against limit2.
            double meanpeakdist = Math.Abs(sample.MeanLocalAmplitude.Value - reference.MeanLocalAmplitude.Value);
            double meanlocaldist = Math.Abs(sample.MeanPeakDistance.Value - reference.MeanPeakDistance.Value);

            // check if both deltaDA and forcEmax are below the acceptability thresholds
            if (meanpeakdist < limit1.Lower && meanlocaldist < limit2.Lower)
                return true;

            // check if deltaDA and forcEmax are in the tolerance region, visible, but non objectionable
            if (meanpeakdist < limit1.Upper && meanlocaldist < limit2.Upper)
                return null;

            // deltaDA or forcEmax is above the tolerance/perceptibility thresholds
            return false;
        }

        /// <summary>
        /// Determines whether the sample is perceptibly or acceptably different from
        /// the reference based on the direction appearance and forcElization metrics.
        /// <para>This method is to be used with fine TAMs</para>
        /// </summary>
        /// <param name="sample"> Sample measurement</param>
        /// <param name="reference"> Reference measurement</param>
        /// <returns> Returns whether the reference and sample are above the tolerance/threshold for perceptibility or acceptability respectively.
        /// (e.g., "true" if both sample and reference match, "false" if sample and reference do not match, "null" if
        /// "sample and reference are indeterminant")
        /// <para>This on is based on a bivariate normal CDF with the interval for a transition zone</para>
        /// <para>includes checking against zheight</para>
        /// <para>Used in 2021 version 2 code base</para>
        /// </returns>
        private static bool? OAC2021FineV2(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference)
        {
            Limit limit1 = new Limit(4.3541045309, 9.1284227037);
            Limit limit2 = new Limit(17.111464263, 24.387907425);
            // Only the upper bound of 15 is used, so the Zheight difference affects only the null
            // zone. A Zheight gap of 15 or more moves a pair that would be null to false.
            Limit limit3 = new Limit(0,15);

            double meanpeakdist = Math.Abs(sample.MeanLocalAmplitude.Value - reference.MeanLocalAmplitude.Value);
            double meanlocaldist = Math.Abs(sample.MeanPeakDistance.Value - reference.MeanPeakDistance.Value);

            // The match test runs before Zheight is read, so a clear match never needs Zheight
            // data; only pairs outside the match region require it.
            if (meanpeakdist < limit1.Lower && meanlocaldist < limit2.Lower)
                return true;

            if (!sample.Zheight.HasValue)
                throw new ArgumentException("Sample does not contain Zheight data", "sample");
            if (!reference.Zheight.HasValue)
                throw new ArgumentException("Reference does not contain Zheight data", "reference");
            // As an example, Zheights of 40 and 52 give dZheight 12, which is under 15, so the
            // pair stays in the null zone if the other two metrics allow it.
            double dZheight = Math.Abs(sample.Zheight.Value - reference.Zheight.Value);


            if(meanpeakdist < limit1.Upper && meanlocaldist < limit2.Upper && dZheight < limit3.Upper) 
                return null;

            return false;
        }

        /// <summary>
        /// Determines whether the sample is perceptibly or acceptably different from
        /// the reference based on the direction appearance and forcElization metrics.
        /// <para>This method is to be used with coarse TAMs</para>
        /// </summary>
        /// <param name="sample"> Sample measurement</param>
        /// <param name="reference"> Reference measurement</param>
        /// <returns>
        /// Returns whether the reference and sample are above the tolerance/threshold for perceptibility or acceptability respectively.
        /// (e.g., "true" if both sample and reference match, "false" if sample and reference do not match, "null" if
        /// "sample and reference are indeterminant")
        /// <para>This on is based on a bivariate normal CDF with the interval for a transition zone</para>
        /// <para>Used in version 1 and 2 code base</para>
        /// </returns>
        private static bool? OAC2021Coarse(this TotalAppearanceMeasurement sample, TotalAppearanceMeasurement reference)
        {
            // Coarse limits apply to cell amplitude, checked against limit1, and cell size,
            // checked against limit2. The variable names below are reused from the fine rule and
            // do not describe these metrics.
            Limit limit1 = new Limit(21.74285714, 43.70072961);
            Limit limit2 = new Limit(0.82571429, 1.55883106);

            double meanpeakdist = Math.Abs(sample.MeanCellAmplitude.Value - reference.MeanCellAmplitude.Value);
            double meanlocaldist = Math.Abs(sample.MeanCellSize.Value - reference.MeanCellSize.Value);

            if (meanpeakdist < limit1.Lower && meanlocaldist < limit2.Lower)
                return true;

            if (meanpeakdist < limit1.Upper && meanlocaldist < limit2.Upper)
                return null;

            return false;
        }
    }
}
