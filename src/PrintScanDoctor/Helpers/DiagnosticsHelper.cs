using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues;
using Ixvevo.PrintScanDoctor.Issues.Print;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Runs the diagnose (and, when asked, fix) of one test on one print queue: the issue class of
    /// the TestId works on the queue's DiagnosticsData, which the response keeps for telemetry.
    /// </summary>
    internal static class DiagnosticsHelper
    {
        /// <summary>
        /// Failures never throw from here: they are recorded on the returned response, which has
        /// TimeElapsed set on every path, including the early UAC return.
        /// </summary>
        internal static PsdrTestResponse RunDiagnostics(PsdrTestRequest request)
        {
            LoggerUtil.LogEntry($"Id={request.Id}, QueueName={request.PrintQueueName}, Type={request.Type}");
            Stopwatch stopWatch = PsdrServiceHelper.StartTimer();
            PsdrTestResponse response = new PsdrTestResponse(request.Id);
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.SetDiagnoseFailed(PsdrServiceHelper.GetUACResponse(), PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch));
                return response;
            }

            if (!CommonUtil.IsValidPrintQueue(request))
            {
                response.SetDiagnoseFailed(DiagnoseResult.InvalidPrintQueueName, "Invalid print queue name provided");
            }
            else if (!Task.Run(() => DiagnoseAndFix(request, response)).Wait(response.GetPsdrTestTimeOutValueInMilliSeconds(request.Id)))
            {
                response.SetDiagnoseFailed(DiagnoseResult.InternalError, $"{request.Id} did not finish within its time-out");
            }
            response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
            LoggerUtil.LogExit($"DiagnoseResult={response.DiagnoseInfo.Result}, FixResult={response.FixInfo.Result}");
            return response;
        }

        /// <summary>
        /// Runs the tests of IdList, or every test when the list is empty, on the request's queue
        /// (found from the serial number when no queue is named); one response a test, in order.
        /// </summary>
        internal static IList<PsdrTestResponse> RunMultipleTests(PsdrGroupTestRequest groupRequest)
        {
            LoggerUtil.LogEntry();
            string printQueueName = groupRequest.PrintQueueName;
            if (string.IsNullOrWhiteSpace(printQueueName) && !string.IsNullOrWhiteSpace(groupRequest.SerialNumber))
            {
                PsdrRetrievePrintQueueNameResponse retrievePrintQueueNameRes = new PsdrRetrievePrintQueueNameResponse();
                QueueNameMapHelper.RetrievePrintQueueNamefromSerialNumber(groupRequest.SerialNumber, retrievePrintQueueNameRes);
                printQueueName = retrievePrintQueueNameRes.PrintQueueName;
            }

            // A null or empty IdList runs every TestId in declaration order, so a new TestId value
            // joins the all-tests run.
            IEnumerable<TestId> testIds = groupRequest.IdList != null && groupRequest.IdList.Count > 0
                ? groupRequest.IdList
                : Enum.GetValues(typeof(TestId)).Cast<TestId>();
            List<PsdrTestResponse> responses = new List<PsdrTestResponse>();
            foreach (TestId testId in testIds)
            {
                // This flag is static and shared by every test, so it is cleared before each one
                // so that one test's retry state does not carry into the next.
                DeviceUtil.IsDevNodeRetryDone = false;
                PsdrTestResponse response;
                // A standard OS queue gets a response for every test without any diagnostics
                // running; only its message is set, and the other fields keep the constructor's
                // values.
                if (PrintQueueHelper.IsStandardOSPrintQueue(printQueueName))
                {
                    response = new PsdrTestResponse(testId);
                    response.DiagnoseInfo.Message = "Diagnostics is not suported for this print queue";
                }
                else
                {
                    // Each test goes through RunDiagnostics, so elevation is checked and the queue
                    // validated once per test.
                    response = RunDiagnostics(new PsdrTestRequest { Id = testId, PrintQueueName = printQueueName, SerialNumber = groupRequest.SerialNumber, Type = groupRequest.Type });
                }
                responses.Add(response);
            }
            LoggerUtil.LogExit($"count={responses.Count}");
            return responses;
        }

        private static void DiagnoseAndFix(PsdrTestRequest request, PsdrTestResponse response)
        {
            try
            {
                // The response takes the data before Diagnose runs, so telemetry keeps whatever
                // was gathered even when Diagnose throws.
                response.diagnosticsData = new DiagnosticsData(request.PrintQueueName);
                Issue issue = CreateIssue(response.diagnosticsData, request.Id);
                response.DiagnoseInfo = issue.Diagnose();
                // Fix runs only when asked for and only after ProblemFound. Its own catch keeps a
                // fix failure from overwriting the diagnose result.
                if (request.Type == RequestType.DiagnoseAndFix && response.DiagnoseInfo.Result == DiagnoseResult.ProblemFound)
                {
                    try
                    {
                        response.FixInfo = issue.Fix();
                    }
                    catch (Exception ex)
                    {
                        LoggerUtil.LogException(ex);
                        response.SetFixFailed(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                response.SetDiagnoseFailed(ex);
            }
        }

        private static Issue CreateIssue(DiagnosticsData diagnosticsData, TestId testId)
        {
            switch (testId)
            {
                case TestId.PrintSpooler:
                    return new PrintSpoolerIssue(diagnosticsData, testId);
                case TestId.PrintJobStuckInQueue:
                    return new PrintJobStuckInQueueIssue(diagnosticsData, testId);
                case TestId.DeviceManager:
                    return new DeviceManagerIssue(diagnosticsData, testId);
                case TestId.PrintQueueErrors:
                    return new PrintQueueIssue(diagnosticsData, testId);
                case TestId.DriverCheck:
                    return new DriverIssue(diagnosticsData, testId);
                case TestId.PrinterOffline:
                    return new PrinterOfflineIssue(diagnosticsData, testId);
                // Any TestId without a case of its own falls here, so a new TestId needs its own
                // case or it runs PortMismatchIssue.
                default:
                    return new PortMismatchIssue(diagnosticsData, testId);
            }
        }
    }
}
