/*
 * Names the driver operations, including the one a CommandException carries; values are implicit
 * and numbered from 0 in declaration order, so inserting a member renumbers every later one.
 */
namespace AN.Drivers.Variable.Interfaces.Enums {
  public enum DriverCommand {
    Test,
		Connect,
    GetStatus,
		GetTime,
		SetTime,
		GetCalibrationStatus,
		Measure,
    Download,
		WorklistRetrieve,
		WorklistGetItem,
		WorklistClear,
		WorklistUpdateItem,
		WorklistUpdateItemOrder,
		WorklistSet,
		WorklistCreateItem,
		WorklistDeleteItem,
		GetSettings,
		SetSettings,
		GetModel,
		GetLibrary,
		GetContactInfo,
		GetDeviceStatistics,
		GetDiagnostics,
    GetDeviceType,
    SetDeviceType,
    UpdateMainFirmware,
    UpdateSecondaryFirmware,
    CalibrateDevice,
    WorklistItemDownload
  }
}
