/*
 * Holds a print queue's details as text, with fields that parallel many PrintQueue properties,
 * such as state, names, model, container and instance ids, driver, ports, IP, pause and status.
 * Only the stuck-job count and the success counter are ints. The constructor sets every field to
 * an empty or zero default.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    public class TelemetryPrintQueueData
    {
        public string printQueueState { get; set; }
        public string friendlyName { get; set; }
        public string type { get; set; }
        public string isDefault { get; set; }
        public string isShared { get; set; }
        public string dxpModelName { get; set; }
        public string containerId { get; set; }
        public string instanceId { get; set; }
        public string hardwareId { get; set; }
        public string driverName { get; set; }
        public string portName { get; set; }
        public string creationTimePortName { get; set; }
        public string isPrinterPaused { get; set; }
        public string printQueueStatus { get; set; }
        public string portIpAddress { get; set; }
        /// <summary>
        /// Stays 0 until set, so an unread count looks the same as an empty queue.
        /// </summary>
        public int numOfJobStuckInQueue { get; set; }
        public string printerOfflineFixPortName { get; set; }
        /// <summary>
        /// Text here, while PrintQueue keeps the matching IsTelemetrySendingThresholdReached as a
        /// bool.
        /// </summary>
        public string isTelemetrySendingThresholdReached { get; set; }
        /// <summary>
        /// The success counter is an int that defaults to 0.
        /// </summary>
        public int diagnoseSuccessCounterVal { get; set; }
        public string pingStatus { get; set; }

        /// <summary>
        /// Sets every string empty and both counters to 0.
        /// </summary>
        public TelemetryPrintQueueData()
        {
            printQueueState = string.Empty;
            friendlyName = string.Empty;
            type = string.Empty;
            isDefault = string.Empty;
            isShared = string.Empty;
            dxpModelName = string.Empty;
            containerId = string.Empty;
            instanceId = string.Empty;
            hardwareId = string.Empty;
            driverName = string.Empty;
            portName = string.Empty;
            creationTimePortName = string.Empty;
            isPrinterPaused = string.Empty;
            printQueueStatus = string.Empty;
            portIpAddress = string.Empty;
            numOfJobStuckInQueue = 0;
            printerOfflineFixPortName = string.Empty;
            isTelemetrySendingThresholdReached = string.Empty;
            diagnoseSuccessCounterVal = 0;
            pingStatus = string.Empty;
        }
    }
}
