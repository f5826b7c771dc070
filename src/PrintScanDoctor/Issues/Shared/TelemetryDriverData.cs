/*
 * Records driver install and update API calls, with result codes as text and elapsed times as
 * ints, next to the queue's name, type, flags, model, hardware id, driver, port, IP, uuid and
 * network category. Unset strings read as empty and unset times as 0.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    public class TelemetryDriverData
    {
        public string installDriverAPIResultCode { get; set; }
        public string updateDriverAPIResultCode { get; set; }
        /// <summary>
        /// Both elapsed times are ints that stay 0 when the matching call was not timed.
        /// </summary>
        public int installDriverAPITimeElapsed { get; set; }
        public int updateDriverAPITimeElapsed { get; set; }
        public string printerFriendlyName { get; set; }
        public string printQueueType { get; set; }
        /// <summary>
        /// The default and shared flags are text here, unlike the bool IsDefault and IsShared in
        /// PrintQueue.
        /// </summary>
        public string isDefaultQueue { get; set; }
        public string isSharedQueue { get; set; }
        public string dxpModelName { get; set; }
        public string hardwareId { get; set; }
        public string driverName { get; set; }
        public string portName { get; set; }
        public string ipAddress { get; set; }
        public string uuid { get; set; }
        public string networkCategory { get; set; }
        public string apiFailureErrorContext { get; set; }
        public string ModelName { get; set; }

        /// <summary>
        /// Sets every string empty and both elapsed times to 0.
        /// </summary>
        public TelemetryDriverData()
        {
            installDriverAPIResultCode = string.Empty;
            updateDriverAPIResultCode = string.Empty;
            installDriverAPITimeElapsed = 0;
            updateDriverAPITimeElapsed = 0;
            printerFriendlyName = string.Empty;
            printQueueType = string.Empty;
            isDefaultQueue = string.Empty;
            isSharedQueue = string.Empty;
            dxpModelName = string.Empty;
            hardwareId = string.Empty;
            driverName = string.Empty;
            portName = string.Empty;
            ipAddress = string.Empty;
            uuid = string.Empty;
            networkCategory = string.Empty;
            apiFailureErrorContext = string.Empty;
            ModelName = string.Empty;
        }
    }
}
