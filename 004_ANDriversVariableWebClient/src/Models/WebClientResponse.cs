using System.Net;
using AN.Drivers.Variable.WebClient.Internal;

namespace AN.Drivers.Variable.WebClient.Models
{
	/// <summary>
	///     The response of an IVariableWebClient method
	/// </summary>
	public class WebClientResponse
	{
		/// <summary>
		///     Indicates if the response gotten from the service was a successful response
		/// </summary>
		public bool IsSuccessful { get; set; }
		
		/// <summary>
		///     The HttpStatusCode of the response as given by Ixriza Newtowrk
		/// </summary>
		public HttpStatusCode StatusCode { get; set; }

		/// <summary>
		///     The error message if any as gotten from Ixriza Network.
		///     This property will be null when IsSuccessful is true.
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		///     Creates a new WebClientResponse from an ApiResponse instance
		/// </summary>
		/// <param name="response">The ApiResponse instance to use as source</param>
		/// <returns>A new WebClientResponse instance</returns>
		internal static WebClientResponse FromApiResponse( ApiResponse response )
			=> new WebClientResponse
			{
				IsSuccessful = response.IsSuccessful,
				StatusCode = response.StatusCode,
				ErrorMessage = response.IsSuccessful ? null : response.Content
			};
	}
}
