/*
 * Holds everything gathered about one print queue, including its identity, driver, ports,
 * container ids, status text and the stored diagnose-and-fix counter. DiagnosticsData fills one
 * instance and duplicates it with ShallowCopy to get the final snapshot.
 */
namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    internal class PrintQueue
    {
        internal string QueueName { get; set; }
        internal bool IsDefault { get; set; }
        internal bool IsShared { get; set; }
        /// <summary>
        /// In DiagnosticsData this flag decides whether port, IP and container lookups run; roam
        /// queues get ModelName "RoamQueue".
        /// </summary>
        internal bool IsRoamQueue { get; set; }
        internal string DxpModelName { get; set; }
        internal string DxpModelNumber { get; set; }
        /// <summary>
        /// May be replaced by a WSD port's container id or by a segment of the offline-fix port
        /// name, so it can differ from the value first read.
        /// </summary>
        internal string QueueContainerId { get; set; }
        internal string QueueInstanceId { get; set; }
        internal string HardwareId { get; set; }
        internal string DriverName { get; set; }
        internal string RoamQueuePortName { get; set; }
        /// <summary>
        /// The port read with the container properties, which can differ from
        /// QueueCreationTimePortName, the port resolved from the PnP device instance id.
        /// </summary>
        internal string PortName { get; set; }
        internal string QueueCreationTimePortName { get; set; }
        internal string PrinterOfflineFixPortName { get; set; }
        internal string IpAddress { get; set; }
        internal string PrinterOfflineFixPortIPAddress { get; set; }
        internal string serialNumber { get; set; }
        internal string Parent { get; set; }
        internal string CompatibleIds { get; set; }
        internal string Category { get; set; }
        internal string Manufacturer { get; set; }
        internal string DriverDate { get; set; }
        internal string DriverVersion { get; set; }
        internal string DriverDesc { get; set; }
        internal string DriverProvider { get; set; }
        internal string DeviceClass { get; set; }
        internal string InstallState { get; set; }
        internal string DeviceHasProblem { get; set; }
        internal string NotWorkingProperly { get; set; }
        internal string IsNetworkConnected { get; set; }
        internal string PrinterDriverDirectory { get; set; }
        internal string DriverInfName { get; set; }
        internal string MatchingDeviceId { get; set; }
        internal string DeviceClassGuid { get; set; }
        internal string printQueueState { get; set; }
        internal string pingStatus { get; set; }
        internal string isPrinterPaused { get; set; }
        internal string printQueueStatus { get; set; }
        internal int numJobsStuckInQueue { get; set; }
        /// <summary>
        /// Parsed from the count segment of the stored "count#time" text; it stays 0 when that text
        /// is missing or malformed.
        /// </summary>
        internal int diagonoseAndFixSuccessCount { get; set; }
        /// <summary>
        /// The second segment of the same "count#time" text; it stays empty when there is no '#'.
        /// </summary>
        internal string diagonoseAndFixSuccessLastUpdateTime { get; set; }
        internal bool IsTelemetrySendingThresholdReached { get; set; }
        internal string ContainerIdFriendlyName { get; set; }
        internal string ModelName { get; set; }

        /// <summary>
        /// MemberwiseClone copies every backing field. Because all fields are strings, bools or
        /// ints, the copy can be modified without changing the original.
        /// </summary>
        public PrintQueue ShallowCopy()
        {
            return (PrintQueue)this.MemberwiseClone();
        }

        /// <summary>
        /// Strings start empty, counts at 0 and flags false, so a queue that is never filled still
        /// yields non-null values.
        /// </summary>
        public PrintQueue()
        {
            QueueName = string.Empty;
            IsDefault = false;
            IsShared = false;
            IsRoamQueue = false;
            RoamQueuePortName = string.Empty;
            DxpModelName = string.Empty;
            DxpModelNumber = string.Empty;
            QueueContainerId = string.Empty;
            QueueInstanceId = string.Empty;
            HardwareId = string.Empty;
            serialNumber = string.Empty;
            DriverName = string.Empty;
            PortName = string.Empty;
            QueueCreationTimePortName = string.Empty;
            IpAddress = string.Empty;
            Parent = string.Empty;
            CompatibleIds = string.Empty;
            Category = string.Empty;
            Manufacturer = string.Empty;
            DriverDate = string.Empty;
            DriverVersion = string.Empty;
            DriverDesc = string.Empty;
            DriverProvider = string.Empty;
            DeviceClass = string.Empty;
            InstallState = string.Empty;
            DeviceHasProblem = string.Empty;
            NotWorkingProperly = string.Empty;
            IsNetworkConnected = string.Empty;
            PrinterDriverDirectory = string.Empty;
            DriverInfName = string.Empty;
            MatchingDeviceId = string.Empty;
            DeviceClassGuid = string.Empty;
            printQueueState = string.Empty;
            pingStatus = string.Empty;
            isPrinterPaused = string.Empty;
            printQueueStatus = string.Empty;
            numJobsStuckInQueue = 0;
            PrinterOfflineFixPortName = string.Empty;
            PrinterOfflineFixPortIPAddress = string.Empty;
            diagonoseAndFixSuccessCount = 0;
            diagonoseAndFixSuccessLastUpdateTime = string.Empty;
            IsTelemetrySendingThresholdReached = false;
            ContainerIdFriendlyName = string.Empty;
            ModelName = string.Empty;
        }
    }
}
