using AN.Serialization.Instruments.Variable;
using AN.Drivers.Variable.WebClient.Models;
using AN.Drivers.Variable.Interfaces;
using System;
using System.Threading.Tasks;

namespace AN.Drivers.Variable.WebClient
{
	/// <summary>
	///     Defines a client able to communicate with Ixriza Network Portal through HTTP
	/// </summary>
	public interface IVariableWebClient : IDisposable
	{
		/// <summary>
		///     Performs an HTTP GET request to the service endpoint that will verify if the connection is available and works as
		///     expected
		/// </summary>
		/// <returns>True if the endpoint is available and verifies that the HTTP connection works; false if not</returns>
		Task<WebClientResponse> GetIsConnectionOkayAsync();

		/// <summary>
		///     Performs an HTTP POST request to the service endpoint that will submit the provided data as a calibration event
		/// </summary>
		/// <param name="calibrationMeasurement">
		///     The measurement data that is the latest calibration performed at the time of submitting
		///     data
		/// </param>
		/// <param name="status">The instrument status for the device at the time of submitting data</param>
		/// <param name="statistics">The diagnostics and statistics for the device at the time of submitting data</param>
		/// <returns>
		///     A WebClientResponse indicating if the operation was successful or not and any error message the service might have
		///     returned
		/// </returns>
		Task<WebClientResponse> PostCalibrationDataAsync( CallabexMeasurement calibrationMeasurement, IVariableInstrumentStatus status,
			IVariableDeviceStatistics statistics );
	}
}
