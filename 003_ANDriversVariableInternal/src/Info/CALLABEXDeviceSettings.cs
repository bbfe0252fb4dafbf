/*
 * Copies device settings command data onto settable properties, mapping the item keys to labels
 * and the user limits to valid periods in minutes. Each of the three flags stays null when the
 * data carries no value, and otherwise takes that value.
 */
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal.Info;

internal class CALLABEXDeviceSettings : IVariableDeviceSettings
{
	public string WorklistItemLabel1 { get; set; }

	public string WorklistItemLabel2 { get; set; }

	public int? CalibrationValidPeriodInMinutes { get; set; }

	public int? GreenCheckValidPeriodInMinutes { get; set; }

	public bool? SilentMode { get; set; }

	public bool? ForceNoStrict { get; set; }

	public bool? ScanOnContact { get; set; }

	public CALLABEXDeviceSettings(Commands.CommandData.SettingsCommandData data)
	{
		WorklistItemLabel1 = data.WorklistItemKey1;
		WorklistItemLabel2 = data.WorklistItemKey2;
		CalibrationValidPeriodInMinutes = data.UserCalibrationLimit;
		GreenCheckValidPeriodInMinutes = data.UserVerificationLimit;
		// A missing value stays null, so "not reported" is kept apart from false; Equals(true)
		// just gives back the stored bool.
		bool? silentMode = data.SilentMode;
		bool? silentMode1;
		if (!silentMode.HasValue)
		{
			silentMode = null;
			silentMode1 = silentMode;
		}
		else
		{
			silentMode1 = new bool?(silentMode.GetValueOrDefault().Equals(true));
		}
		SilentMode = silentMode1;
		bool? forceNoStrict = data.ForceNoStrict;
		bool? nos;
		if (!forceNoStrict.HasValue)
		{
			silentMode = null;
			nos = silentMode;
		}
		else
		{
			nos = new bool?(forceNoStrict.GetValueOrDefault().Equals(true));
		}
		ForceNoStrict = nos;
		// forceNoStrict is reused here to hold ScanOnContact, and silentMode serves only as a null
		// in these later branches.
		forceNoStrict = data.ScanOnContact;
		bool? sc;
		if (!forceNoStrict.HasValue)
		{
			silentMode = null;
			sc = silentMode;
		}
		else
		{
			sc = new bool?(forceNoStrict.GetValueOrDefault().Equals(true));
		}
		ScanOnContact = sc;
	}
}
