using System;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    /// <summary>
    /// PrinterOfflineIssue class provides methods to diagnose and fix issues related to printer offline status.
    /// </summary>
    internal class PrinterOfflineIssue : Issue
    {
        private DiagnosticsData diagnosticsData;

        /// <summary>
        /// These flags are set by Diagnose and read by Fix on the same instance; they start false,
        /// and isPrinterReachable stays false if Diagnose returned early.
        /// </summary>
        private bool foundPortMismatch = false;

        private bool isPrinterReachable = false;

        private bool isPrinterStatusOffline = false;

        private bool isPrinterAttributeOffline = false;

        private string matchingPortName = string.Empty;

        private readonly DeviceDiscoveryUtil discoveryUtil = new DeviceDiscoveryUtil();

        /// <summary>
        /// Constructor for PrinterOfflineIssue class.
        /// </summary>
        public PrinterOfflineIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        /// <summary>
        /// Diagnose method checks for printer offline issues and updates diagnose result accordingly.
        /// </summary>
        /// <returns>PsdrDiagnoseInfo object</returns>
        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry('<');

            // Set default diagnose result
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);

            PrintQueue currentPrintQueue = diagnosticsData.PrintQueueData;

            // Update ensure spooler is running diagnose result
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // Ignore diagnostics if there are data collection errors
            if (diagnosticsData.diagnosticDataException != null)
            {
                return diagnoseInfo;
            }

            try
            {
                // Get the port name from print queue
                string currentPortName = currentPrintQueue.PortName;

                // Find the matching printer port
                matchingPortName = PortUtil.FindMatchingPrinterPort(diagnosticsData) ?? "";

                // Update diagnose result if the current port name doesn't match the matching port name
                if (!matchingPortName.Equals(currentPortName, StringComparison.OrdinalIgnoreCase))
                {
                    // Same port check as PortMismatchIssue, also kept here so that Fix can
                    // reassign the port.
                    string problemMessage = Messages.ProblemMessages[DetectedProblemId.PortMismatchDetected] +
                        " (Result: Current Port [" + currentPortName + "] Matching Port [" + matchingPortName + "])";

                    // Update diagnose result
                    UpdateDiagnoseResultInfo(DetectedProblemId.PortMismatchDetected, problemMessage);

                    // Store port mismatch information
                    diagnosticsData.PrintSubSystem.foundPortMismatch = "true";

                    foundPortMismatch = true;
                }

                // Get printer queue information
                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(currentPrintQueue.QueueName);

                // The queue info is used without a null check; a failure lands in the catch and
                // fails the diagnosis.
                LoggerUtil.LogInfo($"Get printer attributes {printQueueInfo.attributes}");

                // Check if the printer attributes are set to Offline
                if ((printQueueInfo.attributes & 1024) == 1024)
                {
                    // Update the flag to indicate that the printer is offline
                    isPrinterAttributeOffline = true;

                    // Update the diagnose result
                    UpdateDiagnoseResultInfo(DetectedProblemId.UsePrinterOfflineChecked);

                    // Store that printer is in offline mode 
                    diagnosticsData.PrintSubSystem.isPrinterAttributeOffline = "true";
                }

                // The status is logged in hexadecimal, so 128 appears as 80.
                LoggerUtil.LogInfo("Get printer status " + printQueueInfo.status.ToString("X"));
                // Check if the printer status is set to Offline
                if ((printQueueInfo.status & 128) == 128)
                {
                    // Update the flag to indicate that the printer is offline
                    isPrinterStatusOffline = true;
                    LoggerUtil.LogInfo("===========> Printer is in offline state.");

                    // Update the diagnose result
                    UpdateDiagnoseResultInfo(DetectedProblemId.PrinterStateOffline);

                    // Store printer status in diagnostics
                    diagnosticsData.PrintSubSystem.printerState = printQueueInfo.status.ToString("X");
                    // Store that printer is offline
                    diagnosticsData.PrintSubSystem.isPrinterStatusOffline = "true";
                }

                // Set Printer Reachable to True by default
                isPrinterReachable = true;
                // Check if the printer is connected
                if (!PortUtil.CheckPrinterConnection(diagnosticsData))
                {
                    isPrinterReachable = false;

                    // This uses the current port name, unlike the creation-time name that Fix uses
                    // to detect USB.
                    if (diagnosticsData.PrintQueueData.PortName.ToLower().StartsWith("usb"))
                    {
                        UpdateDiagnoseResultInfo(DetectedProblemId.PrinterConnectionProblem);
                    }
                    else
                    {
                        UpdateDiagnoseResultInfo(DetectedProblemId.PortIPAddressUnreachable);
                    }
                }
                LoggerUtil.LogInfo($"==========> Check printer connection. isPrinterReachable = {isPrinterReachable}");
            }
            catch (Exception e)
            {
                SetDiagnoseFailed(e);
            }

            LoggerUtil.LogExit('>');
            return diagnoseInfo;
        }

        /// <summary>
        /// Fix method fixes printer offline issues and updates fix result accordingly.
        /// </summary>
        /// <returns>PsdrFixInfo object</returns>
        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry('<');

            PrintQueue currentPrintQueue = diagnosticsData.PrintQueueData;

            // Get the port queue type
            bool isUSBPort = currentPrintQueue.QueueCreationTimePortName.ToUpper().StartsWith("USB");
            bool result = false;
            // Set default fix result
            SetFixResult(FixResult.Success);

            // Update ensure spooler is running fix result
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            // Ensure device node is enabled
            EnsureDeviceNodeisEnabled(diagnosticsData);

            UpdateDeviceNodeEnabledResult(diagnosticsData);

            try
            {
                // Check if matching port name exists in the system
                if (!PrintUtil.CheckPortExists(matchingPortName))
                {
                    // An empty match makes the discovery step below run, even without an offline
                    // state.
                    matchingPortName = "";
                }

                // If a port mismatch is found, update the port to the matching port
                if (foundPortMismatch && !string.IsNullOrEmpty(matchingPortName))
                {
                    bool portSetResult = PortUtil.SetPrinterPort(currentPrintQueue, matchingPortName);

                    diagnosticsData.UpdatePortData(matchingPortName);

                    UpdateFixResultInfo(portSetResult, DetectedProblemId.PortMismatchDetected, FixActionId.AssignMatchingPrinterPort);

                    diagnosticsData.finalPrintSubSystem.foundPortMismatch = (!portSetResult).ToString().ToLower();
                }

                // If the printer is set to offline status, attempt to bring it back online
                if (isPrinterAttributeOffline)
                {
                    // Local USB printers that cannot be reached are left marked offline, because
                    // clearing the attribute alone would not restore them.
                    if (!isUSBPort || isPrinterReachable)
                    {
                        result = PrintUtil.SetPrinterStateOnline(currentPrintQueue.QueueName);
                        UpdateFixResultInfo(result, DetectedProblemId.UsePrinterOfflineChecked, FixActionId.UncheckUsePrinterOffline);
                        diagnosticsData.finalPrintSubSystem.isPrinterAttributeOffline = (!result).ToString().ToLower();
                    }
                }

                // Runs when the printer is still offline, unreachable, or has no usable matching
                // port, even if the port was just reassigned.
                if (isPrinterStatusOffline || !isPrinterReachable || string.IsNullOrWhiteSpace(matchingPortName))
                {
                    Device device = null;
                    // Discover the matching WSD device if it is not USB port
                    if (!isUSBPort && (device = discoveryUtil.DiscoverMatchingWsdDevice(diagnosticsData)) != null)
                    {
                        bool createResult = PortUtil.CreateAndAssignPort(this, device, diagnosticsData);
                        // The result is recorded under the offline status, not under the port
                        // mismatch.
                        diagnosticsData.finalPrintSubSystem.isPrinterStatusOffline = (!createResult).ToString().ToLower();
                    }
                    else
                    {
                        // If the matching WSD device is not found, update fix result as failed
                        UpdateFixResultInfo(false, DetectedProblemId.PrinterStateOffline, FixActionId.CheckDeviceOnline);
                    }
                }

                // Update printerState
                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(currentPrintQueue.QueueName);
                // Reads the state after all repairs, so the final data reflects what the spooler
                // reports now.
                diagnosticsData.finalPrintSubSystem.printerState = printQueueInfo.status.ToString("X");

            }
            catch (Exception e)
            {
                SetFixFailed(e);
            }

            LoggerUtil.LogExit('>');
            return fixInfo;
        }
    }
}
