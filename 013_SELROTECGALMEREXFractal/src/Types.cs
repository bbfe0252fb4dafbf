using System;
using System.Collections;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	#region enum Availability
	/// <summary>
	/// Lifecycle stage of a feature, from planning to removal.
	/// </summary>
	public enum Availability
	{
		/// <summary>
		///		basically not existing, documentation, early planning, ...
		/// </summary>
		Prenatal,
		/// <summary>
		///		defectively alive, not yet fully implemented
		/// </summary>
		Alive,
		/// <summary>
		///		has been marked to get deprecated
		/// </summary>
		Dying,
		/// <summary>
		///		deprecated, should no longer be used, should fail on use
		/// </summary>
		Dead,
		/// <summary>
		///		deauthorized, but there is still code that depends on it, try to get rid of it
		/// </summary>
		Undead,
		/// <summary>
		///		just a structure or placeholder that does nothing, should not be used
		/// </summary>
		Ghost,
		/// <summary>
		///		always available, no restriction (IngredientInfo shows every other stage)
		/// </summary>
		Always
	}
	#endregion

	/// <summary>
	/// Legacy measurement shapes are kept only for existing callers. Each Geo list pairs an int key
	/// with a double value for that geometry.
	/// </summary>
	[Obsolete("Use the concrete class: SELROTEC.GALMEREX.Fractal.Instruments.AM3Measurement")]
	public interface IAM3Measurement
	{
		int VisualCoarseness { get; }
		IEnumerable<KeyValuePair<int, double>> Geo25 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo45 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo110 { get; }
	}

	[Obsolete("Use the concrete class: SELROTEC.GALMEREX.Fractal.Instruments.AutomatchicVisionMeasurement")]
	public interface IAutomatchicVisionMeasurement
	{
		int VisualCoarseness { get; }
		IEnumerable<KeyValuePair<int, double>> Geo25 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo45 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo110 { get; }
	}

	[Obsolete("Use the concrete class: SELROTEC.GALMEREX.Fractal.Instruments.AM6iMeasurement")]
	public interface IAM6iMeasurement
	{
		IEnumerable<KeyValuePair<int, double>> Geo15Neg { get; }
		IEnumerable<KeyValuePair<int, double>> Geo15Pos { get; }
		IEnumerable<KeyValuePair<int, double>> Geo25 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo45 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo75 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo110 { get; }
		float? DiffuseCoarseness { get; }
		float? Coarseness { get; }
		float? Glints25 { get; }
		float? Glints45 { get; }
		float? Glints75 { get; }
	}

	[Obsolete("Use the concrete class: SELROTEC.GALMEREX.Fractal.Instruments.BYKmaciMeasurement")]
	public interface IBYKmaciMeasurement
	{
		IEnumerable<KeyValuePair<int, double>> Geo15Neg { get; }
		IEnumerable<KeyValuePair<int, double>> Geo15Pos { get; }
		IEnumerable<KeyValuePair<int, double>> Geo25 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo45 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo75 { get; }
		IEnumerable<KeyValuePair<int, double>> Geo110 { get; }
		float? DiffuseCoarseness { get; }
		float? Coarseness { get; }
		float? Glints25 { get; }
		float? Glints45 { get; }
		float? Glints75 { get; }
		float? Graininess { get; }
		float? SparklingGrade15 { get; }
		float? SparklingIntensity15 { get; }
		float? SparklingArea15 { get; }
		float? SparklingGrade45 { get; }
		float? SparklingIntensity45 { get; }
		float? SparklingArea45 { get; }
		float? SparklingGrade75 { get; }
		float? SparklingIntensity75 { get; }
		float? SparklingArea75 { get; }
		float? IntEmission { get; }
	}

	#region enum ColorGroup
	/// <summary>
	/// The numbers are explicit and not in name order. Compare by value, never by position, and
	/// keep the values unchanged.
	/// </summary>
	public enum ColorGroup
	{
		/// <summary>
		/// Unknown is the default value of the enum, zero.
		/// </summary>
		Unknown = 0,
		None = 1,
		Black = 35,
		Grey = 78,
		White = 164,
		Magenta = 107,
		Cyan = 48,
		Yellow = 166,
		Red = 141,
		Green = 79,
		Blue = 37,
		Purple = 140,
		Brown = 39,
		Orange = 127,
		Turquoise = 161,
		Beige = 33,
		BlueGreen = int.MaxValue,
	}
	#endregion

}
