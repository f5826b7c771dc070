using System.Collections.Generic;

namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// Result of installing a printer or a Smart Driver.
    /// </summary>
    public enum PsdrInstallResult
    {
        Success,
        FailedInternalError,
        DeviceDiscoveryFailed,
        DesktopExtensionNotRunning,
        AccessDenied,
        UserDeclinedUAC,
        DriverDownloadFailed,
        DriverStagingFailed,
        LocalPortCreationFailed,
        PrintQueueCreationFailed,
        CheckForUpdateFailed
    }

    /// <summary>
    /// Result of getting or setting the Wi-Fi network category.
    /// </summary>
    public enum PsdrNetworkCategoryResult
    {
        Success,
        InternalError,
        WirelessInterfaceNotFound,
        WirelessNetworkNotConnected,
        AccessDenied,
        DesktopExtensionNotRunning,
        UserDeclinedUAC
    }

    /// <summary>
    /// Result of a driver update.
    /// </summary>
    public enum PsdrUpdateDriverResult
    {
        Success,
        Failed
    }

    /// <summary>
    /// Result of registering the monitor.
    /// </summary>
    public enum PsdrRegisterMonitorResult
    {
        Success,
        InternalError,
        AccessDenied,
        DesktopExtensionNotRunning,
        AlreadyRegistered,
        UserDeclinedUAC,
        DiagnosticsNotSupported
    }

    /// <summary>
    /// Result of unregistering the monitor.
    /// </summary>
    public enum PsdrUnregisterMonitorResult
    {
        Success,
        InternalError,
        AccessDenied,
        DesktopExtensionNotRunning,
        AlreadyUnregistered,
        UserDeclinedUAC,
        DiagnosticsNotSupported
    }

    /// <summary>
    /// Result of reading a scheduled task's properties.
    /// </summary>
    public enum PsdrGetTaskPropertiesResult
    {
        Success,
        InternalError,
        AccessDenied,
        DesktopExtensionNotRunning,
        TaskDoesNotExist,
        UserDeclinedUAC,
        DiagnosticsNotSupported
    }

    /// <summary>
    /// Result of creating or updating scheduled tasks.
    /// </summary>
    public enum PsdrCreateOrUpdateTaskResult
    {
        Success,
        InternalError,
        AccessDenied,
        PSDrServiceNotRunning,
        TaskDoesNotExist,
        TaskAlreadyExists,
        UserDeclinedUAC,
        DiagnosticsNotSupported
    }

    /// <summary>
    /// Result of reading the passphrase of the connected Wi-Fi network.
    /// </summary>
    public enum PsdrGetWirelessPassphraseResult
    {
        Success,
        InternalError,
        WirelessNetworkNotConnected,
        WirelessInterfaceNotFound,
        WirelessNetworkNotEncrypted,
        AccessDenied,
        DesktopExtensionNotRunning,
        UserDeclinedUAC
    }

    /// <summary>
    /// Result of installing the device metadata package.
    /// </summary>
    public enum PsdrInstallDXPResult
    {
        Success,
        FailedInternalError,
        DesktopExtensionNotRunning,
        AccessDenied,
        InvalidDeviceMetadataPackageStructure,
        UserDeclinedUAC,
        DXPInstallationFailed
    }

    /// <summary>
    /// Result of finding the print queue of a serial number.
    /// </summary>
    public enum RetrievePrintQueueNameResult
    {
        Success,
        FailedInternalError,
        DesktopExtensionNotRunning,
        AccessDenied,
        InputSerialNumberInvalid,
        DetectedbutQueueMappingFailed,
        DetectionFailed,
        DiagnosticsNotSupported
    }

    /// <summary>
    /// Result of deploying the monitor binaries.
    /// </summary>
    public enum PsdrDeployMonitorBinariesResult
    {
        Success,
        InternalError,
        AccessDenied,
        UserDeclinedUAC,
        DesktopExtensionNotRunning,
        DiagnosticsNotSupported
    }

    /// <summary>
    /// Status of the monitor's scheduled task, or the result of enabling/disabling it.
    /// </summary>
    public enum PsdrHPSATaskStatusResult
    {
        Success,
        InternalError,
        TaskUnKnown,
        TaskDisabled,
        TaskQueued,
        TaskReady,
        TaskRunning,
        AccessDenied,
        TaskAlreadyDisabled,
        TaskAlreadyEnabled,
        TaskDoesNotExist,
        UserDeclinedUAC,
        DesktopExtensionNotRunning,
        DiagnosticsNotSupported
    }

    /// <summary>
    /// A yes/no answer that may also be unknown.
    /// </summary>
    public enum PsdrBoolResult
    {
        Unknown,
        False,
        True
    }

    /// <summary>
    /// Result of an LEDM product action. Cast by value to PrinterResetResult and
    /// AutoFirmwareUpdateResult, so the order is the one those enums share.
    /// </summary>
    internal enum DeviceLedmActionsResult
    {
        Success,
        Failed,
        DesktopExtensionNotRunning,
        FailedInternalError,
        LedmNotSupported,
        DeviceCredentialRequired,
        Unauthorized,
        DeviceNotReachable
    }

    /// <summary>
    /// Result of resetting or restarting a printer. The first eight values are those of
    /// DeviceLedmActionsResult and AutoFirmwareUpdateResult, in the same order.
    /// </summary>
    public enum PrinterResetResult
    {
        Success,
        Failed,
        DesktopExtensionNotRunning,
        FailedInternalError,
        LedmNotSupported,
        DeviceCredentialRequired,
        Unauthorized,
        DeviceNotReachable,
        InvalidInputParam,
        InvalidIpAddress,
        ProductActionNotSupported
    }

    /// <summary>
    /// Default messages of the network category results; the failure results not listed get
    /// their message where they are set (exception or UAC mapping) or fall back to their name.
    /// </summary>
    internal static class Errors
    {
        internal static readonly Dictionary<PsdrNetworkCategoryResult, string> NwCategoryMessageMap =
            new Dictionary<PsdrNetworkCategoryResult, string>
            {
                [PsdrNetworkCategoryResult.Success] = "Success",
                [PsdrNetworkCategoryResult.InternalError] = "Internal Library Error",
                [PsdrNetworkCategoryResult.WirelessInterfaceNotFound] = "No wireless interface found",
                [PsdrNetworkCategoryResult.WirelessNetworkNotConnected] = "Not connected to a wireless network"
            };
    }

    /// <summary>
    /// HResult values of the service calls.
    /// </summary>
    internal static class HRException
    {
        internal const int E5_ACCESSDENIED = 5;
        internal const int E1722_RPCSERVERUNAVAILABLE = 1722;
    }
}
