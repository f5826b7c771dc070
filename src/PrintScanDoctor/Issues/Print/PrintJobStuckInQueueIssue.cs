/*
 * Detects print jobs left in a named print queue and clears them. Diagnose reads the job count and
 * status word for the queue named in DiagnosticsData.PrintQueueData, saves the count back into
 * that shared object, and keeps both values in fields. Fix reads those fields, so it must run
 * after Diagnose on the same instance. Every outcome is recorded through the Issue base class
 * helpers. After clearing, the job count is read again into finalPrintQueueData, so the before and
 * after counts sit side by side.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class PrintJobStuckInQueueIssue : Issue
    {
        /// <summary>
        /// Shared diagnostics object: it supplies the queue name and any earlier query error, and
        /// receives the job counts from before and after the fix.
        /// </summary>
        private DiagnosticsData diagnosticsData;
        /// <summary>
        /// Job count from the latest queue read. Diagnose sets it and Fix gates on it, so on a new
        /// instance where Diagnose returned early it stays 0 and Fix clears nothing.
        /// </summary>
        private int jobsInQueue;
        /// <summary>
        /// Status bit word from the latest queue read; Fix tests it against four error flags.
        /// </summary>
        private int printQueueStatus;

        public PrintJobStuckInQueueIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.diagnosticsData = diagnosticsData;
            this.testID = testID;
        }


        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();
            // The result stays as no problem unless a stuck-jobs problem or a failure is recorded
            // below.
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);

            // Update Ensure print spoolser running diag result.
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // if we failed to query the state of the printer, we are not to continue on with analysis.
            if (diagnosticsData.diagnosticDataException != null || diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                //Clear Print jobs is disabled for First Bit Reply/Cloud Roaming queue, so just return.
                return diagnoseInfo;
            }

            try
            {
                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                jobsInQueue = printQueueInfo.jobsCount;
                printQueueStatus = printQueueInfo.status;
                diagnosticsData.PrintQueueData.numJobsStuckInQueue = jobsInQueue;
                LoggerUtil.LogInfo($"Get print jobs count {jobsInQueue}");
                // A count of zero leaves the no-problem result in place.
                if (jobsInQueue > 0)
                {
                    String processName = Process.GetCurrentProcess().ProcessName;
                    // Outside a process whose name contains PrinterHealthMonitor, a single
                    // non-zero count is enough to report. Inside that process, the count must stay
                    // above zero through the polling below, so jobs that drain within 20 seconds
                    // are not reported.
                    if (String.IsNullOrEmpty(processName) || !processName.Contains("PrinterHealthMonitor"))
                    {
                        UpdateDiagnoseResultInfo(DetectedProblemId.JobsStuckInPrintQueue, "Jobs were found stuck in the queue [count " + jobsInQueue + "]");
                    }
                    else
                    {
                        // Poll for jobs for 20 seconds
                        for (int index = 0; index < 4; index++)
                        {
                            //4 times, 5 sec each (20 seconds total)
                            Task.Run(async () => { await Task.Delay(5000); }).Wait();
                            // Each pass blocks the calling thread for 5 seconds and then reads the
                            // queue again. For example, 3 jobs at first and 0 after the second
                            // pass breaks out at 10 seconds with no problem recorded. A count
                            // still above zero after all four passes (20 s) is reported with that
                            // last count. PrintQueueData.numJobsStuckInQueue keeps the first
                            // count; only the fields are refreshed.
                            printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                            jobsInQueue = printQueueInfo.jobsCount;
                            printQueueStatus = printQueueInfo.status;
                            if (jobsInQueue == 0)
                            {
                                break;
                            }
                        }
                        if (jobsInQueue > 0)
                        {
                            LoggerUtil.LogInfo(String.Format("print Queue Status during diagnosis {0}", printQueueStatus));
                            UpdateDiagnoseResultInfo(DetectedProblemId.JobsStuckInPrintQueue, "Jobs were found stuck in the queue [count " + jobsInQueue + "]");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception from the queue reads is recorded as a failed diagnosis rather than
                // rethrown, and diagnoseInfo is still returned.
                SetDiagnoseFailed(exception);
            }
            LoggerUtil.LogExit();

            return diagnoseInfo;
        }

        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry();
            // Starts as Success; UpdateFixResultInfo below records the outcome of each attempted
            // action.
            SetFixResult(FixResult.Success);

            // Update Ensure print spoolser running fix result.
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);


            try
            {
                // Uses the count saved by Diagnose, not a fresh read of the queue.
                if (jobsInQueue > 0)
                {
                    String processName = Process.GetCurrentProcess().ProcessName;
                    // Same process-name split as in Diagnose: outside the monitor process, the
                    // jobs are cleared with no status check.
                    if(String.IsNullOrEmpty(processName) || !processName.Contains("PrinterHealthMonitor"))
                    {
                        ClearPrintJobs();
                    }
                    else
                    {
                        LoggerUtil.LogInfo(String.Format("Print Queue Status {0}", printQueueStatus));
                        // Inside the monitor process, jobs are cleared only when the saved status
                        // word has all bits of at least one of these four flags set. Otherwise a
                        // NoAction entry marked as not fixed is recorded, and the jobs stay in the
                        // queue.
                        if (((printQueueStatus & (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_ERROR) == (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_ERROR) ||
                            ((printQueueStatus & (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PENDING_DELETION) == (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PENDING_DELETION) ||
                            ((printQueueStatus & (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAGE_PUNT) == (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAGE_PUNT) ||
                            ((printQueueStatus & (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_SERVER_UNKNOWN) == (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_SERVER_UNKNOWN))
                        {
                            Boolean isCleared = PrintUtil.ClearPrintJobs(diagnosticsData.PrintQueueData.QueueName);
                            LoggerUtil.LogInfo(String.Format("Clear print jobs status {0}", isCleared));
                            UpdateFixResultInfo(isCleared, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs);

                        }
                        else
                        {
                            UpdateFixResultInfo(false, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.NoAction);
                        }
                        // Read again after either branch, so finalPrintQueueData shows how many
                        // jobs remain.
                        jobsInQueue = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName).jobsCount;
                        diagnosticsData.finalPrintQueueData.numJobsStuckInQueue = jobsInQueue;
                    }
                }
            }
            catch (Exception exception)
            {
                // Covers exceptions from the clear and from the re-read; both are recorded as a
                // failed fix.
                SetFixFailed(exception);
            }

            LoggerUtil.LogExit();

            return fixInfo;
        }

        /// <summary>
        /// Clears every job from the queue and records the outcome as the ClearAllPrintJobs action.
        /// It then reads the count again into finalPrintQueueData. These are the same steps as the
        /// monitor branch in Fix, without the status check.
        /// </summary>
        private void ClearPrintJobs()
        {
            Boolean isCleared = PrintUtil.ClearPrintJobs(diagnosticsData.PrintQueueData.QueueName);
            LoggerUtil.LogInfo(String.Format("Clear print jobs status {0}", isCleared));
            UpdateFixResultInfo(isCleared, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs);
            jobsInQueue = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName).jobsCount;
            diagnosticsData.finalPrintQueueData.numJobsStuckInQueue = jobsInQueue;
        }
    }
}
