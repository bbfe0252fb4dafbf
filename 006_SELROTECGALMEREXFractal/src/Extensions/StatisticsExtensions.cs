/*
 * Extension methods that compute descriptive statistics over sequences of doubles, either as one
 * final value or as a running sequence that yields one updated value per input item. Most work in
 * a single pass, keeping a running mean and a running sum of squared deviations that each new item
 * updates. The remaining methods hand the data to the Statistics type and read its properties or
 * static helpers. The running methods are lazy iterators, so no work is done and no exception is
 * raised until the result is enumerated. The paired covariance methods walk two enumerators in
 * step.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public static class StatisticsExtensions
    {
        public static Statistics GetStatistics(this IEnumerable<double> data)
        {
            return new Statistics(data);
        }
        /// <summary>
        /// Builds a 3×3 matrix from the c0, c1 and c2 fields of each sample. The diagonal holds
        /// Statistics.Variance of each column. Each off-diagonal cell is the sum of products of
        /// deviations from the column means, divided by Count - 1. With a single sample that
        /// divisor is zero, so inv becomes infinity.
        /// </summary>
        public static double[,] Covariance<T>(this IList<T> samples) where T : Coordinate
        {
            int q = samples.Count;
            int n = 3;
            var values = new double[q, n];
            // Copies the samples into a rows-by-columns array so the later passes can index
            // columns by number.
            for (int j = 0; j < samples.Count; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    values[j, 0] = samples[j].c0;
                    values[j, 1] = samples[j].c1;
                    values[j, 2] = samples[j].c2;
                }
            }
            var covMatr = new double[n, n];
            var means = new double[n];
            for (int j = 0; j < n; j++)
            {
                var stats = new Statistics();
                for (int i = 0; i < samples.Count; i++)
                {
                    stats.Add(values[i, j]);
                }
                covMatr[j, j] = stats.Variance;
                means[j] = stats.Mean;
            }
            var inv = 1.0 / (samples.Count - 1);
            for (int i = 1; i < n; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    double cov = 0;
                    var m1 = means[j];
                    var m2 = means[i];
                    for (int k = 0; k < values.GetLength(0); k++)
                    {
                        cov += (values[k, i] - m2) * (values[k, j] - m1);
                    }
                    covMatr[i, j] = covMatr[j, i] = cov * inv;
                }
            }
            return covMatr;
        }

        /// <summary>
        /// Starts from double.MaxValue, so the first item always replaces it. A NaN item never
        /// compares smaller, so it is never taken as the minimum. An empty input yields nothing.
        /// </summary>
        public static IEnumerable<double> RunningMinimum(this IEnumerable<double> data)
        {
            var min = double.MaxValue;
            foreach (var item in data)
            {
                if (min > item)
                    min = item;
                yield return min;
            }
        }
        /// <summary>
        /// Mirror of RunningMinimum, seeded with double.MinValue.
        /// </summary>
        public static IEnumerable<double> RunningMaximum(this IEnumerable<double> data)
        {
            var max = double.MinValue;
            foreach (var item in data)
            {
                if (max < item)
                    max = item;
                yield return max;
            }
        }
        public static IEnumerable<double> RunningAverage(this IEnumerable<double> data)
        {
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                // Incremental mean: each item moves the average by its distance from it divided by
                // the new count. For 2, 4, 9 this yields 2, 3, 5.
                avg += (item - avg) / ++n;
                yield return avg;
            }
        }
        public static IEnumerable<double> RunningMeanHarmonic(this IEnumerable<double> data)
        {
            var stat = new Statistics();
            foreach (var item in data)
            {
                stat.Add(item);
                yield return stat.MeanHarmonic();
            }
        }
        /// <summary>
        /// Keeps a running mean and yields mean × count instead of adding raw values. For 2, 4, 9
        /// this yields 2, 6, 15.
        /// </summary>
        public static IEnumerable<double> RunningSum(this IEnumerable<double> data)
        {
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                avg += (item - avg) / ++n;
                yield return avg * n;
            }
        }
        public static IEnumerable<double> RunningKurtosis(this IEnumerable<double> data)
        {
            var stat = new Statistics();
            foreach (var item in data)
            {
                stat.Add(item);
                yield return stat.Kurtosis;
            }
        }
        public static IEnumerable<double> RunningKurtosisP(this IEnumerable<double> data)
        {
            var stat = new Statistics();
            foreach (var item in data)
            {
                stat.Add(item);
                yield return stat.KurtosisP;
            }
        }
        public static IEnumerable<double[]> RunningMoments(this IEnumerable<double> data)
        {
            var stat = new Statistics();
            foreach (var item in data)
            {
                stat.Add(item);
                yield return stat.Moments;
            }
        }
        /// <summary>
        /// Running sum of squares, rebuilt as (sum of squared deviations) + n·mean². For 1, 2, 3:
        /// after 1, mean 1 and m2 0 give 1; after 2, mean 1.5 and m2 0.5 give 5; after 3, mean 2
        /// and m2 2 give 14.
        /// </summary>
        public static IEnumerable<double> RunningSS(this IEnumerable<double> data)
        {
            var m1 = 0.0;
            var m2 = 0.0;
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                // delta uses the mean before the update and (item - avg) the mean after it. Their
                // product is the exact increase in the sum of squared deviations, so both avg
                // updates must stay in this order.
                var delta = item - avg;
                avg += delta / ++n;
                m2 += delta * (item - avg);
                m1 = m2 + avg * avg * n;
                yield return m1;
            }
        }
        /// <summary>
        /// Same recurrence as RunningSS, divided by n: the mean of the squares so far. For 1, 2, 3
        /// the last value is 14/3.
        /// </summary>
        public static IEnumerable<double> RunningMS(this IEnumerable<double> data)
        {
            var m1 = 0.0;
            var m2 = 0.0;
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - avg;
                avg += delta / ++n;
                m2 += delta * (item - avg);
                m1 = m2 / n + avg * avg;
                yield return m1;
            }
        }
        /// <summary>
        /// Square root of the RunningMS value at each step.
        /// </summary>
        public static IEnumerable<double> RunningRMS(this IEnumerable<double> data)
        {
            var m1 = 0.0;
            var m2 = 0.0;
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - avg;
                avg += delta / ++n;
                m2 += delta * (item - avg);
                m1 = System.Math.Sqrt(m2 / n + avg * avg);
                yield return m1;
            }
        }
        public static IEnumerable<double> RunningSkewness(this IEnumerable<double> data)
        {
            var stat = new Statistics();
            foreach (var item in data)
            {
                stat.Add(item);
                yield return stat.Skewness;
            }
        }
        public static IEnumerable<double> RunningSkewnessP(this IEnumerable<double> data)
        {
            var stat = new Statistics();
            foreach (var item in data)
            {
                stat.Add(item);
                yield return stat.SkewnessP;
            }
        }
        /// <summary>
        /// Square root of each RunningVariance value. It therefore yields 0 for the first item.
        /// </summary>
        public static IEnumerable<double> RunningStDev(this IEnumerable<double> data)
        {
            foreach (var item in data.RunningVariance())
            {
                yield return System.Math.Sqrt(item);
            }
        }
        public static IEnumerable<double> RunningStDevP(this IEnumerable<double> data)
        {
            foreach (var item in data.RunningVarianceP())
            {
                yield return System.Math.Sqrt(item);
            }
        }
        /// <summary>
        /// One-pass sample variance: m1 is the running mean and m2 the sum of squared deviations,
        /// divided by n - 1. For 2, 4, 9 this yields 0, 2, 13 (deviations -3, -1, 4 give 26, and 26
        /// / 2 = 13).
        /// </summary>
        public static IEnumerable<double> RunningVariance(this IEnumerable<double> data)
        {
            var m1 = 0.0;
            var m2 = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - m1;
                m1 += delta / ++n;
                m2 += delta * (item - m1);
                // n has already been incremented here, so the first item takes the n == 1 branch
                // and yields 0.
                if (n > 1)
                    yield return m2 / (n - 1);
                else
                    if (n == 1)
                    yield return 0;
                else
                    yield return double.NaN;
            }
        }
        /// <summary>
        /// Same recurrence as RunningVariance, divided by n. For 2, 4, 9 the last value is 26/3.
        /// </summary>
        public static IEnumerable<double> RunningVarianceP(this IEnumerable<double> data)
        {
            var m1 = 0.0;
            var m2 = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - m1;
                m1 += delta / ++n;
                m2 += delta * (item - m1);
                if (n > 1)
                    yield return m2 / n;
                else
                    if (n == 1)
                    yield return 0;
                else
                    yield return double.NaN;
            }
        }
        /// <summary>
        /// Running sample covariance. The first pair seeds both means and yields NaN, because one
        /// pair has no sample covariance. For x = 1, 2, 3 and y = 2, 4, 6 it yields NaN, 1, 2.
        /// </summary>
        public static IEnumerable<double> RunningCovariance(this IEnumerable<double> x, IEnumerable<double> y)
        {
            var xEn = x.GetEnumerator();
            var yEn = y.GetEnumerator();

            if (xEn.MoveNext() && yEn.MoveNext())
            {
                var tmpX = xEn.Current;
                var tmpY = yEn.Current;

                var cov = 0.0;
                var counter = 1;
                var tmp = double.NaN;
                yield return tmp;
                while (xEn.MoveNext() && yEn.MoveNext())
                {
                    tmpX += (xEn.Current - tmpX) / ++counter;
                    // cov × (counter - 2) turns the previous sample covariance back into the
                    // co-moment sum; for counter 2 it is 0. The new term pairs the x deviation
                    // from the updated x mean with the y deviation from the not-yet-updated y
                    // mean. Dividing by counter - 1 gives the new sample covariance.
                    cov = (cov * (counter - 2) + (xEn.Current - tmpX) * (tmp = yEn.Current - tmpY)) / (counter - 1);
                    yield return cov;
                    // The y mean is updated only after the yield, so it runs when the consumer
                    // asks for the next value. tmp still holds the y deviation taken from the old
                    // mean.
                    tmpY += tmp / counter;
                }
            }
            // The loop stops at the first sequence that runs out. One more MoveNext on each then
            // decides whether to throw, and this happens only once enumeration reaches the end.
            if (xEn.MoveNext() || yEn.MoveNext())
                throw new ArgumentException("x and y have different count.");
        }
        /// <summary>
        /// Running population covariance divided by counter. Both means start at 0. The first pair
        /// has zero x deviation from its own mean, so it yields 0 and then sets avgY to the first
        /// y. For x = 1, 2, 3 and y = 2, 4, 6 it yields 0, 0.5, 4/3.
        /// </summary>
        public static IEnumerable<double> RunningCovarianceP(this IEnumerable<double> x, IEnumerable<double> y)
        {
            var xEn = x.GetEnumerator();
            var yEn = y.GetEnumerator();

            var cov = 0.0;
            var avgX = 0.0;
            var avgY = 0.0;
            var counter = 0;
            var tmp = 0.0;
            while (xEn.MoveNext() && yEn.MoveNext())
            {
                avgX += (xEn.Current - avgX) / ++counter;
                cov = (cov * (counter - 1) + (xEn.Current - avgX) * (tmp = yEn.Current - avgY)) / counter;
                yield return cov;
                avgY += tmp / counter;
            }
            if (xEn.MoveNext() || yEn.MoveNext())
                throw new ArgumentException("x and y have different count.");
        }

        /// <summary>
        /// More accurate then Mean().
        /// </summary>
        public static double AverageAccurate(this IEnumerable<double> data)
        {
            // Incremental mean as in RunningAverage. An empty input returns 0.
            double avg = 0;
            int n = 0;
            foreach (var item in data)
            {
                avg += (item - avg) / ++n;
            }
            return avg;
        }
        /// <summary>
        /// Mean absolute deviation.
        /// </summary>
        public static double MAD(this IEnumerable<double> data)
        {
            // The first pass gets the mean. The second pass averages the absolute deviations from
            // it the same incremental way. The source is enumerated twice, so it must give the
            // same items both times. An empty input returns 0.
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                avg += (item - avg) / ++n;
            }
            double sum = 0;
            n = 0;
            foreach (var item in data)
            {
                sum += (System.Math.Abs(item - avg) - sum) / ++n;
            }
            return sum;
        }
        public static double MeanHarmonic(this IEnumerable<double> data)
        {
            return Statistics.MeanHarmonic(data);
        }
        public static double MeanGeometric(this IEnumerable<double> data)
        {
            return Statistics.MeanGeometric(data);
        }
        /// <summary>
        /// More accurate then Sum().
        /// </summary>
        public static double SumAccurate(this IEnumerable<double> data)
        {
            double avg = 0;
            int n = 0;
            foreach (var item in data)
            {
                avg += (item - avg) / ++n;
            }
            return avg * n;
        }
        public static double Kurtosis(this IEnumerable<double> data)
        {
            return new Statistics(data).Kurtosis;
        }
        public static double KurtosisP(this IEnumerable<double> data)
        {
            return new Statistics(data).KurtosisP;
        }
        /// <summary>
        /// Median, MedianLower and MedianUpper each run the full Statistics.Medians computation and
        /// keep one of its three outputs.
        /// </summary>
        public static double Median(this IEnumerable<double> data)
        {
            double lower, upper, result;
            Statistics.Medians(data, out result, out lower, out upper);
            return result;
        }
        public static double MedianLower(this IEnumerable<double> data)
        {
            double lower, upper, result;
            Statistics.Medians(data, out result, out lower, out upper);
            return lower;
        }
        public static double MedianUpper(this IEnumerable<double> data)
        {
            double lower, upper, result;
            Statistics.Medians(data, out result, out lower, out upper);
            return upper;
        }
        public static double[] Moments(this IEnumerable<double> data)
        {
            return new Statistics(data).Moments;
        }
        /// <summary>
        /// second moment about the origin (not the mean)
        /// </summary>
        public static double MS(this IEnumerable<double> data)
        {
            var m2 = 0.0;
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - avg;
                avg += delta / ++n;
                m2 += delta * (item - avg);
            }
            return m2 / n + avg * avg;
        }
        /// <summary>
        /// Root mean square.
        /// </summary>
        public static double RMS(this IEnumerable<double> data)
        {
            var m2 = 0.0;
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - avg;
                avg += delta / ++n;
                m2 += delta * (item - avg);
            }
            return System.Math.Sqrt(m2 / n + avg * avg);
        }
        public static double Skewness(this IEnumerable<double> data)
        {
            return new Statistics(data).Skewness;
        }
        public static double SkewnessP(this IEnumerable<double> data)
        {
            return new Statistics(data).SkewnessP;
        }
        /// <summary>
        /// Sum of squares as in RunningSS, final value only. An empty input returns 0.
        /// </summary>
        public static double SS(this IEnumerable<double> data)
        {
            var m2 = 0.0;
            var avg = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - avg;
                avg += delta / ++n;
                m2 += delta * (item - avg);
            }
            return m2 + avg * avg * n;
        }
        public static double StDev(this IEnumerable<double> data)
        {
            return System.Math.Sqrt(data.Variance());
        }
        public static double StDevP(this IEnumerable<double> data)
        {
            return System.Math.Sqrt(data.VarianceP());
        }
        /// <summary>
        /// Variance.
        /// </summary>
        public static double Variance(this IEnumerable<double> data)
        {
            var m1 = 0.0;
            var m2 = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - m1;
                m1 += delta / ++n;
                m2 += delta * (item - m1);
            }
            if (n > 1)
                return m2 / (n - 1);
            if (n == 1)
                return 0;
            return double.NaN;
        }
        /// <summary>
        /// Population counterpart of Variance, dividing by n.
        /// </summary>
        public static double VarianceP(this IEnumerable<double> data)
        {
            var m1 = 0.0;
            var m2 = 0.0;
            var n = 0;
            foreach (var item in data)
            {
                var delta = item - m1;
                m1 += delta / ++n;
                m2 += delta * (item - m1);
            }
            if (n > 1)
                return m2 / n;
            if (n == 1)
                return 0;
            return double.NaN;
        }

        public static KeyValuePair<double, int>[] Histogram(this IEnumerable<double> data)
        {
            return Statistics.Histogram(data);
        }
        public static int[] Histogram(this IEnumerable<double> values, params double[] bins)
        {
            return Statistics.Histogram(values, bins);
        }
        /// <summary>
        /// Sample covariance. The first pair seeds both means and counter, then the loop applies
        /// the same update as RunningCovariance. With fewer than two pairs, counter stays at most 1
        /// and the result is NaN. The trailing MoveNext calls decide whether to throw
        /// ArgumentException.
        /// </summary>
        public static double Covariance(this IEnumerable<double> x, IEnumerable<double> y)
        {
            var xEn = x.GetEnumerator();
            var yEn = y.GetEnumerator();

            var cov = 0.0;
            var avgY = 0.0;
            var counter = 0;
            var tmp = 0.0;
            if (xEn.MoveNext() && yEn.MoveNext())
            {
                var avgX = xEn.Current;
                avgY = yEn.Current;
                counter++;
                while (xEn.MoveNext() && yEn.MoveNext())
                {
                    avgX += (xEn.Current - avgX) / ++counter;
                    cov = (cov * (counter - 2) + (xEn.Current - avgX) * (tmp = yEn.Current - avgY)) / (counter - 1);
                    avgY += tmp / counter;
                }
            }
            if (xEn.MoveNext() || yEn.MoveNext())
                throw new ArgumentException("x and y have different count.");
            if (counter > 1)
                return cov;
            return double.NaN;
        }
        /// <summary>
        /// Population covariance using the RunningCovarianceP recurrence. An empty pair of
        /// sequences returns 0.
        /// </summary>
        public static double CovarianceP(this IEnumerable<double> x, IEnumerable<double> y)
        {
            var xEn = x.GetEnumerator();
            var yEn = y.GetEnumerator();

            var cov = 0.0;
            var avgX = 0.0;
            var avgY = 0.0;
            double tmp;
            var counter = 0;
            while (xEn.MoveNext() && yEn.MoveNext())
            {
                avgX += (xEn.Current - avgX) / ++counter;
                cov = (cov * (counter - 1) + (xEn.Current - avgX) * (tmp = yEn.Current - avgY)) / counter;
                avgY += tmp / counter;
            }
            if (xEn.MoveNext() || yEn.MoveNext())
                throw new ArgumentException("x and y have different count.");
            return cov;
        }
    }
}
