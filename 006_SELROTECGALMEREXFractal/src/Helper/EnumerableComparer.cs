#region Using Directives

using System.Collections.Generic;

#endregion

namespace SELROTEC.GALMEREX.Fractal.Helper
{
    /// <summary>
    ///   A comparer comparing enumerables, iterating over the single values, returning the first result differing from 0
    /// </summary>
    /// <typeparam name="T">Type of <see cref="IEnumerable{T}" /></typeparam>
    public class EnumerableComparer<T> : IComparer<IEnumerable<T>>
    {
        #region Fields (1) 

        private readonly IComparer<T> comp;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnumerableComparer{T}" /> class.
        /// </summary>
        public EnumerableComparer()
        {
            // Comparer<T>.Default relies on T implementing IComparable<T> or IComparable. If T has
            // neither, Compare throws on the first element pair.
            comp = Comparer<T>.Default;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnumerableComparer{T}" /> class using a special comparer implementation
        /// </summary>
        /// <param name="comparer">The comparer used to compare elements in the enumerable</param>
        public EnumerableComparer(IComparer<T> comparer)
        {
            comp = comparer;
        }

        #endregion Constructors 

        #region Public Methods (1) 

        /// <summary>
        ///     Compares two <see cref="IEnumerable{T}" />s
        /// </summary>
        /// <param name="x">first <see cref="IEnumerable{T}" /> to compare</param>
        /// <param name="y">second <see cref="IEnumerable{T}" /> to compare</param>
        /// <returns>
        ///     value less than zero if x &lt; y
        ///     <br />
        ///     value zero if x == y
        ///     <br />
        ///     value greater than zero if x &gt; y
        /// </returns>
        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            // Neither x nor y may be null. Both enumerators are disposed on every return path.
            using (IEnumerator<T> e1 = x.GetEnumerator())
                using (IEnumerator<T> e2 = y.GetEnumerator())
                    while (true)
                    {
                        // Both sequences advance together before the end checks, so with an equal
                        // prefix the shorter one is smaller: {1, 2} against {1, 2, 3} gives -1.
                        bool moved = e1.MoveNext();
                        bool other_moved = e2.MoveNext();

                        if (!moved && !other_moved)
                            return 0; // Both ended and all items are equal
                        if (moved && !other_moved)
                            return 1; // First enumerable is longer
                        if (!moved && other_moved)
                            return -1; // Second enumerable is longer

                        // The element comparer's value is returned as is, not clamped to -1, 0 or
                        // 1.
                        int result = comp.Compare(e1.Current, e2.Current);
                        if (result != 0)
                            return result; // return difference
                    }
        }

        #endregion Public Methods 
    }
}
