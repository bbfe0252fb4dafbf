namespace SELROTEC.GALMEREX.Fractal.MeasurementImport
{
	/// <summary>
	/// Interface to all measurement inputs from foreign instruments.
	/// </summary>
	public interface IMeasurementImport
	{
		/// <summary>
		/// Parses a stream into measurements; the ignoreErrors overload lets the caller skip bad
		/// records.
		/// </summary>
		System.Collections.Generic.List<Data.Measurement> CreateMeasurement (System.IO.Stream stream);		

		System.Collections.Generic.List<Data.Measurement> CreateMeasurement (System.IO.Stream stream, bool ignoreErrors);

		string DialogFilter { get; }
	}
}
