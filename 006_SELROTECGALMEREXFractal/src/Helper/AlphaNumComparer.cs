using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
    /// <summary>
	/// Compares two strings by their actual contents instead of using ASCII sorting.
	/// Example: The string "10" will be compared to "2" correctly instead of returning
	/// that "10" comes before "2" because "1" comes before "2".
	/// </summary>
	public class AlphanumComparer : IComparer<string>
	{
        /// <summary>
        /// Default AlphaNum comparer
        /// </summary>
        public static readonly IComparer<string> Default = new AlphanumComparer();

		/// <summary>
		/// Compare two strings
		/// </summary>
		/// <param name="x">String to compare</param>
		/// <param name="y">String to compare</param>
		/// <returns>An int greater than, equal to, or less than zero, if x is greater than, equal to, or less than y</returns>
		public int Compare(string x, string y)
		{
			// A null on either side compares as equal, giving 0.
			if (x == null)
				return 0;
			if (y == null)
				return 0;

			int len1 = x.Length;
			int len2 = y.Length;
			int marker1 = 0;
			int marker2 = 0;

			while (marker1 < len1 && marker2 < len2)
			{
                // Walk through two the strings with two markers.
				char ch1 = x[marker1];
				char ch2 = y[marker2];

				// Each chunk buffer is as long as its whole string, since one chunk can run to the
				// end of it.
				char[] space1 = new char[len1];
				int loc1 = 0;
				char[] space2 = new char[len2];
				int loc2 = 0;

                // Move marker1 to space1
				do
				{
					// A chunk continues while each character matches its first one in being a
					// digit or not: "abc123x" splits into "abc", "123" and "x".
					space1[loc1++] = ch1;
					marker1++;

					if (marker1 >= len1)
						break;

					ch1 = x[marker1];
				} while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

                // Move marker2 to space2
				do
				{
					space2[loc2++] = ch2;
					marker2++;

					if (marker2 >= len2)
						break;

                    ch2 = y[marker2];
				} while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

                // Convert the chunks to strings
				string str1 = new string(space1);
				string str2 = new string(space2);

				int result;

				if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
				{
					// Digit chunks compare by value, so "file2" sorts before "file10" and "007"
					// equals "7". Digit runs of any length compare without parsing to a number.
					string num1 = new string(space1, 0, loc1).TrimStart('0');
					string num2 = new string(space2, 0, loc2).TrimStart('0');
					result = num1.Length != num2.Length ? num1.Length.CompareTo(num2.Length) : string.CompareOrdinal(num1, num2);
				}
				else
				{
					// Text chunks, or a text chunk against a digit chunk, use current-culture
					// ordering, so results can differ between cultures.
					result = string.Compare(str1, str2, StringComparison.CurrentCulture);
				}

                // If they differ return the difference, else continue the loop
				if (result != 0)
					return result;
			}

            // If the strings match then the length is what differs
			return len1 - len2;
		}

	}
}
