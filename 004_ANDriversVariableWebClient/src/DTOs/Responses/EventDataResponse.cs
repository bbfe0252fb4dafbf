/*
 * Holds a service reply: a message, an error text and returned event ids.
 */
using System;

namespace AN.Drivers.Variable.WebClient.DTOs.Responses
{
	[Serializable]
	internal class EventDataResponse
	{
		public string Message { get; set; }

		public string Error { get; set; }

		public string[] Ids { get; set; }
	}
}
