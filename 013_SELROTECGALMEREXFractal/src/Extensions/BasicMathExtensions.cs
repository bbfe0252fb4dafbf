/*
 * Integer arithmetic helpers: counting set bits, least common multiples computed through greatest
 * common divisors, and splitting a double into a whole part and a reduced fraction whose
 * denominator divides the type's maximum value.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	public static class BasicMathExtensions
	{
		/// <summary>
		/// Counts the number of 1 bits in an integer
		/// </summary>
		public static int CountBits(this int value)
		{
			int result = value & 0x1;
			// The uint cast makes the shift logical, so negative inputs also end; 6 starts at 0,
			// then 3 adds 1, then 1 adds 1, for a result of 2.
			while ((value = (int)((uint)value >> 1)) != 0)
			{
				result += (value & 0x1);
			}
			return result;
		}

		/// <summary>
		/// Dividing b by the GCD before multiplying keeps the product small; LCM(4, 6) = 4 * (6 /
		/// 2) = 12.
		/// </summary>
		public static long LCM(this int a, int b) { return (long)a * (b / a.GCD(b)); }

		public static long LCM(this long a, long b) { return a * (b / a.GCD(b)); }

		public static int LCM(this byte a, byte b) { return a * (b / a.GCD(b)); }

		[CLSCompliant(false)]
		public static ulong LCM(this uint a, uint b) { return (ulong)a * (b / a.GCD(b)); }

		[CLSCompliant(false)]
		public static ulong LCM(this ulong a, ulong b) { return a * (b / a.GCD(b)); }

		/// <summary>
		/// Euclid by recursion: GCD(12, 18) → (18, 12) → (12, 6) → (6, 0) = 6.
		/// </summary>
		public static int GCD(this int a, int b) { return b == 0 ? a : b.GCD(a % b); }

		public static long GCD(this long a, long b) { return b == 0 ? a : b.GCD(a % b); }

		/// <summary>
		/// Binary GCD, repeated for uint and ulong: shared factors of two are counted in i, then
		/// the odd a and b are reduced by halved differences until b is 0, and a is shifted back by
		/// i; GCD(12, 18) ends with 3 &lt;&lt; 1 = 6. A zero input returns the other input.
		/// </summary>
		public static byte GCD(this byte a, byte b)
		{
			if (a == 0 || b == 0) return (byte)(a|b);
			byte i = 0;
			while (((a | b) & 1) == 0) { a >>= 1; b >>= 1; i++; }
			while ((a & 1) == 0) a >>= 1;
			do	{ while ((b & 1) == 0) b >>= 1;	if (a < b) b -= a; else { var t = a - b; a = b; b = (byte)t; } b >>= 1; }
			while (b != 0);
			return (byte)(a << i);
		}

		[CLSCompliant(false)]
		public static uint GCD(this uint a, uint b)
		{
			if (a == 0 || b == 0) return (uint)(a|b);
			int i = 0;
			while (((a | b) & 1) == 0) { a >>= 1; b >>= 1; i++; }
			while ((a & 1) == 0) a >>= 1;
			do	{ while ((b & 1) == 0) b >>= 1;	if (a < b) b -= a; else { var t = a - b; a = b; b = t; } b >>= 1;   } 
			while (b != 0);
			return a << i;
		}

		[CLSCompliant(false)]
		public static ulong GCD(this ulong a, ulong b)
		{
			if (a == 0 || b == 0) return a | b;
			int i = 0;
			while (((a | b) & 1) == 0) { a >>= 1; b >>= 1; i++; }
			while ((a & 1) == 0) a >>= 1;
			do	{ while ((b & 1) == 0) b >>= 1;	if (a < b) b -= a; else { var t = a - b; a = b; b = t; } b >>= 1; } 
			while (b != 0);
			return a << i;
		}

		/// <summary>
		/// i truncates toward zero; for a whole number the fraction is 0, GCD(0, max) = max, so num
		/// is 0 and den is 1.
		/// </summary>
		public static void Fractionate(this double v, out int i, out int num, out int den)
		{
			i = (int)Math.Truncate(v);
			var d = v - i;
			var gcd = GCD((int)(d * 2147483647D), 2147483647);
			den = 2147483647 / gcd;
			num = (int)(d * den);
		}

		[CLSCompliant(false)]
		public static void Fractionate(this double v, out int i, out uint num, out uint den)
		{
			i = (int)Math.Truncate(v);
			var d = v - i;
			var gcd = GCD((uint)(d * 4294967295), 4294967295);
			den = 4294967295 / gcd;
			num = (uint)(d * den);
		}

		public static void Fractionate(this double v, out long i, out long num, out long den)
		{
			i = (long)Math.Truncate(v);
			var d = v - i;
			var gcd = GCD((long)(d * 9223372036854775807), 9223372036854775807);
			den = 9223372036854775807 / gcd;
			num = (long)(d * den);
		}

		[CLSCompliant(false)]
		public static void Fractionate(this double v, out long i, out ulong num, out ulong den)
		{
			i = (long)Math.Truncate(v);
			var d = v - i;
			var gcd = GCD((ulong)(d * 18446744073709551615), 18446744073709551615);
			den = 18446744073709551615 / gcd;
			num = (ulong)(d * den);
		}
	}
}
