namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK
{
    /// <summary>
    /// JSON property names of the print and HP service requests that PsdrHelper builds, and of
    /// the replies the callers read; the service reading and writing these payloads depends on
    /// these exact strings. Task, deploy and app requests arrive as JSON built by the callers.
    /// </summary>
    public class PsdrSDKConstants
    {
        /// <summary>
        /// These strings are the wire names and must match the service exactly, case included;
        /// JObject property lookup is case-sensitive.
        /// </summary>
        public const string PrinterNameJsonName = "printerName";
        public const string PortNameJsonName = "portName";
        /// <summary>
        /// portDescription appears only in the items of GetPrinterPortsListAsync replies.
        /// </summary>
        public const string PortDescriptionJsonName = "portDescription";
        public const string IpAddressJsonName = "ipAddress";
        public const string UuidJsonName = "uuid";
        public const string DiscoveryTimeoutJsonName = "discoveryTimeout";
        public const string DriverNameJsonName = "driverName";
        public const string DriverVersionJsonName = "driverVersion";
        public const string InfPathJsonName = "infPath";
        public const string OsArchitectureJsonName = "osArchitecture";
        public const string JobsJsonName = "jobs";
        public const string StatusJsonName = "status";
        public const string AttributesJsonName = "attributes";
        public const string IsRoamQueueJsonName = "isRoamQueue";
        public const string RoamQueuePortNameJsonName = "roamQueuePortName";
        public const string PrinterOfflineFixPortNameJsonName = "printerOfflineFixPortName";
        public const string DiagonoseAndFixSuccessInfoJsonName = "diagonoseAndFixSuccessInfo";
        public const string FunctionNameJsonName = "functionName";
        public const string ParametersJsonName = "parameters";
        public const string MetadataPackagePathJsonName = "metadataPackagePath";
        public const string FtpUrlJsonName = "ftpUrl";
        public const string SaveFileLocationJsonName = "saveFileLocation";
        public const string PropertyNameJsonName = "propertyName";
        public const string WmiQueryJsonName = "wmiQuery";
        public const string NetworkCategoryJsonName = "networkCategory";
        /// <summary>
        /// SerialNumber, ProductNumber, LastRunTime, TaskRegisteredTime and HPPSDrFolderHierarchy
        /// start with a capital, unlike the rest, and must keep that case.
        /// </summary>
        public const string SerialNumberJsonName = "SerialNumber";
        public const string ProductNumberJsonName = "ProductNumber";
        public const string TaskNameJsonName = "taskName";
        public const string TaskUriJsonName = "taskUri";
        public const string TaskFolderHierarchyJsonName = "taskFolderHierarchy";
        /// <summary>
        /// operationOnTask takes 0 for create, 1 for update, 2 for enable, 3 for disable and 4 for
        /// unregister.
        /// </summary>
        public const string OperationOnTaskJsonName = "operationOnTask";
        public const string LastRunTimeJsonName = "LastRunTime";
        public const string TaskRegisteredTimeJsonName = "TaskRegisteredTime";
        public const string MonitorFolderHierarchyJsonName = "HPPSDrFolderHierarchy";
        public const string AppFamilyNameJsonName = "appFamilyName";
    }
}
