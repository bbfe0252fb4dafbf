/*
 * Builds the instrument status by taking the manufacturer and model from the setup information and
 * every other value from the device info. The calibration status object is taken from the device
 * info as it is. ToString joins the main fields into one line for display or logging.
 */
using System;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Info;

internal class CallabexInstrumentStatus : IVariableInstrumentStatus
{
	public string Manufacturer { get; }

	public string DeviceModel { get; }

	/// <summary>
	/// This is the only property with a setter, which is internal, so code in this assembly can
	/// replace the serial number after construction.
	/// </summary>
	public string SerialNumber { get; internal set; }

	public string FirmwareVersion { get; }

	public decimal BatteryPercentage { get; }

	public float BatteryVolts { get; }

	public BatteryStatus BatteryStatus { get; }

	public DateTime CurrentTime { get; }

	public IVariableCalibrationStatus CalibrationStatus { get; }

	public string CallabexFullModelName { get; }

	public int CatalogNumber { get; }

	public bool IsCallabexLite { get; }

	public uint LibraryVersion { get; }

	public DateTime LibraryTimeStamp { get; }

	internal CallabexInstrumentStatus(ISetupInformation setupInfo, GetDeviceInfoCommandData deviceInfo)
	{
		Manufacturer = setupInfo.Manufacturer;
		DeviceModel = setupInfo.DeviceModel;
		SerialNumber = deviceInfo.SerialNumber;
		// The firmware text is made by Utils from the separate main and sub numbers that the
		// device reports.
		FirmwareVersion = Utils.FirmwareStringFromMainSub(deviceInfo.FirmwareMain, deviceInfo.FirmwareSub);
		BatteryPercentage = deviceInfo.BatteryPercentage;
		BatteryVolts = deviceInfo.BatteryVolts;
		BatteryStatus = deviceInfo.BatteryStatus;
		CalibrationStatus = deviceInfo.CalibrationStatus;
		CurrentTime = deviceInfo.CurrentTime;
		CallabexFullModelName = deviceInfo.DeviceFullModelName;
		// CatalogNumber is filled from the device info's ModelNumber.
		CatalogNumber = deviceInfo.ModelNumber;
		IsCallabexLite = deviceInfo.IsCallabexLite;
		LibraryVersion = deviceInfo.LibraryVersion;
		LibraryTimeStamp = deviceInfo.LibraryTimeStamp;
	}

	public override string ToString()
	{
		// CalibrationStatus is formatted with its own ToString; a null status comes out as empty
		// text.
		return "Supplier: " + Manufacturer + ", Full model name: " + CallabexFullModelName + ", Serial: " + SerialNumber + ", Firmware: " + FirmwareVersion + "," + $"Battery: {BatteryVolts}V - {BatteryPercentage}%, Time: {CurrentTime}, Calibration Status: {CalibrationStatus}";
	}
}
