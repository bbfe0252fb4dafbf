/*
 * Lists device manager states as an enum whose members take the implicit values 0 to 31 in
 * declaration order.
 */
namespace AN.Drivers.SelveRa.Enums
{
    public enum ConfigManagerErrorCode
    {
        /// <summary>
        /// Being first, DeviceWorkingProperly is 0 and is the default of an unassigned field of
        /// this type. Inserting or reordering members shifts every later value, so a numeric code
        /// cast to this enum would land on a different name.
        /// </summary>
        DeviceWorkingProperly,
        DeviceNotConfiguredCorrectly,
        WindowsCannotLoadDriver,
        DriverCorruptedOrSystemRunningLowMemoryOrResources,
        DriversOrRegistryCorrupted,
        WindowsCannotManageDriverResource,
        BootConfigurationConflictsWithOtherDevices,
        CannotFilter,
        DriverLoaderMissing,
        ControllingFirmwareReportingResourcesIncorrectly,
        DeviceCannotStart,
        DeviceFailed,
        DeviceCannotFindFreeRresourcesToUse,
        WindowsCannotVerifyDeviceResources,
        DeviceCannotWorkUntilRestartingComputer,
        DeviceNotWorkingProperlyDueToReEnumerationProblem,
        WindowsCannotIdentifyAllResources,
        DeviceAskingUnknownResourceRype,
        ReinstallDeviceDrivers,
        FailureUsingVxDLoader,
        RegistryMightBeCorrupted,
        SystemFailureTryChangingDriverWindowsRemovingDevice,
        DeviceDisabled,
        SystemFailureTryChangingDriver,
        DeviceNotPresentOrWorkingProperlyOrNotAllDriversInstalled,
        WindowsSettingUpDevice,
        WindowsStillSettingUpDevice,
        NoValidLogConfiguration,
        DriversNotInstalled,
        DeviceDisabledBecauseFirmwareDidNotGiveRequiredResources,
        DeviceUsingIRQUsedByAnotherDevice,
        WindowsCannotLoadDrivers,
    }
}
