namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums
{
    /// <summary>
    /// Fault numbers of the print, device and HP services; each maps to one code of
    /// PsdrServiceErrors. They start past the registry service's faults so no two codes meet.
    /// </summary>
    public enum PsdrServiceFaults
    {
        FunctionNotFoundError = 0x100,
        InternalError,
        InvalidPrinterName,
        InvalidPortName,
        InvalidDriverName,
        PrinterAlreadyExists,
        InstallTimeoutError,
        PrinterNotReachable,
        WlanNoInterfaceFound,
        WlanNotConnected,
        WirelessProfileNoEncryption,
        InvalidMetadataPackageStructure,
        TaskAlreadyExist,
        TaskDoesNotExist,
        TaskAlreadyEnabled,
        TaskAlreadyDisabled,
        HpHsaSuccess
    }
}
