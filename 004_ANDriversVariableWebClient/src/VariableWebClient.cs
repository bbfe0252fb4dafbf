using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.WebClient.DTOs.Responses;
using AN.Drivers.Variable.WebClient.Internal;
using AN.Serialization.Instruments.Variable;
using AN.Drivers.Variable.WebClient.Models;

namespace AN.Drivers.Variable.WebClient
{
	/// <summary>
	///     Implementation of an IVariableWebClient able to communicate to Ixriza Netwrok through HTTP
	/// </summary>
	public sealed class VariableWebClient : IVariableWebClient
	{
		private readonly IVariableHttpClient _variableHttpClient;

		/// <summary>
		///     Initializes a new VariableWebClient instance
		/// </summary>
		/// <param name="factory">Instance of IHttpClientFactory that can be used to create an HttpClient instance</param>
		/// <param name="baseAddress">Base HTTP URL to use</param>
		/// <param name="apiKey">API Key that should be authorized at Ixriza Network</param>
		public VariableWebClient( IHttpClientFactory factory, Uri baseAddress, string apiKey )
		{
			_variableHttpClient = new VariableHttpClient( factory.CreateClient(), baseAddress, apiKey );
		}

		/// <summary>
		///     Initializes a new VariableWebClient instance
		/// </summary>
		/// <param name="client">Instance of HttpClient that should be used</param>
		/// <param name="baseAddress">Base HTTP URL to use</param>
		/// <param name="apiKey">API Key that should be authorized at Ixriza Network</param>
		public VariableWebClient( HttpClient client, Uri baseAddress, string apiKey )
		{
			_variableHttpClient = new VariableHttpClient( client, baseAddress, apiKey );
		}

		/// <summary>
		///     Initializes a new VariableWebClient instance
		/// </summary>
		/// <param name="baseAddress">Base HTTP URL to use</param>
		/// <param name="apiKey">API Key that should be authorized at Ixriza Network</param>
		public VariableWebClient( Uri baseAddress, string apiKey )
		{
			// This HttpClient is created here and handed to VariableHttpClient, which then holds
			// it.
			_variableHttpClient = new VariableHttpClient( new HttpClient(), baseAddress, apiKey );
		}

		/// <summary>
		///     Initializes a new VariableWebClient instance
		/// </summary>
		/// <param name="variableHttpClient">Existing VariableHttpClient instance</param>
		public VariableWebClient( IVariableHttpClient variableHttpClient )
		{
			// Only this constructor rejects null; the others pass their arguments to
			// VariableHttpClient as given.
			_variableHttpClient = variableHttpClient ?? throw new ArgumentNullException( nameof( variableHttpClient ) );
		}

		/// <inheritdoc />
		public async Task<WebClientResponse> GetIsConnectionOkayAsync()
		{
			// The connection check ignores the Message field; any 2xx with a parsable body counts
			// as okay.
			var httpResponse = await _variableHttpClient.SendGetAsync();
			var content = await httpResponse.Content.ReadAsStringAsync();

			return WebClientResponse.FromApiResponse( IsSuccessfulResponse( httpResponse, content, false ) );
		}

		/// <inheritdoc />
		public async Task<WebClientResponse> PostCalibrationDataAsync(
			CallabexMeasurement         calibrationMeasurement,
			IVariableInstrumentStatus status,
			IVariableDeviceStatistics statistics )
		{
			var calibrationRequest = EventDataFactory.CreateCalibrationEventDataRequest( calibrationMeasurement, status, statistics );

			var (isValid, validationResults) = RequestValidator.ValidateCalibrationEventDataRequest( calibrationRequest );
			// Invalid requests never reach the network; the caller sees PreconditionFailed with a
			// generic message, while the individual reasons go only to the trace output.
			if ( !isValid )
			{
				Trace.TraceWarning(
					"Request didn't pass validation: " + string.Join( Environment.NewLine, validationResults.Select( x => x.ErrorMessage ) ) );
				return new WebClientResponse()
				{
					ErrorMessage = "Request didn't pass validation",
					IsSuccessful = false,
					StatusCode = System.Net.HttpStatusCode.PreconditionFailed,
				};
			}

			// Passing true makes any non-blank Message in a 2xx body count as a failure.
			var result = await SendEventDataRequestAsync( calibrationRequest, true );
			var response = WebClientResponse.FromApiResponse( result );
			// A 2xx answer alone is not enough: the upload counts as successful only when the
			// service returned exactly one id for the event.
			response.IsSuccessful = result.IsSuccessful && result.EventData.Ids is {Length: 1};

			return response;
		}

