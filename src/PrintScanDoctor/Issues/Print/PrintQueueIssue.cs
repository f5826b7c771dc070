/*
 * Detects a paused print queue and other printer error states, and resumes a paused queue.
 * Diagnose reads the queue's status word, stores it as hex in PrintSubSystem, and sets two flags:
 * one for the paused bit and one for any other error bit in a fixed mask. Those other bits are
 * split one at a time and mapped to problem IDs. Fix depends on the flags, so Diagnose must run
 * first on the same instance. Fix resumes only a paused queue, then derives the overall fix result
 * from every attempted action, including the NoAction entries that Diagnose already added for
 * errors it cannot fix.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class PrintQueueIssue : Issue
    {
        /// <summary>
        /// Shared diagnostics object: it supplies the queue name and receives the printer state,
        /// paused flag and queue status from before and after the fix.
        /// </summary>
        private DiagnosticsData diagnosticsData;

        public PrintQueueIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.diagnosticsData = diagnosticsData;
            this.testID = testID;
        }


        private Boolean isPrinterPaused = false; // flag is to maintain the printer is paused or not so that fix can be done easily.
        /// <summary>
        /// Set when error bits other than paused are found. It makes Fix mark the final queue
        /// status as NoAction, though a resume attempt overwrites that.
        /// </summary>
        private Boolean foundProblemButUnableToFix = false;

        /// <summary>
        /// Diagnose if the print queue status is paused.
        /// </summary>
        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);

            // Update Ensure print spoolser running fix result.
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // if we failed to query the state of the printer, we are not to continue on with analysis.
            if (diagnosticsData.diagnosticDataException != null)
            {
                return diagnoseInfo;
            }

            try
            {
                int status = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName).status;
                LoggerUtil.LogInfo(String.Format("Get printer status {0}", status));
                // Stored as uppercase hex with no prefix; for example, a status of 130 is stored
                // as 82.
                diagnosticsData.PrintSubSystem.printerState = status.ToString("X");
                // Paused is the only state this class can fix. Its entry is recorded and
                // printQueueStatus is set, but a later error bit can overwrite printQueueStatus.
                if ((status & (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAUSED) == (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAUSED)
                {
                    isPrinterPaused = true;
                    diagnosticsData.PrintQueueData.isPrinterPaused = "true";
                    UpdateDiagnoseResultInfo(DetectedProblemId.PrinterStatePaused);
                    diagnosticsData.PrintQueueData.printQueueStatus = DetectedProblemId.PrinterStatePaused.ToString();
                    
                }
                //Only possible if value is non zero, so lets check for other errors
                if ((status > (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAUSED) &&
                    ((status & 117184638) != 0))
                {
                    //117184638 is 0x6FC187E, the mask of the error bits other than paused
                    foundProblemButUnableToFix = true;
                    // Splits the status word into single bits, so each mapped error gets its own
                    // diagnose entry and its own NoAction fix entry.
                    UpdatePrinterStatusAllErrors(status);
                }
            }
            catch (Exception exception)
            {
                // A failed status read is recorded as a failed diagnosis; flags set before the
                // failure keep their values.
                SetDiagnoseFailed(exception);
            }

            LoggerUtil.LogExit();

            return diagnoseInfo;
        }

        /// <summary>
        /// Bring the printer back to normal if it's paused.
        /// </summary>
        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry();
            // Provisional only: UpdateFixResultCode below reassigns Result from the list of
            // attempted actions.
            SetFixResult(FixResult.Success);

            // Update Ensure print spoolser running fix result.
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            if (foundProblemButUnableToFix)
            {
                // Set before the resume, so a resume attempt overwrites it with True or False.
                diagnosticsData.finalPrintQueueData.printQueueStatus = "NoAction";
            }
            try
            {
                if (isPrinterPaused)
                {
                    Boolean resumeResult = PrintUtil.SetPrinterStateResume(diagnosticsData.PrintQueueData.QueueName);
                    // The final paused flag is the inverse of the resume result: a successful
                    // resume writes false and a failed one writes true.
                    diagnosticsData.finalPrintQueueData.isPrinterPaused = (!resumeResult).ToString().ToLower();
                    LoggerUtil.LogInfo(String.Format("Set printer state resume {0}", resumeResult));
                    diagnosticsData.finalPrintQueueData.printQueueStatus = resumeResult.ToString();
                    UpdateFixResultInfo(resumeResult, DetectedProblemId.PrinterStatePaused, FixActionId.SetPrinterStatusResume);
                }

                // Runs after the resume, so the resume entry is counted along with the NoAction
                // entries that Diagnose added.
                UpdateFixResultCode();
                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                // The status is read again and stored as hex, so the before and after printer
                // states can be compared.
                diagnosticsData.finalPrintSubSystem.printerState = printQueueInfo.status.ToString("X");
            }
            catch (Exception exception)
            {
                SetFixFailed(exception);
            }
            LoggerUtil.LogExit();

            return fixInfo;
        }

        /// <summary>
        /// Tests bits 0 to 30 in ascending order and passes each set bit alone to
        /// UpdatePrinterStatus; bit 31 is not tested. For example, a status with bits 3 and 4 set
        /// makes two calls, one with 8 and one with 16.
        /// </summary>
        private void UpdatePrinterStatusAllErrors(int status)
        {
            // Loop through all the bits 0-30 and see if they are set
            // Ignore values not in our list
            int bitMask = 0;
            for (int powCounter = 0; powCounter < 31; powCounter++)
            {
                bitMask = 1 << powCounter;
                if ((status & bitMask) > 0)
                {
                    UpdatePrinterStatus(bitMask);
                }
            }
        }

        /// <summary>
        /// Maps one status bit to a problem ID and records it. A bit with no matching entry is
        /// ignored, because FirstOrDefault then yields default(DetectedProblemId), which the check
        /// below skips.
        /// </summary>
        private void UpdatePrinterStatus(int status)
        {
            LoggerUtil.LogEntry($"status={status}");

            // The map is rebuilt on every call. A key matches when all of its bits are present in
            // the argument.
            var seedValues = new Dictionary<int, DetectedProblemId>()
            {
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_ERROR, DetectedProblemId.PrinterStateError },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PENDING_DELETION, DetectedProblemId.PrinterStatePendingDeletion },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAPER_JAM, DetectedProblemId.PrinterStatePaperJam },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAPER_OUT, DetectedProblemId.PrinterStateOutOfPaper },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAPER_PROBLEM, DetectedProblemId.PrinterStatePaperProblem },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_OUTPUT_BIN_FULL, DetectedProblemId.PrinterStateOutputBinFull },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_NOT_AVAILABLE, DetectedProblemId.PrinterStateNotAvailable },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_NO_TONER, DetectedProblemId.PrinterStateNoToner },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_PAGE_PUNT, DetectedProblemId.PrinterStatePagePunt },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_USER_INTERVENTION, DetectedProblemId.PrinterStateUserIntervention },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_OUT_OF_MEMORY, DetectedProblemId.PrinterStateOutOfMemory },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_DOOR_OPEN, DetectedProblemId.PrinterStateDoorOpen },
                { (int)PrintQueueInfo.PrintPrinterStatus.PRINTER_STATUS_SERVER_UNKNOWN, DetectedProblemId.PrinterStateServerUnknown },
                { 33554432, DetectedProblemId.PrinterStateServerOffline },
                { 67108864, DetectedProblemId.PrinterStateNeedDriverUpdate }
            };
            // Don't include 0 here or we will always list PPausedError in diagnoseData
            IEnumerable<KeyValuePair<int, DetectedProblemId>> results = from x in seedValues where ((status & x.Key) == x.Key) select x;
            // If more than one key matched, the first in the dictionary's enumeration order is
            // used.
            DetectedProblemId faultName = results.Select(x => x.Value).FirstOrDefault();
            
            // Each matched bit overwrites printQueueStatus, so when several mapped errors are
            // present, the one for the highest bit remains.
            if (faultName != default(DetectedProblemId))
            {
                // Record the fault found as the queue status
                diagnosticsData.PrintQueueData.printQueueStatus = faultName.ToString();
                // add results to diagnose collection
                UpdateDiagnoseResultInfo(faultName);
                LoggerUtil.LogInfo(String.Format("State {0}", faultName));

                if (faultName == DetectedProblemId.PrinterStatePaused)
                {
                    isPrinterPaused = true;
                }
                else
                {
                    // Errors this class cannot fix get a NoAction entry marked as not fixed during
                    // Diagnose; UpdateFixResultCode later reads these entries.
                    UpdateFixResultInfo(false, faultName, FixActionId.NoAction);
                }
            }
            LoggerUtil.LogExit();
        }
 

        /// <summary>
        /// Reassigns fixInfo.Result from the attempted actions, scanned in order. The first entry
        /// with a default action ID gives FailedAutoFixNotSupported, and the first FAILURE entry
        /// gives Failed; whichever comes first decides. If the list is missing or has no such
        /// entry, Result stays Success.
        /// </summary>
        private void UpdateFixResultCode()
        {
            // Initialize fix result to success.
            fixInfo.Result = FixResult.Success;

            if (fixInfo.AttemptedFixActionList != null)
            {
                foreach (FixActionInfo actionInfo in fixInfo.AttemptedFixActionList)
                {
                    if (actionInfo.ActionId == default(FixActionId))
                    {
                        fixInfo.Result = FixResult.FailedAutoFixNotSupported;
                        break;
                    }
                    if (actionInfo.Status == FixActionStatus.FAILURE)
                    {
                        fixInfo.Result = FixResult.Failed;
                        break;
                    }
                }
            }

        }
    }
}
