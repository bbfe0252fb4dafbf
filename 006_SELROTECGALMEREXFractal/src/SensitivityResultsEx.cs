using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a sensitivity results structure.
	/// </summary>
	public struct SensitivityResultsEx
	{
		/// <summary>
		/// Gets the partial sensitivity IO formulation.
		/// </summary>
		public GeometriesBase<SortedList<string, KeyValuePair<double, Compair<Lab>>>> PartialSensitivity
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the overall sensitivity IOF.
		/// </summary>
		public GeometriesBase<double> OverallSensitivity
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the overall correctability IOF.
		/// </summary>
		public GeometriesBase<double> OverallCorrectability
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SensitivityResultsEx"/> struct.
		/// </summary>
		/// <param name="partialSensitivity">The partial sensitivity IOF.</param>
		/// <param name="overallSensitivity">The overall sensitivity IOF.</param>
		/// <param name="overallCorrectability">The overall correctability IOF.</param>
		/// <exception cref="T:ArgumentNullException" accessor="set">
		/// <paramref name="partialSensitivity"/> is <c>null</c>.
		/// -or-
		/// <paramref name="overallSensitivity"/> is <c>null</c>.
		/// -or-
		/// <paramref name="overallCorrectability"/> is <c>null</c>.
		/// </exception>
		public SensitivityResultsEx(GeometriesBase<SortedList<string, KeyValuePair<double, Compair<Lab>>>> partialSensitivity, GeometriesBase<double> overallSensitivity, GeometriesBase<double> overallCorrectability)
			: this()
		{
			// All three results are required, so a constructed value never holds null results; the
			// default struct value bypasses these checks and leaves them all null.
			if (partialSensitivity == null)
				throw new ArgumentNullException("partialSensitivity");
			if (overallSensitivity == null)
				throw new ArgumentNullException("overallSensitivity");
			if (overallCorrectability == null)
				throw new ArgumentNullException("overallCorrectability");

			// Each partial entry pairs a value with a Compair of Lab, unlike SensitivityResults,
			// which keeps a plain double per key.
			PartialSensitivity = partialSensitivity;
			OverallSensitivity = overallSensitivity;
			OverallCorrectability = overallCorrectability;
		}
	}
}
