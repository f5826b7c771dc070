using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    /// <summary>
    /// DriverIssue class provides methods to diagnose and fix issues related to printer driver.
    /// </summary>
    internal class DriverIssue : Issue
    {
        /// <summary>
        /// This issue only reports the spooler check; it runs no driver-specific diagnosis or
        /// repair.
        /// </summary>
        private DiagnosticsData diagnosticsData;

        /// <summary>
        /// Constructor for DriverIssue class.
        /// </summary>
        public DriverIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        /// <summary>
        /// Diagnose method checks for printer driver issues and updates diagnose result accordingly.
        /// </summary>
        /// <returns>PsdrDiagnoseInfo object</returns>
        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();

            // Set default diagnose result
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);

            // Update ensure spooler is running diagnose result
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // Ignore diagnostics if there are data collection errors
            if (diagnosticsData.diagnosticDataException != null)
            {
                // Both exits return the same result; the early one skips only the exit log line.
                return diagnoseInfo;
            }

            LoggerUtil.LogExit();
            return diagnoseInfo;
        }

        /// <summary>
        /// Fix method fixes printer driver issues and updates fix result accordingly.
        /// </summary>
        /// <returns>PsdrFixInfo object</returns>
        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry();

            // Set default fix result
            SetFixResult(FixResult.Success);

            // Update ensure spooler is running fix result
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            LoggerUtil.LogExit();
            return fixInfo;
        }
    }
}
