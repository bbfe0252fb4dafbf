/*
 * Builds a CalibrationEventDataRequest from a calibration measurement, the instrument status and
 * device statistics. The single method checks all three inputs for null. It then copies identity,
 * firmware and battery fields from the status, and texture and environment readings from the
 * measurement. Numeric readings are converted to float, and texture values are read from
 * FenbelixTexture or by name through GetTextureValue, grouped into three-element lists. Any
 * exception raised while mapping is written to the console and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.WebClient.DTOs.Requests;
using AN.Serialization.Instruments.Variable;

namespace AN.Drivers.Variable.WebClient
{
	internal static class EventDataFactory
	{
		public static CalibrationEventDataRequest CreateCalibrationEventDataRequest(CallabexMeasurement calibrationMeasurement, IVariableInstrumentStatus status, IVariableDeviceStatistics statistics)
		{
			// These checks sit outside the try block, so a null argument throws
			// ArgumentNullException without being logged to the console.
			if (calibrationMeasurement == null)
			{
				throw new ArgumentNullException(nameof(calibrationMeasurement));
			}
			if (status == null)
			{
				throw new ArgumentNullException(nameof(status));
			}
			if (statistics == null)
			{
				throw new ArgumentNullException(nameof(statistics));
			}
			try
			{
				// FirmwareVersion must contain a ':'. For example, "1.2:3.4" gives main "1.2" and
				// secondary "3.4". Without a colon, indexing [1] throws, and the catch below logs
				// and rethrows that exception.
				var measurementData = calibrationMeasurement.GetMeasurementData();
				//initialize class
				var result = new CalibrationEventDataRequest() {
						Serial                 = status.SerialNumber,
						CatalogNumber          = $"{status.CatalogNumber}",
						FirmwareVersionMain    = status.FirmwareVersion.Split(':')[0],
						FirmwareVersionSecondary  = status.FirmwareVersion.Split(':')[1],
						MathLibVersion         = $"{status.LibraryVersion}-{status.LibraryTimeStamp}",
						OperationPlatformAndVersion = calibrationMeasurement.Source,
						BatteryVolts    = status.BatteryVolts,
						TimeOnDevice          = status.CurrentTime,
						TimestampManufacturerCalibration  = status.CalibrationStatus.ManufacturerLastCalibration,
						ReflectionData          = measurementData.ReflectionData,
						Coarseness            = Convert.ToSingle(calibrationMeasurement.FenbelixTexture.Coarseness),
						DiffuseCoarseness        = Convert.ToSingle(calibrationMeasurement.FenbelixTexture.DiffuseCoarseness),
						Glints = new List<float> { Convert.ToSingle(calibrationMeasurement.FenbelixTexture.Glints25), 
						                           Convert.ToSingle(calibrationMeasurement.FenbelixTexture.Glints45), 
						                           Convert.ToSingle(calibrationMeasurement.FenbelixTexture.Glints75) },
						BodyTemperature     = Convert.ToSingle(calibrationMeasurement.BodyTemperature),
						BodyHumidity       = Convert.ToSingle(calibrationMeasurement.BodyHumidity),
						PanelTemperature       = Convert.ToSingle(calibrationMeasurement.PanelTemperature)
				};
				// Named texture values fill each list in the fixed order 15, 45, 75.
				result.Graininess = Convert.ToSingle(calibrationMeasurement.GetTextureValue("Graininess"));
				var glints = new List<float>();
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingArea15")));
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingArea45")));
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingArea75")));
				result.SparklingArea = glints;
				// A fresh list is created for each property, so SparklingArea, SparklingGrade and
				// SparklingIntensity never share one instance.
				glints = new List<float>();
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingGrade15")));
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingGrade45")));
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingGrade75")));
				result.SparklingGrade = glints;
				glints = new List<float>();
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingIntensity15")));
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingIntensity45")));
				glints.Add(Convert.ToSingle(calibrationMeasurement.GetTextureValue("SparklingIntensity75")));
				result.SparklingIntensity = glints;
				result.Gloss     = calibrationMeasurement.Gloss;
				result.Fluorescence     = calibrationMeasurement.Fluorescence.Value;
				result.MotionFault    = calibrationMeasurement.MotionFault.Value;
				// ContactFault is the negation of PanelContactOkay, so true here means the panel
				// contact was not okay.
				result.ContactFault    = !calibrationMeasurement.PanelContactOkay.Value;
				result.VerificationScan = status.CalibrationStatus.IsGreenCheckValid();
				// The statistics value is scaled down by 1000, so 3850 becomes 3.85.
				result.BatteryLevelAtScanTime = statistics.CalibrationBatteryLevel / 1000f;
				result.BatteryPercentAtScanTime  = status.BatteryPercentage;
				result.BatteryChargingAtScanTime  = status.BatteryStatus == Interfaces.Enums.BatteryStatus.Charging;
				return result;
			}
			catch (Exception ex)
			{
				// The bare throw rethrows the same exception with its original stack trace, after
				// it has been printed.
				Console.WriteLine(ex);
				throw;
			}
		}
	}
}
