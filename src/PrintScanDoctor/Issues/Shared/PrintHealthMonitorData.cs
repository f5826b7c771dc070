/*
 * Holds the states of the health monitor, its tasks and its triggers as text, plus the time
 * trigger's interval as an int. DiagnosticsData keeps an initial and a final instance.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    public class PrintHealthMonitorData
    {
        public string state { get; set; }
        public string phmTaskState { get; set; }
        public string monitorTimeTriggerState { get; set; }
        public int monitorTimeTriggerInterval { get; set; }
        public string monitorNetworkConnectTriggerState { get; set; }
        public string monitorPortChangeTriggerState { get; set; }
        public string phmLogonTaskState { get; set; }
        public string monitorLogonIdleTriggerState { get; set; }

        /// <summary>
        /// Every state starts as an empty string and the interval as 0, so unset values read as
        /// empty rather than null.
        /// </summary>
        public PrintHealthMonitorData()
        {
            state = string.Empty;
            phmTaskState = string.Empty;
            monitorTimeTriggerState = string.Empty;
            monitorTimeTriggerInterval = 0;
            monitorNetworkConnectTriggerState = string.Empty;
            monitorPortChangeTriggerState = string.Empty;
            phmLogonTaskState = string.Empty;
            monitorLogonIdleTriggerState = string.Empty;
        }
    }
}
