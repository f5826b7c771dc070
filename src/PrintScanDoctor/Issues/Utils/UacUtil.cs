using System;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Status of the elevated service and of the monitor. The service counts as running in
    /// elevated mode when it answers the elevated-access check.
    /// </summary>
    internal static class UacUtil
    {
        internal static PsdrServiceStatus GetPsdrServiceStatus()
        {
            LoggerUtil.LogEntry();
            PsdrServiceStatus status = PsdrServiceStatus.Unknown;
            try
            {
                Task<bool> accessTask = Task.Run(async () => await PsdrHelper.CheckElevatedAccessAsync());
                accessTask.Wait();
                if (accessTask.Result)
                {
                    status = PsdrServiceStatus.RunningInElevatedMode;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"status={status}");
            return status;
        }

        internal static PsdrServiceStatus GetPsdrMonitorServiceStatus()
        {
            LoggerUtil.LogEntry();
            PsdrServiceStatus status = TaskSchedulerUtil.IsMonitorServiceRunning() ? PsdrServiceStatus.RunningInElevatedMode : PsdrServiceStatus.Unknown;
            LoggerUtil.LogExit($"status={status}");
            return status;
        }

        internal static string GetPsdrNTServiceVersion()
        {
            LoggerUtil.LogEntry();
            Task<string> versionTask = Task.Run(async () => await PsdrHelper.GetNTServiceVersionAsync());
            versionTask.Wait();
            LoggerUtil.LogExit($"version={versionTask.Result}");
            return versionTask.Result;
        }
    }
}
