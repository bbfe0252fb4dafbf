/*
 * Boolean folds and lazy element-wise maps over sequences. XOr folds to parity, while And and Or
 * stop at the first deciding element. An empty sequence gives false for XOr and Or, and true for
 * And.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	public static class BinaryOperationExtensions
	{
		#region XOr
		public static bool XOr(this IEnumerable<bool> a)
		{
			bool v = false;
			foreach (var a0 in a) v ^= a0;
			return v;
		}
		public static IEnumerable<bool> XOr(this IEnumerable<bool> a, bool b)
		{
			foreach (var a0 in a) yield return a0 ^ b;
		}
		#endregion
		#region Not
		public static IEnumerable<bool> Not(this IEnumerable<bool> a)
		{
			foreach (var a0 in a) yield return !a0;
		}
		#endregion
		#region And
		public static bool And(this IEnumerable<bool> a)
		{
			foreach (var a0 in a) if (!a0) return false;
			return true;
		}
		#endregion
		#region Or
		public static bool Or(this IEnumerable<bool> a)
		{
			foreach (var a0 in a) if (a0) return true;
			return false;
		}
		#endregion
	}
}
