/*
 * Turns the statistics command data into a read-only object, copying the result flags, battery
 * levels and counters as they are. The drop time becomes local time or null.
 */
using System;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Info;

internal class CALLABEXDeviceStatistics : IVariableDeviceStatistics
{
	public bool WasLastCalibrationOk { get; }

	public bool WasLastGreenCheckOk { get; }

	public bool WasLastCalibrationWasViaUSB { get; }

	public bool WasLastGreenCheckWasViaUSB { get; }

	public ushort CalibrationBatteryLevel { get; }

	public ushort GreenCheckBatteryLevel { get; }

	public uint NrOfLifeTimeScans { get; }

	public uint NrOfScansTooHumid { get; }

	public uint NrOfDrops { get; }

	public DateTime? LastTimeDropped { get; }

	internal CALLABEXDeviceStatistics(GetDeviceStatisticsCommandData deviceStatistics)
	{
		WasLastCalibrationOk = deviceStatistics.WasLastCalibrationOkay;
		WasLastGreenCheckOk = deviceStatistics.WasLastVerifyOkay;
		WasLastCalibrationWasViaUSB = deviceStatistics.WasLastCalibrationOnUsb;
		WasLastGreenCheckWasViaUSB = deviceStatistics.WasLastVerifyOnUsb;
		CalibrationBatteryLevel = deviceStatistics.LastCalibrationBatteryLevel;
		GreenCheckBatteryLevel = deviceStatistics.LastVerifyBatteryLevel;
		NrOfLifeTimeScans = deviceStatistics.LifetimeScans;
		NrOfScansTooHumid = deviceStatistics.HumidMeasurementsCount;
		NrOfDrops = deviceStatistics.DropCount;
		// A LastDrop of zero gives null rather than a converted date. Any other value gives
		// LastDropUtc converted to local time.
		LastTimeDropped = deviceStatistics.LastDrop == 0 ? null : deviceStatistics.LastDropUtc.ToLocalTime();
	}
}
