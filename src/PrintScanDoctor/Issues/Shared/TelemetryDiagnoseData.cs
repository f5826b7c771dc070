/*
 * Records the outcome of diagnosing and fixing one issue: its id and name, whether it was found,
 * detected problems, diagnose and fix results, elapsed time, resolution details and failure
 * context text. All fields are strings except issueFound.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    public class TelemetryDiagnoseData
    {
        public string issueId { get; set; }
        public string issueName { get; set; }
        public bool issueFound { get; set; }
        public string detectedProblems { get; set; }
        public string diagnoseResult { get; set; }
        public string printQresolutionDetailsueueType { get; set; }
        public string fixResult { get; set; }
        /// <summary>
        /// Elapsed time is kept as text rather than a number.
        /// </summary>
        public string diagnosticsAPITimeElapsed { get; set; }
        public string diagnoseApiFailureErrorContext { get; set; }
        public string resolutionDetails { get; set; }
        public string fixApiFailureErrorContext { get; set; }

        /// <summary>
        /// Sets every string empty and issueFound false, so an unfilled record reads as "not
        /// found".
        /// </summary>
        public TelemetryDiagnoseData()
        {
            issueId = string.Empty;
            issueName = string.Empty;
            issueFound = false;
            detectedProblems = string.Empty;
            diagnoseResult = string.Empty;
            printQresolutionDetailsueueType = string.Empty;
            fixResult = string.Empty;
            diagnosticsAPITimeElapsed = string.Empty;
            diagnoseApiFailureErrorContext = string.Empty;
            fixApiFailureErrorContext = string.Empty;
            resolutionDetails = string.Empty;
        }
    }
}
