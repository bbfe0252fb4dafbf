using System.Net;
using AN.Drivers.Variable.WebClient.DTOs.Responses;

namespace AN.Drivers.Variable.WebClient.Internal
{
	/// <summary>
	///     Class with an abstraction layer for the data gotten from the service
	/// </summary>
	internal class ApiResponse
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
		///     The raw HTTP Response content as given by Ixriza Network
		/// </summary>
		public string Content { get; set; }

		/// <summary>
		/// Null whenever the body could not be parsed or the status was not a success.
		/// </summary>
		public EventDataResponse EventData { get; set; }

		/// <summary>
		///     Initializes a new ApiResponse instance
		/// </summary>
		/// <param name="isSuccessful">Indicates if the response gotten from the service was a successful response</param>
		/// <param name="statusCode">The HttpStatusCode of the response as given by Ixriza Newtowrk</param>
		/// <param name="content">The raw HTTP Response content as given by Ixriza Network</param>
		public ApiResponse( bool isSuccessful, HttpStatusCode statusCode, string content )
			: this( isSuccessful, statusCode, content, null )
		{
		}

		/// <summary>
		///     Initializes a new ApiResponse instance
		/// </summary>
		/// <param name="isSuccessful">Indicates if the response gotten from the service was a successful response</param>
		/// <param name="statusCode">The HttpStatusCode of the response as given by Ixriza Newtowrk</param>
		/// <param name="content">The raw HTTP Response content as given by Ixriza Network</param>
		/// <param name="eventData">The already deserialized event_data response</param>
		public ApiResponse( bool isSuccessful, HttpStatusCode statusCode, string content, EventDataResponse eventData )
		{
			IsSuccessful = isSuccessful;
			StatusCode = statusCode;
			// Holds either the raw body or a composed error message, depending on which path in
			// VariableWebClient built this response.
			Content = content;

			// EventData stays null when the three-argument constructor is used.
			EventData = eventData;
		}
	}
}