		/// <summary>
		///     Performs an HTTP POST request to the service, submitting the provided EventData
		/// </summary>
		/// <param name="request">Data to send in HTTP POST request</param>
		/// <param name="expectMessageToBeEmpty">Should be used to verify if the response should have an empty message string</param>
		/// <returns>ApiResponse with service response information</returns>
		internal async Task<ApiResponse> SendEventDataRequestAsync( DTOs.Requests.EventDataRequest request, bool expectMessageToBeEmpty )
		{
			// Web defaults give camelCase names for properties without [JsonPropertyName], so only
			// event_type and serial use snake_case.
			var options = new JsonSerializerOptions( JsonSerializerDefaults.Web );
			var input = JsonSerializer.Serialize( request, request.GetType(), options );
			
			Trace.WriteLine( $"{nameof( VariableWebClient )} Sending data to Variable API..." );
			
			var httpResponse = await _variableHttpClient.SendDataAsync( input );
			var content = await httpResponse.Content.ReadAsStringAsync();
			
			Trace.WriteLine( $"{nameof( VariableWebClient )} response from API (statusCode: {httpResponse.StatusCode}): {content}" );

			return IsSuccessfulResponse( httpResponse, content, expectMessageToBeEmpty );
		}

		/// <summary>
		/// Builds the ApiResponse from status and body. The body is parsed before the status is
		/// checked so that error responses can supply their Error or Message text.
		/// </summary>
		private static ApiResponse IsSuccessfulResponse( HttpResponseMessage response, string content, bool expectMessageToBeEmpty )
		{
			var responseJsonOptions = new JsonSerializerOptions
			{ PropertyNameCaseInsensitive = true};
			
			EventDataResponse eventData = null;
			// A body starting with "[" is not deserialized; its inner text becomes the single id.
			if ( content.TrimStart().StartsWith("[") )
			{
				eventData = new EventDataResponse { Ids = new string[] { content.Substring(2, content.Length-4)} };
			}
			else
			{
				try
				{
					// A body that is not valid JSON leaves eventData null, which is treated as an
					// error below.
					eventData = JsonSerializer.Deserialize<EventDataResponse>( content, responseJsonOptions );
				}
				catch ( JsonException )
				{
					//  Fall back on eventData = null
				}
			}


			if ( !response.IsSuccessStatusCode )
			{
				var error = content;
				// Error priority: the Error field, then Message, then the raw body.
				if ( eventData == null )
				{
					return new ApiResponse( false, response.StatusCode, error );
				}
				if ( !string.IsNullOrWhiteSpace( eventData.Error ) )
				{
					error = eventData.Error;
				}
				else if ( !string.IsNullOrWhiteSpace( eventData.Message ) )
				{
					error = eventData.Message;
				}

				return new ApiResponse( false, response.StatusCode, error );
			}

			// A 2xx response whose body cannot be read as EventDataResponse is still a failure.
			if ( eventData == null )
			{
				var error = $"{nameof(VariableWebClient)}.{nameof(IsSuccessfulResponse)} can't deserialize response to {nameof(EventDataResponse)}: {content}";
				Trace.TraceWarning( error );

				return new ApiResponse( false, response.StatusCode, error );
			}

			// Content keeps the raw body, so when this is a failure the caller's ErrorMessage
			// shows the whole JSON body.
			return new ApiResponse( !expectMessageToBeEmpty || string.IsNullOrWhiteSpace( eventData.Message ), response.StatusCode, content,
				eventData );
		}

		/// <inheritdoc />
		public void Dispose()
			=> _variableHttpClient?.Dispose();
	}
}
