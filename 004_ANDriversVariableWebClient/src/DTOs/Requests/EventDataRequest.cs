/*
 * Base payload for every event sent to the service. Subclasses supply the event type, and
 * RequestValidator checks the annotations here before anything is sent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace AN.Drivers.Variable.WebClient.DTOs.Requests
{
	[Serializable]
	internal abstract class EventDataRequest
	{
		[Required]
		[JsonPropertyName("event_type")]
		public abstract string EventType { get; }

		/// <summary>
		/// Serial must be non-null, non-empty and exactly 12 characters long. For example, an
		/// 11-character serial fails validation.
		/// </summary>
		[Required]
		[StringLengthAttribute(12, MinimumLength = 12)]
		[JsonPropertyName("serial")]
		public string Serial { get; set; }

		/// <summary>
		/// Timestamp has no setter and returns the current UTC time, taken at serialization.
		/// </summary>
		public DateTime Timestamp => DateTime.UtcNow;

		public string CatalogNumber { get; set; }

		public string FirmwareVersionMain { get; set; }

		public string FirmwareVersionSecondary { get; set; }

		public string MathLibVersion { get; set; }

		public string OperationPlatformAndVersion { get; set; }

		public float BatteryVolts { get; set; }

		public DateTime TimeOnDevice { get; set; }

		public DateTime TimestampManufacturerCalibration { get; set; }
	}
}
