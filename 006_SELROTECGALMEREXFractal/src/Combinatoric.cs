/*
 * Enumerates index tuples for Cartesian products, k-subsets and permutations as lazy iterators,
 * maps those tuples onto item lists, and computes factorials, binomial coefficients, permutation
 * counts and the gamma function. The multi-position subset generators build each subset list
 * eagerly, then walk the Cartesian product of positions into those lists with the odometer
 * generator. Permutations of a chosen subset come from permuting positions 0..k-1 and redirecting
 * them through the subset's values. The counting functions share a table of 0! through 20! and
 * pass through delegate fields built by Memoization.Memoize, so workers that call one another go
 * through the same wrappers. Generators called with clone false yield one reused array, which the
 * caller must read before advancing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System;

namespace SELROTEC.GALMEREX.Fractal
{
	public static class Combinatoric
	{
		#region Members / Fields

		// Precomputed factorials 0! through 20!, the largest that fit in a ulong

		private static ulong factorialPrecompLast = 2432902008176640000;
		/// <summary>
		/// Indexed by n for n from 0 to 20; its length, 21, is the cutoff above which _Factorial
		/// multiplies onward and FactorialLn switches to the gamma approximation.
		/// </summary>
		private static ulong[] factorialPrecomp =
			{ 1, 1, 2, 6, 24, 120, 720, 5040, 40320, 362880, 3628800, 39916800, 479001600
				, 6227020800, 87178291200, 1307674368000, 20922789888000, 355687428096000, 6402373705728000
				, 121645100408832000, factorialPrecompLast };

		/// <summary>
		/// ln(sqrt(2π)), the constant term of the Lanczos log-gamma formula in _GammaLn.
		/// </summary>
		private static readonly double HALF_LOG_2_PI = 0.5 * Math.Log (2 * Math.PI);

		// g = 607 / 128 with N = 15
		// low relative error < 2e-16
		private static readonly double[] lanczos =
			{ 0.99999999999999709182, 57.156235665862923517, -59.597960355475491248,
				 14.136097974741747174, -0.49191381609762019978, 0.33994649984811888699e-4,
				 0.46523628927048575665e-4, -0.98374475304879564677e-4, 0.15808870322491248884e-3,
				 -0.21026444172410488319e-3, 0.21743961811521264320e-3, -0.16431810653676389022e-3,
				 0.84418223983852743293e-4, -0.26190838401581408670e-4, 0.36899182659531622704e-5 };

		/// <summary>
		/// Each public math method calls one of these delegate fields rather than the worker
		/// directly, and the workers call them too; for example, _BinomialCoefficientSum calls
		/// binomialCoefficient for every term.
		/// </summary>
		private static readonly System.Func<int, BigInteger> factorial =
			Memoization.Memoize<int, BigInteger>(new System.Func<int, BigInteger>(_Factorial));

		private static readonly System.Func<int, int, BigInteger> permutations =
			Memoization.Memoize<int, BigInteger>(new System.Func<int, int, BigInteger>(_Permutations));

		private static readonly System.Func<int, int, BigInteger> binomialCoefficientSum =
			Memoization.Memoize<int, BigInteger>(new System.Func<int, int, BigInteger>(_BinomialCoefficientSum));

		private static readonly System.Func<int, int, BigInteger> binomialCoefficient =
			Memoization.Memoize<int, BigInteger>(new System.Func <int, int, BigInteger>(_BinomialCoefficient));

		private static readonly System.Func<double, double> gamma =
			Memoization.Memoize<double, double>(new System.Func<double, double>(_Gamma));

		private static readonly System.Func<double, double> gammaLn =
			Memoization.Memoize<double, double>(new System.Func<double, double>(_GammaLn));

		#endregion

		#region Iterator Functions

		/// <summary>
		/// Yields every tuple whose i-th entry runs over 0..n[i]-1, with the last position changing
		/// fastest; for n = {2,3} that is {0,0},{0,1},{0,2},{1,0},... and the count is the product
		/// of the entries. Any entry of zero or less yields nothing.
		/// </summary>
		public static IEnumerable<int[]> CombinationsCreate(int[] n, bool clone = true)
		{
			if (n == null || n.Length == 0)
				yield break;

			if (n.Length == 1)
			{
				for (int k = 0; k < n[0]; k++)
					yield return new int[] { k };

				yield break;
			}

			if (n.Length == 2)
			{
				for (int k = 0; k < n[0]; k++)
					for (int j = 0; j < n[1]; j++)
						yield return new int[] { k, j };

				yield break;
			}

			for (int i = 0; i < n.Length; i++)
				if (n[i] <= 0)
					yield break;

			int[] indexes = new int[n.Length];
			// The first tuple is all zeros. With clone true, c_indexes is a separate zero array,
			// so the later in-place increments never touch the array already handed out.
			int[] c_indexes = clone == true ? new int[n.Length] : indexes;

			yield return c_indexes;

			// The loop below works like an odometer: the last index is incremented, and on overflow
			// it is reset and the preceding index is carried, so as to minimize loop iterations.

			for (int i = n.Length - 1; i >= 0; )
				if (++indexes[i] < n[i])
				{
					// Only a full tuple, with i at the last position, is emitted; otherwise i
					// moves right to rebuild the following positions. An overflowing position is
					// set to -1 rather than 0, so the increment on the way back brings it to 0.
					// Trace n = {2,2,2}: after {0,0,1} the last index overflows, i drops to 1,
					// which becomes 1, then the last goes from -1 to 0, giving {0,1,0}. The walk
					// ends when i reaches -1.
					if (i == n.Length - 1)
						yield return clone ? ((int[])indexes.Clone()) : indexes;
					else i++;
				}
				else indexes[i--] = -1;
		}

		/// <summary>
		/// Picks, for each i, one k[i]-element subset of 0..n[i]-1 and yields every such choice.
		/// Each position's subset list is built in full first, so memory grows with C(n[i], k[i]).
		/// The Cartesian product of list positions then selects one subset per position.
		/// </summary>
		public static IEnumerable<int[][]> CombinationsCreate(int[] n, int[] k, bool clone = true)
		{
			if (n == null)
				throw new ArgumentNullException ("n");

			if (k == null)
				throw new ArgumentNullException("k");

			if (n.Length != k.Length)
				throw new ArgumentException("Arguments n and k must have equal length.");

			for (int i = 0; i < n.Length; i++)
				if (k[i] <= 0 || n[i] < k[i])
					throw new ArgumentException("k[i] must exceed zero but not exceed n[i].");

			int[][][] c = new int[n.Length][][];
			int[] c_lengths = new int[n.Length];

			for (int i = 0; i < n.Length; i++)
			{
				// Cloning here gives every stored subset its own array; the shared array from
				// clone false would leave all entries identical.
				c[i] = CombinationsCreate(n[i], k[i], k[i], true).ToArray();
				c_lengths[i] = c[i].Length;
			}

			// The position tuple can be the reused array because it is read completely before the
			// next step. With clone false, the yielded inner arrays are the stored subset arrays
			// themselves, shared across results.
			foreach (int[] indexes in CombinationsCreate(c_lengths, false))
			{
				int[][] result = new int[indexes.Length][];

				for (int i = 0; i < indexes.Length; i++)
					result[i] = clone ? ((int[])c[i][indexes[i]].Clone()) : c[i][indexes[i]];

				yield return result;
			}
		}

		/// <summary>
		/// Same as the overload above, but each position takes subsets of every size from kMin[i]
		/// to kMax[i].
		/// </summary>
		public static IEnumerable<int[][]> CombinationsCreate(int[] n, int[] kMin, int[] kMax, bool clone = true)
		{
			if (n == null)
				throw new ArgumentNullException("n");

			if (kMin == null)
				throw new ArgumentNullException("kMin");

			if (kMax == null)
				throw new ArgumentNullException("kMax");

			if (n.Length != kMin.Length || n.Length != kMax.Length)
				throw new ArgumentException("Arguments n, kMin, and kMax must have equal length.");

			for (int i = 0; i < n.Length; i++)
				if (0 > kMin[i] || kMin[i] > kMax[i] || kMax[i] > n[i])
					throw new ArgumentException("kMin[i] must exceed zero but not exceed kMax[i] and kMax[i] must not exceed n[i].");

			int[][][] c = new int[n.Length][][];
			int[] c_lengths = new int[n.Length];

			for (int i = 0; i < n.Length; i++)
			{
				c[i] = CombinationsCreate (n[i], kMin[i], kMax[i], true).ToArray ();
				c_lengths[i] = c[i].Length;
			}

			foreach (int[] indexes in CombinationsCreate(c_lengths, false))
			{
				int[][] result = new int[indexes.Length][];

				for (int i = 0; i < indexes.Length; i++)
					result[i] = clone ? ((int[])c[i][indexes[i]].Clone()) : c[i][indexes[i]];

				yield return result;
			}
		}

		/// <summary>
		/// Yields the strictly increasing k-tuples over 0..n-1 for each k from kMin to kMax,
		/// smaller k first and lexicographic within a k; for n = 4, k = 2 that is
		/// {0,1},{0,2},{0,3},{1,2},{1,3},{2,3}.
		/// </summary>
		public static IEnumerable<int[]> CombinationsCreate(int n, int kMin, int kMax, bool clone = true)
		{
			if (kMin <= 0)
				throw new ArgumentOutOfRangeException("kMin", kMin, "Minimum k must exceed zero.");

			if (kMax < kMin)
				throw new ArgumentOutOfRangeException("kMin", kMin, "Minimum k must not exceed the maximum k.");

			if (n < kMax)
				throw new ArgumentOutOfRangeException("kMax", kMax, "Maximum k must not exceed n");

			// This implementation is based on a similar framework, dual loop technique as the one
			// employed in the similar function above, which continually increments over indexes
			// but with an expansion into k-tuples (taking into account the special optimization
			// for k == 1)

			for (int k = kMin; k <= kMax; k++)
			{
				// Size one is produced directly, without the slot walk.
				if (k == 1)
				{
					for (int i = 0; i < n; i++)
						yield return new int[] { i };

					continue;
				}

				// With clone false this array is yielded for every tuple of this size; a new one
				// is made per k so its length matches.
				int[] indexes = new int[k];

				for (int i = 0; i < n; i++)
				{
					indexes[0] = i;
					int j = 1;

					// Each step sets indexes[j] to one more than the larger of itself and its
					// predecessor, so a freshly reset slot starts just after indexes[j-1] and a
					// live slot advances by one. Reaching n resets the slot to 0 and backs up;
					// once j returns to 0, the next first value is tried. Trace n = 4, k = 3 from
					// {0,1,3}: slot 2 hits 4 and resets, slot 1 becomes 2, slot 2 becomes 3,
					// giving {0,2,3}.
					while (j > 0)
						if ((indexes[j] = indexes[j] > indexes[j - 1] ? indexes[j] + 1 : indexes[j - 1] + 1) < n)
						{
							if (j == k - 1)
								yield return clone ? ((int[])indexes.Clone()) : indexes;
							else j++;
						}
						else indexes[j--] = 0;
				} // end for

				indexes = null;
			}
		}

		public static IEnumerable<int[]> CombinationsCreate(int n, int k, bool clone = true)
		{
			return CombinationsCreate(n, k, k, clone);
		}

		/// <summary>
		/// Yields every ordered selection of kMin to kMax distinct values from 0..n-1. Each
		/// subset's positions 0..k-1 are permuted and redirected through the subset, so every
		/// result is a new array even though the subset and position arrays are reused. The subset
		/// array is not advanced until its permutations are exhausted.
		/// </summary>
		public static IEnumerable<int[]> PermutationsCreate(int n, int kMin, int kMax)
		{
			foreach (int[] combination in CombinationsCreate(n, kMin, kMax, false))
				foreach (int[] permutation in PermutationsCreate(combination.Length, false).Redirect(combination))
					yield return permutation;
		}

		public static IEnumerable<int[]> PermutationsCreate(int n, int k)
		{
			return PermutationsCreate(n, k, k);
		}

		/// <summary>
		/// Builds permutations of 0..n-1 from those of 0..n-2. Each shorter one is extended n times
		/// by putting i first and writing n-1 wherever it held i. For n = 2, {0} gives {1,0} then
		/// {0,1}. The n! results are distinct, since the first entry and the remapped rest recover
		/// the shorter permutation.
		/// </summary>
		public static IEnumerable<int[]> PermutationsCreate(int n, bool clone = true)
		{
			if (n <= 0)
				yield break;

			if (n == 1)
			{
				yield return new int[1];
				yield break;
			}

			int m = n - 1;
			// Shared by every result at this level. With clone false the caller, including the
			// next level up, gets this same array and must read it before advancing.
			int[] indexes_tmp = new int[n];

			foreach (int[] indexes in PermutationsCreate(m, false))
				for (int i = m; i >= 0; i--)
				{
					indexes_tmp[0] = i;
					int j = 0;
					int k = 1;

					// When the comparison is false, j has already advanced, so indexes[j - 1] is
					// the element just compared.
					while (j < indexes.Length)
						indexes_tmp[k++] = indexes[j++] == i ? m : indexes[j - 1];

					yield return clone ? ((int[]) indexes_tmp.Clone()) : indexes_tmp;
				}
		}

		#endregion

		#region Private Worker Funcs

		/// <summary>
		/// Replaces each index by items[index]. An index outside 0..Count-1 gives default(T)
		/// instead of throwing. Every result is a new array, so reused index arrays from the
		/// generators can be passed in.
		/// </summary>
		public static IEnumerable<T[]> Redirect<T>(this IEnumerable<int[]> indexes, IList<T> items)
		{
			if (indexes == null)
				throw new ArgumentNullException("indexes");

			if (items == null)
				throw new ArgumentNullException("items");

			foreach (int[] index in indexes)
			{
				T[] result = new T[index.Length];

				for (int i = 0; i < index.Length; i++)
					result[i] = 0 <= index[i] && index[i] < items.Count ? items[index[i]] : default(T);

				yield return result;
			}
		}

		/// <summary>
		/// Looks each index up in redir first and uses that value as the position in items; a miss
		/// at either step gives default(T).
		/// </summary>
		public static IEnumerable<T[]> Redirect<T>(this IEnumerable<int[]> indexes, IList<int> redir, IList<T> items)
		{
			if (indexes == null)
				throw new ArgumentNullException("indexes");

			if (items == null)
				throw new ArgumentNullException("items");

			if (redir == null)
				throw new ArgumentNullException("redir");

			foreach (int[] index in indexes)
			{
				T[] result = new T[index.Length];

				for (int i = 0; i < index.Length; i++)
					result[i] = 0 <= index[i] && index[i] < redir.Count &&
						0 <= redir[index[i]] && redir[index[i]] < items.Count ?
						items[redir[index[i]]] : default(T);

				yield return result;
			}
		}

		/*
		 * Flattens nested index arrays into a single array of items, taking the items for the i-th
		 * inner index array from the i-th item collection.
		 */
		public static IEnumerable<T[]> Redirect<T>(this IEnumerable<int[][]> indexes, IList<IList<T>> items)
		{
			if (indexes == null)
				throw new ArgumentNullException("indexes");

			if (items == null)
				throw new ArgumentNullException("items");

			// Capacity hint: it starts at 16, then each list is sized to the previous result's
			// count, which avoids regrowth for same-shaped tuples.
			int c = 16;

			foreach (int[][] index in indexes)
			{
				List<T> result = new List<T>(c);

				for (int i = 0; i < index.Length; i++)
					for (int j = 0; j < index[i].Length; j++)
						result.Add(0 <= index[i][j] && index[i][j] < items[i].Count ? items[i][index[i][j]] : default(T));

				yield return result.ToArray();
				c = result.Count;
			}
		}

		#endregion

		#region Math Functions

		/// <summary>
		/// Returns ln(value!). It is exact from the table up to 20; above that it uses ln
		/// Γ(value+1) from the Lanczos approximation.
		/// </summary>
		public static double FactorialLn(int value)
		{
			if (value < 0)
				throw new ArgumentOutOfRangeException("value", value, "value Must be positive.");            

			if (value < factorialPrecomp.Length)
				return Math.Log((double)factorialPrecomp[value]);

			return gammaLn(value + 1d);
		}

		private static BigInteger _Factorial(int value)
		{
			if (value < 0)
				throw new ArgumentOutOfRangeException("value", value, "value Must be positive.");

			if (value < factorialPrecomp.Length)
				return (BigInteger)factorialPrecomp[value];

			// Above the table the product continues from 20!, e.g. 22! = 20! * 21 * 22.
			BigInteger result = (BigInteger)factorialPrecompLast;

			for (uint i = (uint)factorialPrecomp.Length; ((long) i) <= value; i++)
				result *= (BigInteger)i;

			return result;
		}

		/// <summary>
		/// Counts subsets of sizes kMin through kMax as the difference of two prefix sums. Example
		/// n = 4, kMin = 2, kMax = 3: the sum up to 3 is 1+4+6+4 = 15 and up to 1 is 5, leaving 10
		/// = 6 + 4. With kMin = 0 nothing is subtracted, since a prefix up to -1 would be rejected.
		/// </summary>
		public static BigInteger Combinations(int n, int kMin, int kMax)
		{
			if (kMin < 0)
				throw new ArgumentOutOfRangeException("kMin", kMin, "Minimum k must be positive.");

			if (kMax < kMin)
				throw new ArgumentOutOfRangeException("kMin", kMin, "Minimum k must not exceed the maximum k.");

			if (n < kMax)
				throw new ArgumentOutOfRangeException("kMax", kMax, "Maximum k must not exceed n.");

			return binomialCoefficientSum(n, kMax) - (kMin == 0 ? (BigInteger) 0 : binomialCoefficientSum(n, kMin - 1));
		}

		public static BigInteger Combinations(int n, int k)
		{
			return binomialCoefficient(n, k);
		}

		/// <summary>
		/// Computes n!/(n-k)!; for example n = 5, k = 2 gives 120 / 6 = 20.
		/// </summary>
		private static BigInteger _Permutations(int n, int k)
		{
			if (k < 0 || n < k)
				throw new ArgumentOutOfRangeException("k", k, "k Must be positive but not exceed n.");

			return Combinatoric.factorial(n) / Combinatoric.factorial(n - k);
		}

		/// <summary>
		/// Adds C(n, kMax), C(n, kMax-1), ... down to C(n, 0); for example n = 4, kMax = 2 gives 6
		/// + 4 + 1 = 11.
		/// </summary>
		private static BigInteger _BinomialCoefficientSum(int n, int kMax)
		{
			if (kMax < 0 || n < kMax)
				throw new ArgumentOutOfRangeException("kMax", kMax, "Maximum k must be positive but not exceed n.");

			BigInteger result = (BigInteger) 0;

			while (kMax >= 0)
				result += binomialCoefficient(n, kMax--);

			return result;
		}

		private static BigInteger _BinomialCoefficient(int n, int k)
		{
			if (k < 0 || n < k)
				throw new ArgumentOutOfRangeException("k", k, "k Must be positive but not exceed n.");

			if (k == 0 || k == n)
				return (BigInteger) 1;

			// C(n, k) = C(n, n-k), and using the smaller k shortens the loop.
			if (k * 2 > n)
				k = n - k;

			// After step i, result equals C(n-k+i, i), so each division by i is exact. Trace n =
			// 5, k = 2: it starts at 4, then 4 * 5 / 2 = 10.
			BigInteger result = (BigInteger)(n - k + 1);
			BigInteger div = result;

			for (uint i = 2; ((long)i) <= k; i++)
			{
				div++;
				result *= div;
				result /= (BigInteger)i;
			}

			return result;
		}

		/// <summary>
		/// Gives ln C(n, k) from three log-factorials, usable where C(n, k) itself is large, at the
		/// cost of rounding.
		/// </summary>
		public static double BinomialCoefficientLn(int n, int k)
		{
			if (k < 0 || n < k)
				throw new ArgumentOutOfRangeException("k", k, "k Must be positive but not exceed n.");

			return FactorialLn(n) - FactorialLn(k) - FactorialLn(n - k);
		}

		/// <summary>
		/// Lanczos approximation with g = 607/128 and 15 coefficients. The sum x is the series
		/// factor in Γ(a+1) = sqrt(2π) t^(a+0.5) e^(-t) x with t = a + g + 0.5; dividing x by a
		/// inside the last log turns this into ln Γ(a).
		/// </summary>
		private static double _GammaLn(double a)
		{
			if (double.IsNaN(a) || a <= 0d)
				throw new ArgumentOutOfRangeException("a", a, "a Must be positive real values.");

			// See: https://en.wikipedia.org/wiki/Lanczos_approximation

			double g = 4.7421875;
			double x, t;

			// sum least significant terms first for accuracy in a double
			x = 0;

			for (int i = lanczos.Length - 1; i > 0; --i)
				x += lanczos[i] / (a + i);

			x += lanczos[0];
			t = a + g + 0.5;

			return (a + 0.5) * Math.Log(t) - t + HALF_LOG_2_PI + Math.Log(x / a);
		}

		/// <summary>
		/// Positive a goes through ln Γ and exp. Otherwise it uses the reflection Γ(a) = π /
		/// (sin(πb) Γ(b)) with b = 1 - a ≥ 1, which holds because sin(π(1-a)) = sin(πa). Example a
		/// = -0.5: b = 1.5, sin(1.5π) = -1 and Γ(1.5) ≈ 0.886, giving about -3.545.
		/// </summary>
		private static double _Gamma(double a)
		{
			if (double.IsNaN(a))
				throw new ArgumentOutOfRangeException("a", a, "a Must be real valued.");

			// See: https://en.wikipedia.org/wiki/Lanczos_approximation
			// See: http://en.wikipedia.org/wiki/Gamma_function#Computation_of_the_gamma_function

			if (0.0 < a)
				return Math.Exp(gammaLn(a));

			double b = 1.0 - a;
			double sinPib = Math.Sin(Math.PI * b);

			// A non-positive integer a is a pole and gives NaN.
			if (a == Math.Floor(a))
				return double.NaN; // nan

			return Math.PI / (sinPib * Math.Exp(gammaLn(b))); // use reflection formula
		}

        #endregion

        #region Memoized Math Functions

		/// <summary>
		/// These wrappers expose the delegate fields; argument checks happen in the workers behind
		/// them.
		/// </summary>
		public static BigInteger Factorial(int value)
        {
            return factorial(value);
        }

        public static BigInteger Permutations(int n, int k)
        {
            return permutations(n, k);
        }

        public static BigInteger BinomialCoefficientSum(int n, int kMax)
        {
            return binomialCoefficientSum(n, kMax);
        }

        public static BigInteger BinomialCoefficient(int n, int k)
        {
            return binomialCoefficient(n, k);
        }

        public static double GammaLn(double a)
        {
            return gammaLn(a);
        }

        public static double Gamma(double a)
        {
            return gamma(a);
        }

        #endregion
    }
}
