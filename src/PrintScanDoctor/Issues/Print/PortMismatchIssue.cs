using System;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    /// <summary>
    /// PortMismatchIssue class provides methods to diagnose and fix issues related to printer port mismatch.
    /// </summary>
    internal class PortMismatchIssue : Issue
    {
        private readonly DiagnosticsData diagnosticsData;

        /// <summary>
        /// Filled by Diagnose and reused by Fix; empty means no matching port was found.
        /// </summary>
        private string matchingPortName = string.Empty;

        /// <summary>
        /// One discovery helper is kept per instance and used only in Fix.
        /// </summary>
        private readonly DeviceDiscoveryUtil discoveryUtil = new DeviceDiscoveryUtil();

        /// <summary>
        /// Constructor for PortMismatchIssue class.
        /// </summary>
        public PortMismatchIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        /// <summary>
        /// Diagnose method checks for port mismatch issues and updates diagnose result accordingly.
        /// </summary>
        /// <returns>PsdrDiagnoseInfo object</returns>
        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();

            // Set default diagnose result
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);

            // Read before the data-error check, but used only after that check has passed.
            PrintQueue currentPrintQueue = diagnosticsData.PrintQueueData;

            // Update ensure spooler is running diagnose result
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // Ignore diagnostics if there are data collection errors
            if (diagnosticsData.diagnosticDataException != null)
            {
                return diagnoseInfo;
            }

            // Any exception marks the diagnosis failed instead of reaching the caller.
            try
            {
                // Get the port name from print queue
                string currentPortName = currentPrintQueue.PortName;

                // Find the matching printer port
                matchingPortName = PortUtil.FindMatchingPrinterPort(diagnosticsData) ?? "";

                // Update diagnose result if the current port name doesn't match the matching port name
                if (!matchingPortName.Equals(currentPortName, StringComparison.OrdinalIgnoreCase))
                {
                    // Example detail: " (Result: Current Port [USB001] Matching Port [])" when no
                    // match was found; an empty match always counts as a mismatch.
                    string problemMessage = Messages.ProblemMessages[DetectedProblemId.PortMismatchDetected] + 
                        " (Result: Current Port [" + currentPortName + "] Matching Port [" + matchingPortName + "])";

                    // Update diagnose result
                    UpdateDiagnoseResultInfo(DetectedProblemId.PortMismatchDetected, problemMessage);

                    // Store port mismatch information
                    diagnosticsData.PrintSubSystem.foundPortMismatch = "true";
                }
            }
            catch (Exception ae)
            {
                SetDiagnoseFailed(ae);
            }

            LoggerUtil.LogExit();

            // Return the diagnose information object
            return diagnoseInfo;
        }

        /// <summary>
        /// Fix method fixes port mismatch issues and updates fix result accordingly.
        /// </summary>
        /// <returns>PsdrFixInfo object</returns>
        public override PsdrFixInfo Fix()
        {
            // Relies on Diagnose having set matchingPortName; otherwise it stays empty and the fix
            // falls through to WSD discovery.
            LoggerUtil.LogEntry();

            PrintQueue currentPrintQueue = diagnosticsData.PrintQueueData;

            // This uses the port name from when the queue was created, not the current one, so a
            // queue that was moved to another port still counts as USB.
            bool isUSBPort = currentPrintQueue.QueueCreationTimePortName.ToUpper().StartsWith("USB");

            string actionMessage = Messages.ActionMessages[FixActionId.FindExistingMatchingPrinterPort];

            // Set default fix result
            SetFixResult(FixResult.Success);

            // Update ensure spooler is running fix result
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            // Ensure device node is enabled
            EnsureDeviceNodeisEnabled(diagnosticsData);

            // The device node is enabled before ports are touched, so that port assignment and
            // discovery can see the device.
            UpdateDeviceNodeEnabledResult(diagnosticsData);

            try
            {
                // Check if matching port name exists in the system
                if (!PrintUtil.CheckPortExists(matchingPortName))
                {
                    // A match that no longer exists on the system is dropped, so the fix falls
                    // through to discovery instead of assigning a missing port.
                    matchingPortName = "";
                }

                if (!string.IsNullOrEmpty(matchingPortName))
                {
                    // Set the printer port to the matching port name and update fix result
                    bool portSetResult = PortUtil.SetPrinterPort(currentPrintQueue, matchingPortName);

                    // Recorded as "false" when the assignment succeeded, meaning no mismatch
                    // remains.
                    diagnosticsData.finalPrintSubSystem.foundPortMismatch = (!portSetResult).ToString().ToLower();

                    // The cached port data is updated even when the assignment failed.
                    diagnosticsData.UpdatePortData(matchingPortName);

                    UpdateFixResultInfo(portSetResult, DetectedProblemId.PortMismatchDetected, FixActionId.AssignMatchingPrinterPort);

                }
                else
                {
                    // If the matching port name doesn't exist, try to automate port assignment if it is not USB port
                    Device device = null;
                    // Discover the matching WSD device if it is not USB port
                    if (!isUSBPort && ((device = discoveryUtil.DiscoverMatchingWsdDevice(diagnosticsData)) != null))
                    {
                        // Create and Assign a printer port to the discovered WSD device
                        bool createResult = PortUtil.CreateAndAssignPort(this, device, diagnosticsData);
                        // CreateAndAssignPort is given this issue, which is presumably where it
                        // records its own fix result; only the remaining mismatch is recorded
                        // here.
                        diagnosticsData.finalPrintSubSystem.foundPortMismatch = (!createResult).ToString().ToLower();
                    }
                    else
                    {
                        // If the matching WSD device is not found, update fix result as failed
                        UpdateFixResultInfo(false, DetectedProblemId.PortIPAddressUnreachable, FixActionId.CheckDeviceOnline);

                        // USB queues never try WSD discovery, so without an existing match they
                        // always end here.
                        diagnosticsData.finalPrintSubSystem.foundPortMismatch = true.ToString().ToLower();
                    }
                }
            }
            catch (Exception e)
            {
                SetFixFailed(e);
            }

            LoggerUtil.LogExit();
            return fixInfo;
        }
    }
}
