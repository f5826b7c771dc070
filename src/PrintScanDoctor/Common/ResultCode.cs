namespace Ixvevo.PrintScanDoctor.Common
{
    /// <summary>
    /// The "resultStatus" of the device service's status and enable replies.
    /// </summary>
    internal enum ResultCode
    {
        Pass = 0,
        UnknownFailure = 1,
        Failed = 2
    }
}
