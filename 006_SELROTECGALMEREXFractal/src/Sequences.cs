/*
 * Lazily generates integer sequences for iteration: a 1-2-…-9-10-20-… progression, arithmetic
 * steps, repetitions of a given array and zero followed by powers of two. Each method is an
 * iterator, so nothing runs until enumeration, and the argument checks in LogNumbers fire only
 * when enumeration starts.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Provides sequences of integers.
    /// </summary>
    public static class Sequences
    {
        /// <summary>
        /// Iterates numbers logarithmically across a range.
        /// </summary>
        public static IEnumerable<int> LogNumbers(int min, int max)
        {
            if (min < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(min), min, "Minimum must be positive.");
            }
            if (max < min)
            {
                throw new ArgumentOutOfRangeException(nameof(max), max, "Maximum must equal or exceed minimum.");
            }
            // The step grows tenfold each time num reaches a power of ten. num runs 1…10 by 1,
            // then 20…100 by 10, then 200… by 100. For min = 5 and max = 300 the output is 5…10,
            // 20…100, 200, 300. Numbers below min are stepped through but not yielded, so min = 0
            // still starts at 1.
            var step = 1;
            var decade = 10;
            for (var num = 1; num <= max; num += step)
            {
                if (num >= min)
                {
                    yield return num;
                }
                if (num % decade == 0)
                {
                    step = decade;
                    decade *= 10;
                }
            }
        }

        /// <summary>
        /// Sums source from start by iterating step.
        /// </summary>
        public static IEnumerable<int> Range(int start, int count, int step)
        {
            // Yields start, start + step, and so on, count values in all; a count of zero or less
            // yields nothing.
            for (var index = 0; index < count; index++)
            {
                yield return start;
                start += step;
            }
        }

        /// <summary>
        /// Repeats source <paramref name="count"/> times.
        /// </summary>
        public static IEnumerable<T> Repeat<T>(int count, params T[] seq)
        {
            // Yields the whole of seq, in order, count times. An empty seq or a count of zero or
            // less yields nothing.
            for (var repetition = 0; repetition < count; repetition++)
            {
                for (var index = 0; index < seq.Length; index++)
                {
                    yield return seq[index];
                }
            }
        }

        /// <summary>
        /// Iterates zero followed by numbers doubling from 1, <paramref name="count"/> numbers in all.
        /// </summary>
        public static IEnumerable<int> Binary(int count)
        {
            // For count = 4 this yields 0, 1, 2, 4. The shift is not overflow-checked: the 33rd
            // value is int.MinValue and any later values are 0.
            if (count > 0)
            {
                yield return 0;
            }
            if (count > 1)
            {
                var value = 1;
                for (var index = 1; index < count; index++)
                {
                    yield return value;
                    value <<= 1;
                }
            }
        }
    }
}
