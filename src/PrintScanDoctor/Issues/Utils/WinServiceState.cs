namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Names of the Win32 service states (SERVICE_STOPPED = 1 … SERVICE_PAUSED = 7).
    /// </summary>
    internal static class WinServiceState
    {
        private static readonly string[] StateNames = { "Unknown", "Stopped", "StartPending", "StopPending", "Running", "ContinuePending", "PausePending", "Paused" };

        internal static string GetServiceStateName(ulong state)
        {
            return state < (ulong)StateNames.Length ? StateNames[state] : StateNames[0];
        }
    }
}
