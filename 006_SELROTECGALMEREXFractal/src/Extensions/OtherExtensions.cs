namespace SELROTEC.GALMEREX.Fractal.Extensions {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using SELROTEC.GALMEREX.Fractal;
	using SELROTEC.GALMEREX.Fractal.Optimizers;

	/// <summary>
	/// Fractal Verbatim: A library of mindless routines.
	/// </summary>
	public static class OtherExtensions {
		/// <summary>
		/// Pick a random item from <paramref name="items" />.
		/// </summary>
		public static Boolean Random<T>(this IEnumerable<T> items, out T result) {
			// The k-th item replaces the current pick when Next(k) returns 0. If that happens with
			// chance 1/k, each of n items ends up picked with chance 1/n, after a single pass over
			// the sequence.
			var count = 0;
			result = default(T);

			foreach (var t in items) {
				if (Randomizer.Default.Next(++count) == 0) {
					result = t;
				}
			}

			// An empty sequence leaves result at default(T) and returns false.
			return count > 0;
		}

		/// <summary>
		/// Interpret the optimization information.
		/// </summary>
		/// <param name="info">
		/// The information.
		/// </param>
		/// <returns>
		/// <c>true</c> if <paramref name="info" /> indicates a working or
		/// converged optimization; otherwise, <c>false</c>.
		/// </returns>
		public static Boolean Okay(this MinimizationInfo info) {
			// Interpret the results.
			if ((info & MinimizationInfo.ActiveConstraintsDependency) != 0
				|| (info & MinimizationInfo.FalseStart) != 0
				|| (info & MinimizationInfo.HugeStartResidual) != 0
				|| (info & MinimizationInfo.NoIterations) != 0
				|| (info & MinimizationInfo.IncorrectPartialDerivative) != 0
				|| (info & MinimizationInfo.IncorrectCount) != 0
				|| (info & MinimizationInfo.IncorrectParameter) != 0
				|| (info & MinimizationInfo.IncorrectEpsF) != 0
				|| (info & MinimizationInfo.IncorrectEpsG) != 0
				|| (info & MinimizationInfo.IncorrectEpsX) != 0
				|| (info & MinimizationInfo.IncorrectDelegate) != 0
				|| (info & MinimizationInfo.IncorrectInput) != 0
				|| (info & MinimizationInfo.MoreParametersThanTargets) != 0
				|| (info & MinimizationInfo.Spooky) != 0) {
				// Error flags are tested before success flags, so a status that combines an error
				// with convergence counts as a failure.
				return false;

			}

			if ((info & MinimizationInfo.ConvergenceOnFunction) != 0
				|| (info & MinimizationInfo.ConvergenceOnParameter) != 0
				|| (info & MinimizationInfo.ConvergenceOnGradient) != 0
				|| (info & MinimizationInfo.ConvergenceConstraintActive) != 0
				|| (info & MinimizationInfo.ConvergenceConstraintsActive) != 0
				|| (info & MinimizationInfo.ConvergenceAllConstraintsActive) != 0
				|| (info & MinimizationInfo.MaximumIterations) != 0
				|| (info & MinimizationInfo.MaximumBisections) != 0
				|| (info & MinimizationInfo.MaximumTime) != 0) {
				return true;
			}

			// Working only counts as a success when no other flag is set.
			return info == MinimizationInfo.Working;
		}

		/// <summary>
		/// Recurse the given action over the enumerable. This is basically a
		/// depth-first traversal.
		/// </summary>
		/// <param name="action">
		/// The action.
		/// </param>
		/// <typeparam name="T">
		/// The type of items in the enumerable.
		/// </typeparam>
		/// <returns>
		/// A delegate that carries out the iteration.
		/// </returns>
		public static Action<T> Recurse<T>(this Action<T> action) where T : IEnumerable<T> {
			// Set to null first so the lambda below can call itself through this variable.
			Action<T> recurse = null;

			recurse = enumerable => {
				// The action runs on a node before any of its children, and null children are
				// skipped.
				action(enumerable);

				foreach (var item in enumerable) {
					if (item != null) {
						recurse(item);
					}
				}
			};

			// A null root is ignored rather than passed to the action.
			return enumerable => {
				if (enumerable != null) {
					recurse(enumerable);
				}
			};
		}

		/// <summary>
		/// Check if a value is the member of a list of values.
		/// </summary>
		public static Boolean In<T>(this T value, params T[] values) {
			// A null or empty list never contains the value.
			if (values == null || values.Length == 0) {
				return false;
			}

			foreach (var potential in values) {
				if (potential.Equals(value)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Converts the string representation of a number to its double
		/// equivalent. A return value indicates whether the conversion
		/// succeeded or failed.
		/// </summary>
		/// <param name="s">
		/// A string that contains a number to convert.
		/// </param>
		/// <param name="style">
		/// A bitwise combination of enumeration values that indicates the
		/// permitted format of s. A typical value to specify is
		/// <see cref="NumberStyles.Any"/>.
		/// </param>
		/// <param name="culture">
		/// An object that supplies culture-specific formatting information
		/// about s.
		/// </param>
		/// <param name="result">
		/// When this method returns, contains the double-precision floating
		/// point number equivalent to the numeric value or symbol that is
		/// contained in s, if the conversion succeeded, or is 0if the
		/// conversion failed. This parameter is passed uninitialized; any
		/// value originally supplied in result will be overwritten.
		/// </param>
		/// <returns>
		/// true if s was converted successfully; otherwise, false.
		/// </returns>
		/// <remarks>
		/// Now properly treats the abbreviated percentage as a percentage not
		/// a double!
		/// </remarks>
		public static Boolean TryParsePercentage(
			this String s,
			NumberStyles style,
			CultureInfo culture,
			out Double result)
		{
			try {
				// A string without the culture's percent symbol is rejected rather than read as a
				// plain number.
				if (culture != null
					&& !String.IsNullOrEmpty(s)
					&& s.Contains(culture.NumberFormat.PercentSymbol))
				{
					// Trimming first puts a trailing symbol at the last position, which the check
					// below relies on.
					s = s.Trim();

					if (!culture.IsNeutralCulture && s.Length > 0) {
						switch (culture.NumberFormat.PercentPositivePattern) {
							// n %
							case 0:
							// n%
							case 1: {
								if (s.LastIndexOf(culture.NumberFormat.PercentSymbol, StringComparison.CurrentCultureIgnoreCase) == s.Length - 1) {
									s = s.Substring(0, s.Length - 1).Trim();
								}

								break;
							}

							// % n
							case 2:
							// %n
							case 3: {
								if (s.IndexOf(culture.NumberFormat.PercentSymbol, StringComparison.CurrentCultureIgnoreCase) == 0) {
									s = s.Substring(1).Trim();
								}

								break;
							}
						}
					}

					// The value is returned as written, so "12.5 %" gives 12.5, not 0.125.
					result = Convert.ToDouble(s, culture);
					return true;
				}
			}
			catch (ArgumentOutOfRangeException) {
			}
			catch (ArgumentNullException) {
			}
			catch (FormatException) {
			}
			catch (OverflowException) {
			}

			// Parse failures end up here and give 0 and false. Other exception types still
			// propagate.
			result = 0d;
			return false;
		}
	}
}
