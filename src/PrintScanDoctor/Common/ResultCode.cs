namespace Ixvevo.PrintScanDoctor.Common
{
    /// <summary>
    /// The "resultStatus" of the device service's status and enable replies. Failed is 2:
    /// DeviceManagerIssue compares the same results with the literals 0, 1 (usable) and 2 (failed).
    /// </summary>
    internal enum ResultCode
    {
        Pass = 0,
        UnknownFailure = 1,
        Failed = 2
    }
}
