/*
 * Wraps the calibration data read from the device in a read-only status object. The constructor
 * converts the device's UTC timestamps to local time once and keeps the remaining-time spans as
 * given. IsCalibrated and IsGreenCheckValid both need IsValid to be true and a positive remaining
 * span.
 */
using System;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Info;

internal class CALLABEXCalibrationStatus : IVariableCalibrationStatus
{
	public bool IsValid { get; }

	public DateTime ManufacturerLastCalibration { get; }

	public DateTime LastCalibration { get; }

	public DateTime LastGreenCheck { get; }

	public TimeSpan UserCalibrationTimeLeft { get; }

	public TimeSpan UserGreenCheckTimeLeft { get; }

	internal CALLABEXCalibrationStatus(GetCalibrationInfoCommandData calibrationInfoData)
	{
		IsValid = calibrationInfoData.IsValid;
		// All three timestamps arrive in UTC and are stored as local time, so callers and ToString
		// see local clock values.
		ManufacturerLastCalibration = calibrationInfoData.LastManufacturerCalibrationUtc.ToLocalTime();
		LastCalibration = calibrationInfoData.LastCalibrationUtc.ToLocalTime();
		LastGreenCheck = calibrationInfoData.LastVerifyUtc.ToLocalTime();
		UserCalibrationTimeLeft = calibrationInfoData.UserCalibrationTimeLeft;
		UserGreenCheckTimeLeft = calibrationInfoData.UserVerifyTimeLeft;
	}

	public bool IsCalibrated()
	{
		if (IsValid)
		{
			// Any positive span counts: 30 seconds left gives TotalMinutes 0.5, which returns
			// true, while a zero or negative span returns false.
			return UserCalibrationTimeLeft.TotalMinutes > 0.0;
		}
		return false;
	}

	public bool IsGreenCheckValid()
	{
		if (IsValid)
		{
			return UserGreenCheckTimeLeft.TotalMinutes > 0.0;
		}
		return false;
	}

	public override string ToString()
	{
		return $"CalibrationStatus - IsValid: {IsValid}, Last Calibration: {LastCalibration}, Last Green Check: {LastGreenCheck}," + $"Last Manufacturer Calibration: {ManufacturerLastCalibration}, User cal due: {UserCalibrationTimeLeft}," + $"user check due: {UserGreenCheckTimeLeft}";
	}
}
