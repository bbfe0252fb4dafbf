/*
 * Names the integer codes 0 through 31 that describe a device's or driver's state, from working
 * properly through disabled, missing resources and setup in progress; each member's value is set
 * explicitly.
 */
namespace AN.Drivers.Variable.Internal.Enums
{
    internal enum ConfigManagerErrorCode
    {
        /// <summary>
        /// Zero is the only member whose name reports the device as working properly.
        /// </summary>
        DeviceWorkingProperly=0,
        DeviceNotConfiguredCorrectly=1,
        WindowsCannotLoadDriver=2,
        DriverCorruptedOrSystemRunningLowMemoryOrResources=3,
        DriversOrRegistryCorrupted=4,
        WindowsCannotManageDriverResource=5,
        BootConfigurationConflictsWithOtherDevices=6,
        CannotFilter=7,
        DriverLoaderMissing=8,
        ControllingFirmwareReportingResourcesIncorrectly=9,
        DeviceCannotStart=10,
        DeviceFailed=11,
        DeviceCannotFindFreeRresourcesToUse=12,
        WindowsCannotVerifyDeviceResources=13,
        DeviceCannotWorkUntilRestartingComputer=14,
        DeviceNotWorkingProperlyDueToReEnumerationProblem=15,
        WindowsCannotIdentifyAllResources=16,
        DeviceAskingUnknownResourceRype=17,
        ReinstallDeviceDrivers=18,
        FailureUsingVxDLoader=19,
        RegistryMightBeCorrupted=20,
        SystemFailureTryChangingDriverWindowsRemovingDevice=21,
        DeviceDisabled=22,
        SystemFailureTryChangingDriver=23,
        DeviceNotPresentOrWorkingProperlyOrNotAllDriversInstalled=24,
        WindowsSettingUpDevice=25,
        WindowsStillSettingUpDevice=26,
        NoValidLogConfiguration=27,
        DriversNotInstalled=28,
        DeviceDisabledBecauseFirmwareDidNotGiveRequiredResources=29,
        DeviceUsingIRQUsedByAnotherDevice=30,
        /// <summary>
        /// The highest named value is 31; casting any other integer gives an enum value with no
        /// name.
        /// </summary>
        WindowsCannotLoadDrivers=31,
    }
}
