/*
 * Describes the calibration event sent to the service. It extends the shared event request, fixes
 * the event type to "calibration" and adds measurement, environment, fault and battery readings.
 * Properties without a JSON name attribute get their key names from the serializer options in use.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using AN.Serialization.Instruments;
using AN.Serialization.Measurement;


namespace AN.Drivers.Variable.WebClient.DTOs.Requests
{
	[Serializable]
	internal class CalibrationEventDataRequest : EventDataRequest
	{
		/// <summary>
		/// The value is a fixed string computed on every read, so a calibration request can never
		/// carry another event type.
		/// </summary>
		[JsonPropertyName("event_type")]
		public override string EventType => "calibration";

		public List<ReflectionData> ReflectionData { get; set; }

		public float Coarseness { get; set; }

		public float DiffuseCoarseness { get; set; }

		public List<float> Glints { get; set; }

		public float BodyTemperature { get; set; }

		public float BodyHumidity { get; set; }

		public float PanelTemperature { get; set; }

		public float Graininess { get; set; }

		public List<float> SparklingArea { get; set; }
		
		public List<float> SparklingGrade { get; set; }
		
		public List<float> SparklingIntensity { get; set; }

		public List<GlossInfo> Gloss { get; set; }

		public int Fluorescence { get; set; }

		public bool MotionFault { get; set; }

		public bool ContactFault { get; set; }

		public bool VerificationScan { get; set; }
		
		/// <summary>
		/// The battery is reported twice: as a float level and as a decimal percent. The two are
		/// independent properties, and nothing here converts one into the other.
		/// </summary>
		public float BatteryLevelAtScanTime { get; set; }

		public decimal BatteryPercentAtScanTime { get; set; }

		public bool BatteryChargingAtScanTime { get; set; }
	}
}
