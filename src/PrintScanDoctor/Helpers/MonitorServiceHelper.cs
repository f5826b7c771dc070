/*
 * Runs each scheduled-task and monitor operation of TaskSchedulerUtil through the same sequence:
 * log entry, report DiagnosticsNotSupported when PsdrServiceHelper.CanRunDiagnostics fails, report
 * the UAC response when the service can't be brought to elevated mode, then run the operation
 * under one shared lock and record Success or the caught exception on the caller's response
 * object. Because every operation here takes the same lock, no two of them overlap within this
 * process, which also ties the static HPSA flag to the register or unregister call that set it.
 * Failures are reported by changing the passed response rather than by throwing.
 * CreateOrUpdateScheduledTasks builds and returns its own list of responses instead, and
 * IsAppInstalled returns a plain result.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class MonitorServiceHelper
    {
        /// <summary>
        /// The one monitor shared by every method in this class; a long task operation here makes
        /// every other call through this class wait until it finishes.
        /// </summary>
        static readonly object lockObj = new object();

        internal static void DeployMonitorBinaries(PsdrDeployMonitorServiceResponse response)
        {
            LoggerUtil.LogEntry();
            // The diagnostics check runs before elevation, so on an unsupported system the caller
            // gets DiagnosticsNotSupported and no elevation is attempted.
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrDeployMonitorBinariesResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            // The lock is taken only after both checks, so a refused call returns at once instead
            // of waiting behind a running operation.
            lock (lockObj)
            {
                try
                {

                    TaskSchedulerUtil.DeployMonitorBinaries();
                    response.UpdateResponse(PsdrDeployMonitorBinariesResult.Success, "Success");
                }
                catch (Exception ex)
                {
                    // Any exception from deployment goes into the response rather than to the
                    // caller, so callers must read the response to learn of a failure.
                    response.UpdateResponse(ex);
                }
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// HPSAMonitorService defaults to false, so a caller that omits it sets the shared flag
        /// back to false before registering.
        /// </summary>
        internal static void RegisterMonitorService(PsdrRegisterMonitorResponse response, bool HPSAMonitorService = false)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrRegisterMonitorResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {
                    // Set under the lock, so the static flag on TaskSchedulerUtil can't be changed
                    // by a concurrent call before this call's task operation runs. It stays in
                    // effect for any later call that does not set it again.
                    TaskSchedulerUtil.HPSARegisterMonitorService = HPSAMonitorService;
                    TaskSchedulerUtil.RegisterScheduledTask();
                    response.UpdateResponse(PsdrRegisterMonitorResult.Success, "Success");
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                }
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// stopTheTask is passed through unchanged to TaskSchedulerUtil together with the response
        /// object.
        /// </summary>
        internal static void UnregisterMonitorService(PsdrUnregisterMonitorResponse response, bool stopTheTask, bool HPSAMonitorService = false)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrUnregisterMonitorResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {
                    // Same static flag as in RegisterMonitorService, set under the lock as there.
                    TaskSchedulerUtil.HPSARegisterMonitorService = HPSAMonitorService;
                    // Success is recorded right after this returns without throwing; only an
                    // exception leads to the error result.
                    TaskSchedulerUtil.UnRegisterScheduledTask(response, stopTheTask);
                    response.UpdateResponse(PsdrUnregisterMonitorResult.Success, "Success");
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                }
            }
            LoggerUtil.LogExit();
        }

        internal static void GetHPSATaskStatus(PsdrHPSATaskStatusResponse response)
        {
            LoggerUtil.LogEntry();
            // taskState reaches the response only on the success path; the early returns and the
            // catch never report it.
            TaskState taskState = TaskState.UnKnown;
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrHPSATaskStatusResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {

                    TaskSchedulerUtil.GetHPSATaskStatus(out taskState);
                    // Two UpdateResponse overloads are used: this one records the result code, the
                    // next one the task state read by TaskSchedulerUtil.
                    response.UpdateResponse(PsdrHPSATaskStatusResult.Success, "Success");
                    response.UpdateResponse(taskState, "Success");
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                }
            }
            LoggerUtil.LogExit();
        }


        internal static void EnableorDisableHPSATask(PsdrHPSATaskStatusResponse response, bool EnableorDisableTheTask)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrHPSATaskStatusResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {

                    // The boolean is passed through unchanged; which value enables and which
                    // disables is decided inside TaskSchedulerUtil.
                    TaskSchedulerUtil.EnableorDisableHPSATask(EnableorDisableTheTask);
                    response.UpdateResponse(PsdrHPSATaskStatusResult.Success, "Success");
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                }
            }
            LoggerUtil.LogExit();
        }

        internal static void GetTaskProperties(PsdrGetTaskPropertiesResponse response, string taskName)
        {
            LoggerUtil.LogEntry();

            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrGetTaskPropertiesResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return;
            }
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {

                    // The response is passed in along with taskName for TaskSchedulerUtil to fill;
                    // taskName is not checked here.
                    TaskSchedulerUtil.GetTaskProperties(response, taskName);
                    response.UpdateResponse(PsdrGetTaskPropertiesResult.Success, "Success");
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                }
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Returns one response per task entry, or a one-element list when a check or the parse
        /// fails. For input {"taskList":[{"taskName":"A",...},{"taskName":"B",...}]} where B's
        /// creation throws, the list holds a Success entry named A followed by an exception entry
        /// for B, in input order.
        /// </summary>
        internal static System.Collections.Generic.List<PsdrCreateOrUpdateTaskResponse> CreateOrUpdateScheduledTasks(string taskArrayJson)
        {
            LoggerUtil.LogEntry();
            System.Collections.Generic.List<PsdrCreateOrUpdateTaskResponse> resultLst = new System.Collections.Generic.List<PsdrCreateOrUpdateTaskResponse>();
            // This first instance serves only the early-failure results; the loop creates a fresh
            // response per task so entries share no state.
            PsdrCreateOrUpdateTaskResponse response = new PsdrCreateOrUpdateTaskResponse();

            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                // The task name is empty because no task has been read yet.
                response.UpdateResponse("", PsdrCreateOrUpdateTaskResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                resultLst.Add(response);
                return resultLst;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                resultLst.Add(response);
                return resultLst;
            }

            lock (lockObj)
            {
                Newtonsoft.Json.Linq.JArray taskArray = null;
                try
                {
                    // Malformed JSON, or a taskList that is missing (the indexer gives null) or
                    // not an array, makes one of these two lines throw; each case becomes one
                    // InternalError with the exception message, and no task is touched.
                    Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.Linq.JObject.Parse(taskArrayJson);
                    taskArray = jobj["taskList"].ToObject<Newtonsoft.Json.Linq.JArray>();
                }
                catch (Exception ex)
                {
                    response.UpdateResponse("", PsdrCreateOrUpdateTaskResult.InternalError, ex.Message);
                    resultLst.Add(response);
                    return resultLst;
                }
                foreach (Newtonsoft.Json.Linq.JToken jToken in taskArray)
                {
                    response = new PsdrCreateOrUpdateTaskResponse();
                    try
                    {
                        // Each entry is handed over as its own JSON text; a failure on one entry
                        // is recorded and the loop goes on with the next.
                        TaskSchedulerUtil.CreateOrUpdateTask(jToken.ToString());
                        // An entry without taskName makes this line throw after CreateOrUpdateTask
                        // has already run, and that entry is then reported through the catch.
                        response.UpdateResponse(jToken["taskName"].ToString(), PsdrCreateOrUpdateTaskResult.Success, "Success");
                    }
                    catch (Exception ex)
                    {
                        response.UpdateResponse(ex);
                    }
                    resultLst.Add(response);
                }
            }
            LoggerUtil.LogExit();
            return resultLst;
        }

        /// <summary>
        /// Returns Unknown when diagnostics are unsupported, when elevation fails, or when the
        /// lookup throws; the exception is only logged, so the return value does not tell these
        /// cases apart.
        /// </summary>
        internal static PsdrBoolResult IsAppInstalled(string appFamilyName)
        {
            LoggerUtil.LogEntry();
            PsdrBoolResult IsAppInstalledResult = PsdrBoolResult.Unknown;
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                return IsAppInstalledResult;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return IsAppInstalledResult;
            }

            lock (lockObj)
            {
                try
                {

                    IsAppInstalledResult = TaskSchedulerUtil.IsAppInstalled(appFamilyName);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }
            LoggerUtil.LogExit();

            return IsAppInstalledResult;
        }

        /// <summary>
        /// Uses the unregister response type and result codes; Success is written only if
        /// UnInstallNTServiceAndMonitor returns without throwing.
        /// </summary>
        internal static void UnInstallNTServiceAndMonitor(PsdrUnregisterMonitorResponse response)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrUnregisterMonitorResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {

                    TaskSchedulerUtil.UnInstallNTServiceAndMonitor();
                    response.UpdateResponse(PsdrUnregisterMonitorResult.Success, "Success");
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                }
            }
            LoggerUtil.LogExit();
        }
    }
}
