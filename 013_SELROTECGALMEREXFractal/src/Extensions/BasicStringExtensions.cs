using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	/// <summary>
	/// String joins for flat or nested sequences.
	/// </summary>
	public static class BasicStringExtensions
	{
		/// <summary>
		/// Joins a list of values together, using the selected separators and ignoring any nulls
		/// </summary>
		/// <param name="values">List of values</param>
		/// <param name="separators">Array of separators. Use "" for no separator, { "", "" } is the same.</param>
		/// <returns>Joined string</returns>
		public static string Join(this IEnumerable values, params string[] separators)
		{
			StringBuilder sb = new StringBuilder();
			join(sb, values, separators, 0);
			return sb.ToString();
		}
		/// <summary>
		/// Single-level join. converter is called once per item, and the separator goes only
		/// between items.
		/// </summary>
		public static string Join<T>(this IEnumerable<T> values, string separator, Func<T, string> converter)
		{
			StringBuilder sb = new StringBuilder();
			bool sep = false;
			foreach (var o in values)
			{
				if (sep) sb.Append(separator);
				sb.Append(converter(o));
				sep = true;
			}
			return sb.ToString();
		}
		private static void join(StringBuilder sb, IEnumerable values, string[] separators, int level)
		{
			// Taking the separator and then incrementing level makes nested sequences use the next
			// separator.
			string s = level < separators.Length ? separators[level++] : " ";
			var enumerator = values.GetEnumerator();
			if (enumerator.MoveNext())
			{
				// Strings are enumerable but are appended whole, not split into characters.
				if (enumerator.Current is IEnumerable && !(enumerator.Current is string))
				{
					join(sb, (IEnumerable)enumerator.Current, separators, level);
				}
				else
				{
					// A null item appends nothing, but the separators around it are still written.
					sb.Append(enumerator.Current);
				}
				while (enumerator.MoveNext())
				{
					sb.Append(s);
					if (enumerator.Current is IEnumerable && !(enumerator.Current is string))
					{
						join(sb, (IEnumerable)enumerator.Current, separators, level);
					}
					else
					{
						sb.Append(enumerator.Current);
					}
				}
			}
		}
	}

}
