using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace AN.Drivers.Variable.WebClient
{
	/// <summary>
	///     Interface for a class able to interact with Ixriza Network over HTTP
	/// </summary>
	public interface IVariableHttpClient : IDisposable
	{
		/// <summary>
		///     Performs an HTTP GET request to the service
		/// </summary>
		/// <returns>The HttpResponseMessage as received from the service</returns>
		Task<HttpResponseMessage> SendGetAsync();

		/// <summary>
		///     Performs an HTTP POST request to the service, submitting the speccifed serialized JSON input
		/// </summary>
		/// <param name="json">The serialized json string to send as the HTTP POST payload</param>
		/// <returns>The HttpResponseMessage as received from the service</returns>
		Task<HttpResponseMessage> SendDataAsync( string json );
	}
}
