using System;

namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// Public Enum that has to be similar with the enum defined in Desktop Extension (it is different
    /// because of the C++ /C# code mix)
    /// </summary>
    public enum AutoFirmwareUpdateResult
    {
        /// <summary>
        /// Ordinal values must stay in step with the matching enum on the Desktop Extension side,
        /// so order is significant.
        /// </summary>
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
        FirmwareUpdateNotSupported,
        FirmwareUpdateAlreadyEnabled
    }
}
