using System.Collections.Generic;
using System.Linq;

namespace AN.Drivers.Variable.Internal
{
    internal static class Extensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// The first n bytes, padded with zero bytes up to n.
        /// </summary>
        public static IEnumerable<byte> PadRight(this IEnumerable<byte> source, int n)
        {
            var taken = source.Take(n).ToList();
            return taken.Concat(Enumerable.Repeat((byte)0, n - taken.Count));
        }
    }
}
