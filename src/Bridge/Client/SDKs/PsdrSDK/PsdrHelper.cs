using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK
{
    /// <summary>
    /// The print service's commands (PrintCommands ids) and the HP service's (HPServiceCommands
    /// ids) on the elevated service: one RPC call each. A failure reaches the caller as an
    /// exception whose HResult is the service's PsdrServiceErrors code (or 1722 with no service).
    /// </summary>
    public static class PsdrHelper
    {
        private static RpcClient client = RpcClient.GetClientForEndpoint("HPPrintScanDoctorSvcRpcEndpoint");
        private static DiagnosticsEventSource logger = DiagnosticsEventSource.Log;
        private static UtilHelper utilHelper = new UtilHelper(logger, PsdrServiceErrors.ErrorMessages);

        private const string PrintServiceName = "PrintService";
        private const string HPServiceName = "HPService";

        /// <summary>
        /// The service has no command that runs a function: the first id past PrintCommands, which
        /// the print service answers with FunctionNotFoundError.
        /// </summary>
        private const uint RunCommandFunctionCommand = (uint)PrintCommands.GetHPSATaskStatus + 1;

        private static Task<T> RunAsync<T>(uint command, JObject request)
        {
            return RunAsync<T>(command, request.ToString(Formatting.None));
        }

        private static Task<T> RunAsync<T>(uint command, string requestJson)
        {
            return RpcClientUtil.RunCustomCapabilityCommandAsync<T>(client, utilHelper, logger, PrintServiceName, requestJson, command);
        }

        private static JObject QueueRequest(string printQueueName)
        {
            return new JObject { [PsdrSDKConstants.PrinterNameJsonName] = printQueueName };
        }

        /// <summary>
        /// Clears the queue's jobs, sets it online or resumes it (command ClearPrintJobs,
        /// SetPrinterOnline or ResumePrinter).
        /// </summary>
        public static async Task<bool> SetPrinterInfoAsync(string printQueueName, PrintCommands command)
        {
            return await RunAsync<bool>((uint)command, QueueRequest(printQueueName));
        }

        public static async Task<bool> CreateTcpIpPortAsync(string portName, string ipAddress)
        {
            return await RunAsync<bool>((uint)PrintCommands.CreatePrinterPort, new JObject
            {
                [PsdrSDKConstants.PortNameJsonName] = portName,
                [PsdrSDKConstants.IpAddressJsonName] = ipAddress
            });
        }

        /// <summary>
        /// printerName, portName, driverName, jobs (count), status (PRINTER_STATUS bits),
        /// attributes, isRoamQueue, roamQueuePortName, printerOfflineFixPortName,
        /// diagonoseAndFixSuccessInfo.
        /// </summary>
        public static async Task<JObject> GetPrinterInfoAsync(string printQueueName)
        {
            return await RunAsync<JObject>((uint)PrintCommands.GetPrinterInfo, QueueRequest(printQueueName));
        }

        public static async Task<bool> SetPrinterPortAsync(string printQueueName, string portName)
        {
            JObject request = QueueRequest(printQueueName);
            request[PsdrSDKConstants.PortNameJsonName] = portName;
            return await RunAsync<bool>((uint)PrintCommands.SetPrinterPort, request);
        }

        public static async Task<bool> SetPrinterDiagonoseAndFixSuccessInfoAsync(string printQueueName, string info)
        {
            JObject request = QueueRequest(printQueueName);
            request[PsdrSDKConstants.DiagonoseAndFixSuccessInfoJsonName] = info;
            return await RunAsync<bool>((uint)PrintCommands.SetDiagonoseAndFixSuccessInfo, request);
        }

        /// <summary>
        /// Items { portName, portDescription }.
        /// </summary>
        public static async Task<JArray> GetPrinterPortsListAsync()
        {
            return await RunAsync<JArray>((uint)PrintCommands.GetPrinterPorts, new JObject());
        }

        public static async Task<bool> AddPrinterAsync(string printQueue, string port, string driverName)
        {
            JObject request = QueueRequest(printQueue);
            request[PsdrSDKConstants.PortNameJsonName] = port;
            request[PsdrSDKConstants.DriverNameJsonName] = driverName;
            return await RunAsync<bool>((uint)PrintCommands.AddNewPrinter, request);
        }

        public static async Task<bool> AddLocalPortAsync(string portName)
        {
            return await RunAsync<bool>((uint)PrintCommands.AddLocalPort, new JObject { [PsdrSDKConstants.PortNameJsonName] = portName });
        }

        public static async Task<bool> SetDefaultPrinterAsync(string printQueueName)
        {
            return await RunAsync<bool>((uint)PrintCommands.SetTheDefaultPrinter, QueueRequest(printQueueName));
        }

        /// <summary>
        /// Always fails with FunctionNotFoundError: the service runs no functions.
        /// </summary>
        public static async Task<string> ExecuteRunCommandFunctionAsync(string functionName, string parameters)
        {
            return await RunAsync<string>(RunCommandFunctionCommand, new JObject
            {
                [PsdrSDKConstants.FunctionNameJsonName] = functionName,
                [PsdrSDKConstants.ParametersJsonName] = parameters
            });
        }

        public static async Task<bool> DeletePrinterAsync(string printQueueName)
        {
            return await RunAsync<bool>((uint)PrintCommands.DeleteThePrinter, QueueRequest(printQueueName));
        }

        /// <summary>
        /// Installs the device metadata package in the folder or archive at that path (command
        /// InstallDeviceMetadata); InvalidMetadataPackageStructure when it holds none.
        /// </summary>
        public static async Task<bool> InstallDXPForSmartDriverAsync(string metadataSourcePath)
        {
            return await RunAsync<bool>((uint)PrintCommands.InstallDeviceMetadata, new JObject { [PsdrSDKConstants.MetadataPackagePathJsonName] = metadataSourcePath });
        }

        /// <summary>
        /// driverName, driverVersion, infPath of the queue's driver.
        /// </summary>
        public static async Task<JObject> GetPrinterDriverInfoAsync(string printQueueName)
        {
            return await RunAsync<JObject>((uint)PrintCommands.GetPrinterDriverInfo, QueueRequest(printQueueName));
        }

        /// <summary>
        /// SerialNumber and ProductNumber, read by the service from the printer's LEDM pages.
        /// </summary>
        public static async Task<JObject> GetSerialNumberAndProductNumberfromPrinterAsync(string ipAddress)
        {
            return await RunAsync<JObject>((uint)PrintCommands.GetPrinterSerialNumberAndProductNumber, new JObject { [PsdrSDKConstants.IpAddressJsonName] = ipAddress });
        }

        /// <summary>
        /// The IPv4 address the printer at that (IPv6) address reports over LEDM.
        /// </summary>
        public static async Task<string> GetIpAddressfromPrinterAsync(string ipAddress)
        {
            return await RunAsync<string>((uint)PrintCommands.GetPrinterIPAddress, new JObject { [PsdrSDKConstants.IpAddressJsonName] = ipAddress });
        }

        /// <summary>
        /// DeviceLedmSupport value: 0 unknown (no answer), 1 LEDM, 2 not LEDM.
        /// </summary>
        public static async Task<uint> IsPrinterSupportsLEDMAsync(string ipAddress)
        {
            return await RunAsync<uint>((uint)PrintCommands.CheckPrinterSupportsLedm, new JObject { [PsdrSDKConstants.IpAddressJsonName] = ipAddress });
        }

        public static async Task<bool> FtpDownloadFileAsync(string ftpUrl, string saveFileLocation)
        {
            return await RunAsync<bool>((uint)PrintCommands.FtpFileDownload, new JObject
            {
                [PsdrSDKConstants.FtpUrlJsonName] = ftpUrl,
                [PsdrSDKConstants.SaveFileLocationJsonName] = saveFileLocation
            });
        }

        public static async Task<bool> AddPrinterDriverPackageAsync(string sourceInfFileName, string driverName, string osArchitecture)
        {
            return await RunAsync<bool>((uint)PrintCommands.AddDriverPackage, new JObject
            {
                [PsdrSDKConstants.InfPathJsonName] = sourceInfFileName,
                [PsdrSDKConstants.DriverNameJsonName] = driverName,
                [PsdrSDKConstants.OsArchitectureJsonName] = osArchitecture
            });
        }

        /// <summary>
        /// The property's value in the first object the WMI query returns (command RetrieveSystemData).
        /// </summary>
        public static async Task<string> GetWMIPropertyValue(string propertyName, string wmiQuery)
        {
            return await RunAsync<string>((uint)PrintCommands.RetrieveSystemData, new JObject
            {
                [PsdrSDKConstants.PropertyNameJsonName] = propertyName,
                [PsdrSDKConstants.WmiQueryJsonName] = wmiQuery
            });
        }

        /// <summary>
        /// Creates (operationOnTask 0), updates (1), enables (2), disables (3) or unregisters (4)
        /// the task the JSON describes.
        /// </summary>
        public static async Task<bool> CreateOrUpdateTaskAsync(string taskJson)
        {
            return await RunAsync<bool>((uint)PrintCommands.CreateOrUpdateTask, taskJson);
        }

        /// <summary>
        /// Copies the monitor binaries into the folder the JSON names (HPPSDrFolderHierarchy).
        /// </summary>
        public static async Task<bool> DeployMonitorBinaries(string deployJson)
        {
            return await RunAsync<bool>((uint)PrintCommands.DeployMonitorBinaries, deployJson);
        }

        public static async Task<bool> UnRegisterScheduledTaskAsync(string taskJson)
        {
            return await RunAsync<bool>((uint)PrintCommands.UnRegisterTask, taskJson);
        }

        /// <summary>
        /// The task's state as Windows TASK_STATE (0 unknown, 1 disabled, 2 queued, 3 ready, 4 running).
        /// </summary>
        public static async Task<uint> GetHPSATaskStatus(string taskJson)
        {
            return await RunAsync<uint>((uint)PrintCommands.GetHPSATaskStatus, taskJson);
        }

        public static async Task<bool> IsMonitorServiceRunning(string taskJson)
        {
            return await RunAsync<bool>((uint)PrintCommands.IsMonitorServiceRunning, taskJson);
        }

        /// <summary>
        /// LastRunTime and TaskRegisteredTime (dd/MM/yyyy) of the task.
        /// </summary>
        public static async Task<JObject> GetTaskProperties(string taskJson)
        {
            return await RunAsync<JObject>((uint)PrintCommands.GetTaskProperties, taskJson);
        }

        public static async Task<bool> DeleteTaskFolderAsync(string taskFolderHierarchy)
        {
            return await RunAsync<bool>((uint)PrintCommands.DeleteTaskFolder, new JObject { [PsdrSDKConstants.TaskFolderHierarchyJsonName] = taskFolderHierarchy });
        }

        /// <summary>
        /// The JSON already names the app (appFamilyName), so it is sent as it is.
        /// </summary>
        public static async Task<bool> IsAppInstalled(string appFamilyName, string isAppInstalledJson)
        {
            return await RunAsync<bool>((uint)PrintCommands.IsAppInstalled, isAppInstalledJson);
        }

        public static async Task<bool> UnInstallNTServiceAndMonitor()
        {
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, HPServiceName, "{}", (uint)HPServiceCommands.UnInstallNTServiceAndMonitor);
        }

        /// <summary>
        /// Installs the WSD printer found at that address or with that endpoint id (either may be
        /// empty) and returns the name of its print queue; InstallTimeoutError when no such printer
        /// is found.
        /// </summary>
        public static async Task<string> InstallPrinterAsync(string ipAddress, string uuid, uint discoveryTimeout)
        {
            return await RunAsync<string>((uint)PrintCommands.InstallPrinter, new JObject
            {
                [PsdrSDKConstants.IpAddressJsonName] = ipAddress,
                [PsdrSDKConstants.UuidJsonName] = uuid,
                [PsdrSDKConstants.DiscoveryTimeoutJsonName] = discoveryTimeout
            });
        }

        /// <summary>
        /// Looks for a newer driver for the queue's printer; true when the queue got one.
        /// </summary>
        public static async Task<bool> TriggerDriverUpdateAsync(string printQueueName)
        {
            return await RunAsync<bool>((uint)PrintCommands.TriggerDriverUpdate, QueueRequest(printQueueName));
        }

        /// <summary>
        /// WifiNetworkCategory value of the connected Wi-Fi network.
        /// </summary>
        public static async Task<uint> GetWifiNetworkCategoryAsync()
        {
            return await RunAsync<uint>((uint)PrintCommands.GetWifiNetworkCategory, new JObject());
        }

        public static async Task<bool> SetWifiNetworkCategoryAsync(WifiNetworkCategory category)
        {
            return await RunAsync<bool>((uint)PrintCommands.SetWifiNetworkCategory, new JObject { [PsdrSDKConstants.NetworkCategoryJsonName] = (int)category });
        }

        public static async Task<string> GetWifiPassphraseAsync()
        {
            return await RunAsync<string>((uint)PrintCommands.GetWifiPassphrase, new JObject());
        }

        public static async Task<bool> CheckElevatedAccessAsync()
        {
            return await RunAsync<bool>((uint)PrintCommands.CheckElevatedAccess, new JObject());
        }

        public static async Task<string> GetNTServiceVersionAsync()
        {
            return await RunAsync<string>((uint)PrintCommands.GetNTServiceVersion, new JObject());
        }
    }
}
