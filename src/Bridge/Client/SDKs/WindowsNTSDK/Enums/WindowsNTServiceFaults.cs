namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums
{
    /// <summary>
    /// Fault numbers of the NT-service service; each maps to one code of WindowsNTServiceErrors.
    /// They start past the print service's faults so no two codes meet.
    /// </summary>
    public enum WindowsNTServiceFaults
    {
        FunctionNotFoundError = 0x200,
        InternalError,
        ServiceNotFoundError
    }
}
