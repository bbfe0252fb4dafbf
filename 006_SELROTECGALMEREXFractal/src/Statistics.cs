/*
 * Computes descriptive statistics over sequences of doubles: the count, extremes, arithmetic mean,
 * the running mean of reciprocals, and the central sums m2, m3 and m4. Variance, skewness,
 * kurtosis and similar values are derived from these fields whenever they are read. An instance is
 * filled by one two-pass sweep through GetMoments, grown one value at a time by Add(double), or
 * merged from two instances by combine, and each of these routes writes the same set of fields.
 * Static helpers compute other means, medians and percentiles (using quickSelect on a copied
 * list), histograms and a table lookup that feeds the 95 confidence bounds. The nested Regression
 * class gathers running means from paired lists in one pass and derives covariance and
 * least-squares and Deming slopes from them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal
{
    public class Statistics
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int n;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double min, max, mean, hmean, m2, m3, m4;

        /// <summary>
        /// Infinite extremes let the first comparison replace them. The moment sums stay NaN until
        /// the first Add(double), which resets them to zero.
        /// </summary>
        public Statistics()
        {
            n = 0;
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            mean = hmean = 0;
            m2 = m3 = m4 = double.NaN;
        }

        public Statistics(Statistics A, Statistics B)
        {
            // If either side is empty, the other is copied as it is. combine therefore only runs
            // when both counts are positive, so it never divides by a zero total and never mixes
            // in the NaN sums of an empty instance. When both are empty, B is copied.
            var h = A.n == 0 ? B : B.n == 0 ? A : null;
            if (h == null)
            {
                // The out parameters are this instance's own fields, so the merged result is
                // written straight into it.
                combine(A, B, out min, out max, out n, out mean, out hmean, out m2, out m3, out m4);
            }
            else
            {
                min = h.min;
                max = h.max;
                n = h.n;
                mean = h.mean;
                hmean = h.hmean;
                m2 = h.m2;
                m3 = h.m3;
                m4 = h.m4;
            }
        }

        public Statistics(IEnumerable<double> values)
        {
            // Asking for 5 moments yields m[0..4]; only indices 2 to 4 are kept, and the other
            // fields come back through the out parameters. The sequence is enumerated twice.
            var m = GetMoments(values, 5, out mean, out hmean, out min, out max, out n);
            m2 = m[2];
            m3 = m[3];
            m4 = m[4];
        }

        /// <summary>
        /// Merges two non-empty summaries with pairwise update formulas. Example: A = {1,3} (n 2,
        /// mean 2, m2 2) and B = {5} (n 1, mean 5, m2 0) give delta 3, a = 2/3, b = 1/3, mean = 2 +
        /// 3·1/3 = 3 and m2 = 2 + 0 + 9·(2/3)·1 = 8. This matches the direct sum of squared
        /// deviations of {1,3,5}, which is 4 + 0 + 4. hmean is the count-weighted average of both
        /// sides.
        /// </summary>
        private static void combine(Statistics A, Statistics B, out double min, out double max, out int n, out double mean, out double hmean, out double m2, out double m3, out double m4)
        {
            min = Math.Min(A.min, B.min);
            max = Math.Max(A.max, B.max);
            var delta = B.mean - A.mean;
            var _n = A.n + B.n;
            // a and b are the shares of the total count from each side and add up to 1, so a·B.n
            // equals A.n·B.n/_n.
            var a = 1.0 * A.n / _n;
            var b = 1.0 * B.n / _n;
            mean = A.mean + delta * b;
            hmean = (A.n * A.hmean + B.n * B.hmean) / _n;
            var delta2 = delta * delta;
            var aa = a * b;
            var aaa = a * a;
            var bbb = b * b;
            var mm2 = A.m2 + B.m2 + delta2 * a * B.n;
            // For the example above: 27·(2/9)·(2-1) + 3·3·(2/3·0 - 1/3·2) = 6 - 6 = 0, which
            // matches the zero third sum of the symmetric set {1,3,5}.
            var mm3 = A.m3 + B.m3 + delta2 * delta * aa * (A.n - B.n) + 3 * delta * (a * B.m2 - b * A.m2);
            var mm4 = A.m4 + B.m4 + delta2 * delta2 * a * B.n * (aaa - aa + bbb) + 6 * delta2 * (aaa * B.m2 + bbb * A.m2) + 4 * delta * (a * B.m3 - b * A.m3);

            // The moment sums and the count are held in locals and written only at the end.
            // Add(params) passes this instance as B while also targeting its fields, and the
            // formulas above still read B.m2, B.m3 and B.n. min, max, mean and hmean are written
            // earlier, but only after their own inputs have been read.
            m4 = mm4;
            m3 = mm3;
            m2 = mm2;
            n = _n;
        }

        /// <summary>
        /// Run a raw estimation of moments in 2 passes.
        /// </summary>
        public static double[] GetMoments(IEnumerable<double> values, int count, out double mean, out double hmean, out double min, out double max, out int n)
        {
            // Computes in two passes. The first pass builds running means of v and 1/v and tracks
            // the extremes. The second sums powers of each value's deviation from that final mean.
            // Example {2,4}: mean 3, deviations -1 and 1, giving m[2] = 2, m[3] = 0 and m[4] = 2.
            // m[0] and m[1] are fixed at 1 and 0.
            if (values == null)
                throw new ArgumentNullException("values");
            // At least two slots are needed because m[0] and m[1] are written unconditionally;
            // both callers ask for 5.
            if (count < 2)
                throw new ArgumentOutOfRangeException("count", count, "Count of moments must exceed one.");

            mean = 0;
            hmean = 0;
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;

            n = 0;
            foreach (var v in values)
            {
                var hmean_ = hmean;
                var hmean_delta = 1.0 / v - hmean_;
                // The count is incremented before dividing, so the first value divides by 1 and
                // simply replaces the initial zero.
                hmean = hmean_ + hmean_delta / (++n);
                mean = mean + (v - mean) / n;
                if (min > v)
                    min = v;
                if (max < v)
                    max = v;
            }

            // For an empty sequence the result keeps n at 0, infinite extremes and zero sums.
            var m = new double[count];
            m[0] = 1.0;
            m[1] = 0.0;
            foreach (var v in values)
            {
                var d = v - mean;
                var dN = d;
                // dN is multiplied by d on each pass, so slot i receives d to the power i: d² at
                // index 2, d³ at index 3, and so on.
                for (var i = 2; i < m.Length; i++)
                    m[i] += dN = dN * d;
            }

            return m;
        }

        /// <summary>
        /// Continue calculation with new data requires O(n) time!
        /// </summary>
        /// <param name="values"></param>
        public void Add(params double[] values)
        {
            // There are three routes. An empty instance runs the full two-pass sweep. Fewer than
            // 10 new values are streamed one by one through Add(double). Larger batches are
            // summarised separately and merged with combine, with this instance as the second
            // operand.
            if (Count == 0)
            {
                var m = GetMoments(values, 5, out mean, out hmean, out min, out max, out n);
                m2 = m[2];
                m3 = m[3];
                m4 = m[4];
            }
            else if (values.Length < 10)
            {
                foreach (var v in values)
                    Add(v);
            }
            else
                combine(new Statistics(values), this, out min, out max, out n, out mean, out hmean, out m2, out m3, out m4);
        }

        /// <summary>
        /// Continue calculation with new data requires O(1) time!
        /// </summary>
        /// <param name="value"></param>
        public void Add(double value)
        {
            // Streaming update from the previous mean and sums. Example: the state of {1,3} (n 2,
            // mean 2, m2 2, m3 0) plus 5 gives n 3, d 3, dN 1 and mean 3. m2 grows by 9 - 3 = 6 to
            // reach 8. m3 grows by 27 + 6 - 27 - 6 = 0. Both match the direct sums for {1,3,5}.
            if (n > 0)
            {
                // Increment
                if (min > value)
                    min = value;
                if (max < value)
                    max = value;
                var hmean_ = hmean;
                // The count is raised here, so the mean update below already divides by the new n.
                hmean = hmean_ + (1.0 / value - hmean_) / (++n);
                // Welford's update with higher moments
                double d, dN, dN2, dN3;
                // d is measured from the old mean, and dN is that distance divided by the new
                // count.
                mean += dN = (d = value - mean) / n;
                dN2 = d * d;
                dN3 = d * dN2;
                var dNN = dN * dN;
                // m4 is updated first, then m3, then m2, because each update reads the older
                // values of the lower sums.
                m4 += dN2 * dN2 - d * 3 * dN * dNN + 6 * dN2 * dNN + 6 * dNN * m2 - 4 * dN3 * dN - 4 * dN * m3;
                m3 += dN3 + 2 * d * dNN - 3 * dN * dN2 - 3 * dN * m2;
                m2 += dN2 - d * dN;
            }
            else
            {
                // Init
                n = 1;
                // Zero replaces the NaN placeholders from the default constructor, so later
                // increments have a number to add to.
                m2 = m3 = m4 = 0.0;
                min = max = mean = value;
                // The reciprocal is stored because hmean tracks the mean of 1/v. A value of 0
                // gives an infinite reciprocal.
                hmean = 1.0 / value;
            }
        }

        public int Count
        {
            get
            {
                return n;
            }
        }

        public double Min
        {
            get
            {
                return min;
            }
        }

        public double Max
        {
            get
            {
                return max;
            }
        }

        public double Range
        {
            get
            {
                return max - min;
            }
        }

        public double MidRange
        {
            get
            {
                // Midpoint of the extremes; for example, min 2 and max 6 give 4.
                return (min + (max - min) / 2);
            }
        }

        public double Mean
        {
            get
            {
                return mean;
            }
        }

        public double MeanHarmonic()
        {
            // Example {1,4}: hmean = (1 + 0.25)/2 = 0.625, which gives 1.6.
            return 1 / this.hmean;
        }

        public double Sum
        {
            get
            {
                // Rebuilt from the mean rather than accumulated, so {1,3,5} gives 3·3 = 9.
                return n * mean;
            }
        }

        public double StDev
        {
            get
            {
                return Math.Sqrt(Variance);
            }
        }

        public double StDevP
        {
            get
            {
                return Math.Sqrt(VarianceP);
            }
        }

        public double Variance
        {
            get
            {
                // Sample form with n-1 in the divisor: {1,3,5} gives 8/2 = 4. One value gives 0
                // and none gives NaN. VarianceP divides by n instead, giving 8/3.
                if (n > 1)
                    return this.m2 / (this.n - 1);
                return n == 1 ? 0 : double.NaN;
            }
        }

        public double VarianceP
        {
            get
            {
                if (n > 1)
                    return m2 / (n);
                return n == 1 ? 0 : double.NaN;
            }
        }

        public double Skewness
        {
            get
            {
                var ee = n / (n - 2.0);
                // Scales SkewnessP by the square root of ee² - ee/(n-2), where ee = n/(n-2). For n
                // = 3, ee is 3 and the factor is sqrt(9 - 3) = sqrt(6).
                return Math.Sqrt((ee) * ee - (ee) / (n - 2)) * SkewnessP;
            }
        }

        public double SkewnessP
        {
            get
            {
                // This is the third central sum divided by n·(m2/n)^1.5. It is 0 for a symmetric
                // set such as {1,3,5}, and 0/0 gives NaN when every value is equal.
                return m3 / (n * Math.Pow(m2 / n, 3d / 2d));
            }
        }

        public double Kurtosis
        {
            get
            {
                var iN = 1d / (n - 2);
                var iN3 = 1d / (n - 3);
                // Combines the ratio n·m4/m2² with the factors 1/(n-2) and 1/(n-3), so it needs at
                // least four values to avoid dividing by zero.
                return ((-3 + 6 * n - n * m4 / (m2 * m2)) * iN * iN3) - 3 * (n * iN) * (n * iN3) + (n * iN) * (n * iN3) * n * m4 / (m2 * m2);
            }
        }

        public double KurtosisP
        {
            get
            {
                // Example {1,3,5}: m4 = 16 + 0 + 16 = 32, and 32·3/64 = 1.5.
                return m4 * n / (m2 * m2);
            }
        }

        public double SS
        {
            get
            {
                // The sum of squared raw values is recovered as m2 + n·mean². For {1,3,5} this is
                // 8 + 27 = 35, which equals 1 + 9 + 25. MS and RMS divide this by n.
                return m2 + (mean * mean) * n;
            }
        }

        public double MS
        {
            get
            {
                // Mean squared
                return SS / n;
            }
        }

        public double RMS
        {
            get
            {
                // Root mean squared
                return Math.Sqrt(SS / n);
            }
        }

        public double[] Moments
        {
            get
            {
                // Same layout as the GetMoments array, but each sum is divided by n, so the
                // entries are per-value moments.
                return new double[] { 1.0, 0.0, m2 / n, m3 / n,  m4 / n };
            }
        }

        /// <summary>
        /// Averages log|v| with a running mean and flips the sign once for each negative value.
        /// {2,8} gives exp((ln 2 + ln 8)/2) = 4, and {-2,8} gives -4. A zero makes the log mean
        /// negative infinity and the result 0. An empty sequence leaves the mean at 0 and returns
        /// 1.
        /// </summary>
        public static double MeanGeometric(IEnumerable<double> values)
        {
            double mean = 0.0;
            int i = 0;
            var sign = 1;
            foreach (var v in values)
            {
                if (v < 0)
                {
                    sign = -sign;
                    mean += (Math.Log(-v) - mean) / (++i);
                }
                else
                    mean += (Math.Log(v) - mean) / (++i);
            }
            return sign * Math.Exp(mean);
        }

        /// <summary>
        /// Weighted form where Key is the value and Value its weight, and tj is the running total
        /// weight. Example {(2,1),(8,3)}: ln 2 first, then ln 2 + 3·(ln 8 - ln 2)/4 = 2.5·ln 2, so
        /// the result is about 5.66.
        /// </summary>
        public static double MeanGeometric(IEnumerable<KeyValuePair<double, double>> values)
        {
            double mean = 0.0;
            double tj = 0.0;
            var sign = 1;
            foreach (var t in values)
            {
                tj += t.Value;
                if (t.Key < 0)
                {
                    sign = -sign;
                    mean += t.Value * (Math.Log(-t.Key) - mean) / tj;
                }
                else
                    mean += t.Value * (Math.Log(t.Key) - mean) / tj;
            }
            return sign * Math.Exp(mean);
        }

        /// <summary>
        /// Running mean of reciprocals, then its inverse: {1,4} gives 1/0.625 = 1.6. An empty
        /// sequence leaves 0, and 1/0 is positive infinity.
        /// </summary>
        public static double MeanHarmonic(IEnumerable<double> values)
        {
            double mean = 0.0;
            int i = 0;
            foreach (var v in values)
                mean += (1 / v - mean) / (++i);
            return 1 / mean;
        }

        /// <summary>
        /// Weighted running mean of 1/Key using Value as the weight, updated the same way as the
        /// weighted geometric mean.
        /// </summary>
        public static double MeanHarmonic(IEnumerable<KeyValuePair<double, double>> values)
        {
            double mean = 0.0;
            double tj = 0.0;
            foreach (var t in values)
            {
                tj += t.Value;
                mean += t.Value * (1 / t.Key - mean) / tj;
            }
            // The check comes after the loop, so an empty sequence or a zero total weight raises
            // the exception instead of returning.
            if (tj == 0)
                throw new ArgumentException("There should be more than zero values.");
            return 1 / mean;
        }

        /// <summary>
        /// Running means of v and v² are kept side by side, and their ratio is returned: {1,3}
        /// gives 5/2 = 2.5.
        /// </summary>
        public static double MeanContraHarmonic(IEnumerable<double> values)
        {
            var i = 0;
            var mean = 0.0;
            var meanS = 0.0;
            foreach (var v in values)
            {
                i++;
                mean += (v - mean) / i;
                meanS += (v * v - meanS) / i;
            }
            return meanS / mean;
        }

        /// <summary>
        /// Mean of 2 values, always convergent.
        /// </summary>
        public static double MeanGeometricHarmonic(double a, double b)
        {
            // Replaces the pair by its geometric and harmonic means until a stops changing under
            // exact comparison. Example 1 and 4: 2 and 1.6, then about 1.789 and 1.778, settling
            // near 1.78.
            while (true)
            {
                double ai = Math.Sqrt(a * b);
                double bi = 2 * a * b / (a + b);
                if (a == ai)
                    return a;
                else
                {
                    a = ai;
                    b = bi;
                }
            }
        }

        /// <summary>
        /// Should always be convergent.
        /// </summary>
        public static double MeanArithmaticHarmonic(double a, double b)
        {
            // Returns the geometric mean of the two arguments directly, with no iteration: 1 and 4
            // give 2.
            return Math.Sqrt(a * b);
        }

        /// <summary>
        /// Mean of 2 values, always convergent.
        /// </summary>
        public static double MeanArithmaticGeometric(double a, double b)
        {
            // Replaces the pair by its arithmetic and geometric means until a repeats exactly.
            // Example 1 and 4: 2.5 and 2, then 2.25 and 2.236, then about 2.2430 for both.
            while (true)
            {
                double ai = (a + b) / 2.0;
                double bi = Math.Sqrt(a * b);
                if (a == ai)
                    return a;
                else
                {
                    a = ai;
                    b = bi;
                }
            }
        }

        /// <summary>
        /// Works on a copy, so the caller's sequence is never reordered. Up to three values are
        /// handled directly. With two values, lower and upper are the smaller and larger, and the
        /// median is their average.
        /// </summary>
        public static void Medians(IEnumerable<double> values, out double median, out double medianLower, out double medianUpper)
        {
            var data = new List<double>(values);
            if (data.Count == 0)
            {
                median = medianLower = medianUpper = double.NaN;
                return;
            }
            else if (data.Count == 1)
            {
                median = medianLower = medianUpper = data[0];
                return;
            }
            else if (data.Count == 2)
            {
                median = medianLower = Math.Min(data[0], data[1]);
                medianUpper = Math.Max(data[0], data[1]);
                median = (median + medianUpper) / 2;
                return;
            }
            else if (data.Count == 3)
            {
                // Nested comparisons pick the middle of three values without sorting; each
                // branch's inline comment gives the index order it assumes.
                var v = data[0] < data[1] ? (data[1] < data[2] ? /*0 1 2*/data[1] : data[2] < data[0] ? /*2 0 1*/data[0] : /*0 2 1*/data[2]) :
                    (data[2] < data[0] ? (data[2] < data[1] ? /*2 1 0*/data[1] : /*1 2 0*/data[2]) : /*1 0 2*/data[0]);
                median = medianLower = medianUpper = v;
                return;
            }

            // Half the count: 5 values give index 2, the middle, and 4 values give index 2, the
            // upper of the two middle positions.
            int i = data.Count >> 1;
            quickSelect(data, 0, data.Count - 1, i);
            medianUpper = data[i];
            if (data.Count % 2 == 0)
            {
                medianLower = data[i - 1];
                // The entries before i are not sorted after quickSelect, so they are scanned for
                // the largest. Example {4,1,3,2}: 3 lands at index 2, the front holds 1 and 2, the
                // lower median is 2, and the median is 2.5.
                for (var j = 0; j < i; j++)
                    if (medianLower < data[j])
                        medianLower = data[j];
                median = (medianLower + medianUpper) / 2;
            }
            else
                median = medianLower = medianUpper;
        }

        /// <summary>
        /// Uses linear interpolation between neighbouring order statistics of a copy of the data.
        /// Zero and one value are handled directly, and two values return the minimum below 50 and
        /// the maximum otherwise.
        /// </summary>
        public static double Percentile(IEnumerable<double> values, double percentile)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            if (0 > percentile || percentile > 100)
                throw new ArgumentOutOfRangeException("percentile", percentile, "Percentile must be within [0-100].");
            var data = new List<double>(values);
            if (data.Count == 0)
                return double.NaN;
            else if (data.Count == 1)
                return data[0];
            else if (data.Count == 2)
                return percentile < 50 ? Math.Min(data[0], data[1]) : Math.Max(data[0], data[1]);

            percentile /= 100;
            // The fractional position splits into an integer rank j and a weight. For 5 values at
            // percentile 30, the position is 4·0.3 = 1.2, so j = 1 and the weight is 0.2.
            var index = (data.Count - 1) * percentile;
            var j = (int)index;
            index -= j;
            // The rank j+1 is placed first, capped at the last index so that percentile 100
            // selects the maximum.
            quickSelect(data, 0, data.Count - 1, Math.Min(j + 1, data.Count - 1));
            {
                if (j == data.Count - 1)
                    return data[j];
                var max2 = data[j + 1];
                var max1 = data[j];
                // max1 starts at data[j], and the loop takes the largest of the entries up to j.
                // Sorted {10,20,30,40,50} at 30 gives 0.8·20 + 0.2·30 = 22.
                for (var i = 0; i < j; i++)
                    if (max1 < data[i])
                        max1 = data[i];
                return (1 - index) * max1 + index * max2;
            }
        }

        // places the k-th smallest element in list at index k
        private static void quickSelect(List<double> v, int lower, int upper, int k)
        {
            // The middle element is the pivot. After each partition the search range shrinks to
            // the side that holds index k, and the method returns once the pivot lands exactly on
            // k.
            while (true)
            {
                var mid = (lower + upper) >> 1;
                double val = v[mid];
                int i = lower - 1;
                int j = upper;

                // The pivot slot is overwritten by the last element, and the pivot value is kept
                // in val until it is written back below.
                v[mid] = v[upper];

                // search for a pair to swap
                for (; ; )
                {
                    // find element from left end that is to the right of the pivot
                    while ((++i) < j && v[i] < val) ;
                    // find element from right end that is to the left of the pivot
                    while (i < (--j) && v[j] > val) ;
                    if (i >= j)
                        break;
                    double tt = v[j];
                    v[j] = v[i];
                    v[i] = tt;
                }

                // The element at the meeting point moves to the end, and the pivot takes its
                // place, which puts its final rank at i.
                v[upper] = v[i];
                v[i] = val;

                // the pivot has now been placed at index i
                switch (k.CompareTo(i))
                {
                    case -1: // if the kth largest element is smaller than the pivot, continue searching within lower half
                        upper = --i;
                        break;
                    case 0: // if it is equal to the pivot then stop searching
                        return;
                    default: // if the kth largest element is larger than the pivot, continue searching within upper half
                        lower = ++i;
                        break;
                }
            }
        }

        /// <summary>
        /// Creates a Histogram with smart bins.
        /// </summary>
        public static KeyValuePair<double, int>[] Histogram(IEnumerable<double> values)
        {
            // The summary supplies the extremes, count and standard deviation used to pick the bin
            // count. A range of zero returns a single bin holding every value.
            var s = new Statistics(values);

            // Do we have a single valued input?
            if (s.max - s.min == 0.0)
                return new[] { new KeyValuePair<double, int>(s.min, s.n) };

            // Calculate bins
            var data = new List<double>(values);
            data.Sort();
            var bins = binsAutomatic(data, s);

            // Calculate the exponent of the bins
            var o = Faster.Pow(10f, (uint)Math.Ceiling(Math.Log10(bins)));

            // Bins with an offset
            var min = (Math.Floor(s.min * o)) / o;
            // Bounds are floored and ceiled at the scale o, which comes from Faster.Pow with base
            // 10 and the ceiling of log10(bins) as exponent. The bins therefore start and end on
            // rounded edges.
            var max = (Math.Ceiling(s.max * o)) / o;
            // One more slot than bins is allocated. Values are clamped to index bins-1, so the
            // last slot only carries a key and keeps a zero count.
            var histogram = new int[bins + 1];
            // step is the number of bins per unit. With min 0, max 2 and 4 bins it is 2, so 1.3
            // goes to bin floor(2.6) = 2, and 2 falls to bin 4, which is clamped to 3.
            var step = bins / (max - min);
            foreach (var d in data)
            {
                var b = (int)Math.Floor(step * (d - min));
                histogram[b < bins ? b : bins - 1]++;
            }

            var ret = new KeyValuePair<double, int>[histogram.Length];
            for (var i = 0; i < histogram.Length; i++)
                ret[i] = new KeyValuePair<double, int>((min + i / step), histogram[i]);

            return ret;
        }

        /// <summary>
        /// Creates a Histogram from these values. bins should be a increasing value range.
        /// The number of returned bins is bins.Length + 1.
        /// The last bin are double.MaxValues.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="bins"></param>
        public static int[] Histogram(IEnumerable<double> values, params double[] bins)
        {
            // Boundaries are copied and sorted, so the caller's array stays untouched. No
            // boundaries give a single count of all values.
            if (values == null)
                throw new ArgumentNullException("values");
            if (bins == null)
                throw new ArgumentNullException("bins");
            if (bins.Length == 0)
                return new[] { values.Count() };
            var _bins = (double[])bins.Clone();
            Array.Sort(_bins);
            var ret = new int[_bins.Length + 1];
            foreach (var d in values)
            {
                // BinarySearch returns the index of an exact match or the complement of the
                // insertion point. With bounds {1,5}: 0 goes to slot 0, 3 to slot 1, 5 to slot 1
                // and 7 to slot 2.
                var i = Array.BinarySearch(_bins, d);
                i = i < 0 ? ~i : i;
                ret[i]++;
            }
            return ret;
        }

        #region Optimal Bin count
        // Sturge's rule
        private static int binsSturges(Statistics s)
        {
            // The bin count is log2(n) + 1 rounded up: 64 values give 7.
            return (int)Math.Ceiling(Math.Log(s.n, 2) + 1);
        }

        // Scott's rule
        private static int binsScotts(Statistics s)
        {
            // The width is 3.5 standard deviations divided by Faster.Cbrt2 of n, and the count is
            // the full range divided by that width, rounded up.
            var bw = (float)(3.5 * s.StDev / Faster.Cbrt2(s.n));
            return (int)Math.Ceiling((s.max - s.min) / bw);
        }

        // Freedman-Diaconis rule
        private static int binsFreedmanDiaconis(Statistics s, double IQR)
        {
            var bw = (float)(2 * IQR / Faster.Cbrt2(s.n));
            return (int)Math.Ceiling((s.max - s.min) / bw);
        }

        /// <summary>
        /// data must already be sorted, because the spread is read directly from positions. For up
        /// to 30 values, the Freedman-Diaconis rule is used if that spread is positive. Otherwise
        /// the Scott rule is used when the deviation is positive, else a single bin. Larger sets
        /// use the Sturges rule.
        /// </summary>
        private static int binsAutomatic(IList<double> data, Statistics s)
        {
            if (s.n == 0)
                return 0;

            if (s.n <= 30)
            {
                // The spread runs between positions n/4 and n/2 + n/4 of the sorted data: for 20
                // values, indices 5 and 15.
                var iqr = data[(s.n >> 1) + (s.n >> 2)] - data[(s.n >> 2)];
                if (iqr > 0)
                    return binsFreedmanDiaconis(s, iqr);
                return s.StDev > 0 ? binsScotts(s) : 1;
            }

            return binsSturges(s);
        }
        #endregion

        /// <summary>
        /// Read only by StudentsT95, which picks entry n-1 and falls back to a single constant past
        /// the end of the table.
        /// </summary>
        private static readonly double[] T95Values = new double[] {  
            12.7061503, 4.302655725, 3.182449291, 2.776450856, 2.570577635, 2.446913641, 2.36462256, 2.306005626, 2.262158887, 2.228139238, 2.200986273, 2.178812792, 2.16036824, 2.144788596, 2.131450856,
            2.119904821, 2.109818524, 2.100923666, 2.093024705, 2.085962478, 2.079614205, 2.073875294, 2.068654794, 2.063898137, 2.05953711, 2.055530786, 2.051829142, 2.048409442, 2.045230758, 2.042270353,
            2.039514584, 2.036931619, 2.03451691, 2.032243174, 2.030110409, 2.02809133, 2.026190487, 2.024394234, 2.022688932, 2.021074579, 2.01954208, 2.018082341, 2.016690814, 2.0153675, 2.014103302,
            2.012893674, 2.011738616, 2.01063358, 2.009574018, 2.008559932, 2.007582225, 2.006645445, 2.005745046, 2.004881026, 2.004044291, 2.003239388, 2.002466317, 2.001715984, 2.000997483, 2.000297172,
            1.999624146, 1.99896931, 1.998341759, 1.99772785, 1.997136678, 1.996563697, 1.996008905, 1.995467755, 1.994944796, 1.994435479, 1.993944352, 1.99346232, 1.992998477, 1.99254373, 1.992102625,
            1.991675163, 1.991256795, 1.990847522, 1.990451892, 1.990065357, 1.989687917, 1.989319571, 1.988960321, 1.988610165, 1.988269105, 1.987932592, 1.987609721, 1.987291398, 1.986977622, 1.986672942,
            1.986377356, 1.986086318, 1.985799827, 1.985522431, 1.985249583, 1.984985829, 1.984722076, 1.984467417, 1.984217306, 1.983971742, 1.983730726, 1.983494258, 1.983262337, 1.983034963, 1.982816684,
            1.982598405, 1.982384674, 1.982170943, 1.981966307, 1.981766218, 1.981566129, 1.981370588, 1.981179594, 1.980993147, 1.980806701, 1.980624802, 1.98044745, 1.980270099, 1.980097295, 1.979929038,
            1.979765329, 1.97960162, 1.979437911, 1.97927875, 1.979124136, 1.978969522, 1.978819455, 1.978669388, 1.978523869, 1.97837835, 1.978237378, 1.978096407, 1.977959982, 1.977823558, 1.977691682,
            1.977559805, 1.977432476, 1.977305146, 1.977177817, 1.977055035, 1.976932253, 1.976809472, 1.976691237, 1.976577551, 1.976459316, 1.976345629, 1.976231943, 1.976122803, 1.976013664, 1.975904524,
            1.975799933, 1.975695341, 1.975590749, 1.975486157, 1.975386112, 1.975286068, 1.975190571, 1.975090527, 1.97499503, 1.97490408, 1.974808583, 1.974717634, 1.974622137, 1.974535735, 1.974444785,
            1.974358383, 1.974271981, 1.974185579, 1.974099177, 1.974017323, 1.973935468, 1.973853614, 1.973771759, 1.973689905, 1.973612598, 1.973535291, 1.973457984, 1.973380677, 1.97330337, 1.97323061,
            1.97315785, 1.973085091, 1.973012331, 1.972939572, 1.97287136, 1.9727986, 1.972730388, 1.972662176, 1.972593964, 1.972530299, 1.972462087, 1.972393875, 1.97233021, 1.972266546, 1.972202881,
            1.972139216, 1.972080099, 1.972016435, 1.971957317, 1.971893653, 1.971834536, 1.971775418, 1.971720849, 1.971661732, 1.971602615, 1.971548045, 1.971488928, 1.971434358, 1.971379788, 1.971325219,
            1.971270649, 1.971216079, 1.971166057, 1.971111487, 1.971056918, 1.971006895, 1.970956873, 1.970906851, 1.970856829, 1.970806807, 1.970756784, 1.970706762, 1.97065674, 1.970611265, 1.970565791,
            1.970515768, 1.970470294, 1.970424819, 1.970374797, 1.970329322, 1.970288395, 1.97024292, 1.970197445, 1.97015197, 1.970111043, 1.970065568, 1.970024641, 1.969983714, 1.969938239, 1.969897312,
            1.969856385, 1.969815457, 1.96977453, 1.969733603, 1.969692676, 1.969656296, 1.969615369, 1.969574441, 1.969538062, 1.969497134, 1.969460754, 1.969419827, 1.969383447, 1.969347068, 1.969310688,
            1.969274308, 1.969237928, 1.969201548, 1.969165169, 1.969128789, 1.969092409, 1.969060577, 1.969024197, 1.968992365, 1.968955985, 1.968924153, 1.968887773, 1.968855941, 1.968819561, 1.968787728,
            1.968755896, 1.968724064, 1.968692231, 1.968660399, 1.968628567, 1.968596735, 1.968564902, 1.96853307, 1.968501238, 1.968473953, 1.96844212, 1.968410288, 1.968383003, 1.968351171, 1.968323886,
            1.968292054, 1.968264769, 1.968237484, 1.968205652, 1.968178367, 1.968151082, 1.96811925, 1.968091965, 1.96806468, 1.968037395, 1.96801011, 1.967982826, 1.967955541, 1.967928256, 1.967900971,
            1.967878234, 1.967850949, 1.967823664, 1.967796379, 1.967773642, 1.967746357, 1.967719072, 1.967696335, 1.96766905, 1.967646313, 1.967619028, 1.96759629, 1.967573553, 1.967546268, 1.967523531,
            1.967500793, 1.967473509, 1.967450771, 1.967428034, 1.967405296, 1.967382559, 1.967359822, 1.967337084, 1.967314347, 1.96729161, 1.967268872, 1.967246135, 1.967223398, 1.96720066, 1.967177923,
            1.967155185, 1.967136996, 1.967114258, 1.967091521, 1.967068783, 1.967050594, 1.967027856, 1.967009666, 1.966986929, 1.966964192, 1.966946002, 1.966923264, 1.966905074, 1.966882337, 1.966864147,
            1.966845957, 1.96682322, 1.96680503, 1.966782293, 1.966764103, 1.966745913, 1.966727723, 1.966704986, 1.966686796, 1.966668606, 1.966650416, 1.966632226, 1.966614036, 1.966591299, 1.966573109,
            1.966554919, 1.966536729, 1.966518539, 1.966500349, 1.966482159, 1.966468517, 1.966450327, 1.966432137, 1.966413947, 1.966395757, 1.966377567, 1.966363925, 1.966345735, 1.966327545, 1.966309355,
            1.966291165, 1.966277523, 1.966259333, 1.966241143, 1.966227501, 1.966209311, 1.966191121, 1.966177479, 1.966159289, 1.966145646, 1.966127456, 1.966113814, 1.966095624, 1.966081982, 1.966063792,
            1.966050149, 1.966036507, 1.966018317, 1.966004675, 1.965986485, 1.965972842, 1.9659592, 1.96594101, 1.965927368, 1.965913725, 1.965895535, 1.965881893, 1.96586825, 1.965854608, 1.965836418,
            1.965822776, 1.965809133, 1.965795491, 1.965781848, 1.965768206, 1.965754564, 1.965736374, 1.965722731, 1.965709089, 1.965695446, 1.965681804, 1.965668162, 1.965654519, 1.965640877, 1.965627234,
            1.965613592, 1.965599949, 1.965586307, 1.965572665, 1.96556357, 1.965549927, 1.965536285, 1.965522642, 1.965509, 1.965495358, 1.965481715, 1.96547262, 1.965458978, 1.965445335, 1.965431693,
            1.965418051, 1.965408956, 1.965395313, 1.965381671, 1.965372576, 1.965358933, 1.965345291, 1.965331649, 1.965322554, 1.965308911, 1.965295269, 1.965286174, 1.965272531, 1.965263436, 1.965249794,
            1.965236152, 1.965227057, 1.965213414, 1.965204319, 1.965190677, 1.965181582, 1.965167939, 1.965158845, 1.965145202, 1.965136107, 1.965122465, 1.96511337, 1.965099727, 1.965090632, 1.96507699,
            1.965067895, 1.965054253, 1.965045158, 1.965036063, 1.96502242, 1.965013325, 1.96500423, 1.964990588, 1.964981493, 1.964972398, 1.964958756, 1.964949661, 1.964940566, 1.964926923, 1.964917828,
            1.964908733, 1.964899639, 1.964885996, 1.964876901, 1.964867806, 1.964858711, 1.964845069, 1.964835974, 1.964826879, 1.964817784, 1.964808689, 1.964799594, 1.964785952, 1.964776857, 1.964767762,
            1.964758667, 1.964749572, 1.964740477, 1.964726835, 1.96471774, 1.964708645, 1.96469955, 1.964690455, 1.96468136, 1.964672265, 1.96466317, 1.964654075, 1.96464498, 1.964635885, 1.96462679, 1.964617695, 1.9646086
        };

        /// <summary>
        /// Accepts n from 1 upward; n = 1 reads the first entry.
        /// </summary>
        public static double StudentsT95(int n)
        {
            if (n <= 0)
                throw new ArgumentOutOfRangeException("n", n, "Must be between 0 and +inf");

            var i = n - 1;
            if (i < T95Values.Length)
                return T95Values[i];

            return 1.964599505;
        }

        public double Confidence95Lower
        {
            get
            {
                return Mean - Confidence95HalfRange;
            }
        }

        public double Confidence95Upper
        {
            get
            {
                return Mean + Confidence95HalfRange;
            }
        }

        public double Confidence95HalfRange
        {
            get
            {
                // Needs at least two values, since n-1 must be at least one for StudentsT95. The
                // table value multiplies StDev/sqrt(n), and Confidence95Lower and
                // Confidence95Upper subtract and add this half range to Mean.
                return StudentsT95(n - 1) * StDev / Math.Sqrt(n);
            }
        }

        /// <summary>
        /// All fields are fixed in the constructor. Variances and covariance use the population
        /// form, with mean of products minus product of means.
        /// </summary>
        public class Regression
        {
            public readonly int N;
            public readonly double Covariance; // Must not be confused with MeanXY!
            public readonly double Correlation;
            public readonly double VarianceX;
            public readonly double VarianceY;
            public readonly double MeanX;
            public readonly double MeanY;
            public readonly double MeanXX;
            public readonly double MeanYY;
            public readonly double MeanXY;

            /// <summary>
            /// A null x or y fails when its Count is read. The catch block turns that failure into
            /// an ArgumentNullException naming the argument, with the original exception attached.
            /// </summary>
            public Regression(IList<double> x, IList<double> y)
            {
                try
                {
                    N = x.Count;
                    if (N != y.Count)
                        throw new ArgumentException("x.Count != y.Count");
                    if (N < 2)
                        throw new ArgumentException("x Must contain more than one element");

                    // Five running means are updated from the same index, so a single pass over
                    // both lists is enough.
                    for (var i = 0; i < N; i++)
                    {
                        var n = i + 1;
                        var deltaX = x[i] - MeanX;
                        var deltaY = y[i] - MeanY;

                        MeanX += deltaX / n;
                        MeanY += deltaY / n;
                        MeanXX += (x[i] * x[i] - MeanXX) / n;
                        MeanYY += (y[i] * y[i] - MeanYY) / n;
                        MeanXY += (x[i] * y[i] - MeanXY) / n;
                    }
                }
                catch (Exception e)
                {
                    if (x == null)
                        throw new ArgumentNullException("x", e);
                    if (y == null)
                        throw new ArgumentNullException("y", e);
                    throw e;
                }

                // A NaN anywhere in a list spreads into its running mean, so one check per list
                // after the loop catches it.
                if (Double.IsNaN(MeanX))
                    throw new ArgumentException("x[] contains NaN");
                if (Double.IsNaN(MeanY))
                    throw new ArgumentException("y[] contains NaN");

                // Example x = {1,2,3} and y = {2,4,6}: VarianceX = 14/3 - 4 = 2/3, VarianceY =
                // 56/3 - 16 = 8/3, Covariance = 28/3 - 8 = 4/3, and Correlation = (4/3)/sqrt(16/9)
                // = 1.
                VarianceX = MeanXX - MeanX * MeanX;
                VarianceY = MeanYY - MeanY * MeanY;
                Covariance = MeanXY - MeanX * MeanY;
                Correlation = Covariance / Math.Sqrt(VarianceX * VarianceY);
            }

            /// <summary>
            /// Ordinary Least Squares Regression
            /// </summary>
            public Result LeastSquares()
            {
                // For the example above, the slope is (4/3)/(2/3) = 2 and the intercept is 4 - 2·2
                // = 0.
                var beta = Covariance / VarianceX;
                var alpha = MeanY - MeanX * beta;
                // The residual variance is rescaled by N/(N-2), so three or more points are
                // needed. For the example, 8 - 8 = 0, so both returned variances are 0.
                var VarE = VarianceY * ((double)N / (N - 2)) - Covariance * Covariance * N / (VarianceX * (N - 2));
                return new Result() { Intercept = alpha, VarianceIntercept = VarE / N + VarE * MeanX * MeanX / (N * VarianceX), Slope = beta, VarianceSlope = VarE / (N * VarianceX) };
            }

            /// <summary>
            /// Algorithm that account for errors in both x and y. Used where x and y has the same variance (d = 1)
            /// </summary>
            public double Deming(double d = 1.0)
            {
                // This form equals (A + S)/(2·Covariance), where A = VarianceY - d·VarianceX and S
                // = sqrt(A² + 4·d·Covariance²). For the example with d = 1, A = 2 and S = 10/3,
                // giving a slope of 2.
                return -2 * d * Covariance / (VarianceY - d * VarianceX - Math.Sqrt((VarianceY - d * VarianceX) * (VarianceY - d * VarianceX) + 4 * d * Covariance * Covariance));
            }

            public class Result
            {
                public double Intercept, Slope;
                public double VarianceIntercept, VarianceSlope;

                /// <summary>
                /// Evaluates the fitted line; with intercept 0 and slope 2, x = 5 gives 10.
                /// </summary>
                public double Predict(double x)
                {
                    return Intercept + x * Slope;
                }
            }
        }
    }
}
