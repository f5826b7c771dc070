using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Windows service control through the elevated service. States are the Win32 SERVICE_* state
    /// values (4 = running), startup types the SERVICE_*_START values (2 = automatic).
    /// </summary>
    internal static class ServiceUtil
    {
        private const string SpoolerServiceName = "Spooler";
        internal const ulong ServiceRunning = 4;

        internal static ulong GetServiceStatus(string serviceName)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}");
            Task<uint> statusTask = Task.Run(async () => await WindowsNTServiceHelper.GetNTServiceStatusAsync(serviceName));
            statusTask.Wait();
            LoggerUtil.LogExit($"status={statusTask.Result}");
            return statusTask.Result;
        }

        internal static ulong GetServiceStartupType(string serviceName)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}");
            Task<uint> startupTypeTask = Task.Run(async () => await WindowsNTServiceHelper.GetNTServiceStartupTypeAsync(serviceName));
            startupTypeTask.Wait();
            LoggerUtil.LogExit($"startupType={startupTypeTask.Result}");
            return startupTypeTask.Result;
        }

        internal static bool SetServiceStartupType(string serviceName, ulong startupType)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}, startupType={startupType}");
            Task<bool> setTask = Task.Run(async () => await WindowsNTServiceHelper.SetNTServiceStartupTypeAsync(serviceName, (uint)startupType));
            setTask.Wait();
            LoggerUtil.LogExit($"result={setTask.Result}");
            return setTask.Result;
        }

        /// <summary>
        /// Starts the spooler when it is not running; the state it had before is handed back.
        /// </summary>
        internal static void EnsureSpoolerRunning(out ulong serviceStateBefore)
        {
            LoggerUtil.LogEntry();
            serviceStateBefore = GetServiceStatus(SpoolerServiceName);
            if (serviceStateBefore != ServiceRunning)
            {
                Task<bool> startTask = Task.Run(async () => await WindowsNTServiceHelper.StartNTServiceAsync(SpoolerServiceName));
                startTask.Wait();
                LoggerUtil.LogInfo($"Spooler started={startTask.Result}");
            }
            LoggerUtil.LogExit($"serviceStateBefore={serviceStateBefore}");
        }
    }
}
