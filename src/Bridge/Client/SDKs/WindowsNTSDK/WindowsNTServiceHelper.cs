using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK
{
    /// <summary>
    /// Class to hold the Windows NT service SDK helper methods: state (SERVICE_STATE, 4 = running)
    /// and startup type (2 automatic, 3 manual, 4 disabled) of a Windows service.
    /// </summary>
    public class WindowsNTServiceHelper
    {
        /// <summary>
        /// Static initializers run top to bottom, so this client, logger and utilHelper are built
        /// in declaration order.
        /// </summary>
        private static RpcClient client = RpcClient.GetClientForEndpoint("HPPrintScanDoctorSvcRpcEndpoint");
        private static DiagnosticsEventSource logger = DiagnosticsEventSource.Log;
        /// <summary>
        /// Uses logger, declared above; moving this line higher would pass a null logger to
        /// UtilHelper.
        /// </summary>
        private static UtilHelper utilHelper = new UtilHelper(logger, WindowsNTServiceErrors.ErrorMessages);

        /// <summary>
        /// Sent as the service name and used as the prefix of error method names, such as
        /// "WindowsNTService.3".
        /// </summary>
        private const string WindowsNTServiceName = "WindowsNTService";

        private static Task<T> RunAsync<T>(WindowsNTServiceCommands command, JObject request)
        {
            // The request travels as compact JSON and the command as its number.
            return RpcClientUtil.RunCustomCapabilityCommandAsync<T>(client, utilHelper, logger, WindowsNTServiceName, request.ToString(Formatting.None), (uint)command);
        }

        private static JObject ServiceRequest(string serviceName)
        {
            // Every command carries the service name under this one key;
            // SetNTServiceStartupTypeAsync adds the startup type to the same object.
            return new JObject { [NTSDKConstants.ServiceNameJsonName] = serviceName };
        }

        public static async Task<uint> GetNTServiceStatusAsync(string serviceName)
        {
            return await RunAsync<uint>(WindowsNTServiceCommands.GetNTServiceStatus, ServiceRequest(serviceName));
        }

        public static async Task<uint> GetNTServiceStartupTypeAsync(string serviceName)
        {
            return await RunAsync<uint>(WindowsNTServiceCommands.GetNTServiceStartupType, ServiceRequest(serviceName));
        }

        public static async Task<bool> SetNTServiceStartupTypeAsync(string serviceName, uint startupType)
        {
            JObject request = ServiceRequest(serviceName);
            // Sent as given (2, 3 or 4 per the class summary); no range check is made here.
            request[NTSDKConstants.ServiceStartupTypeJsonName] = startupType;
            return await RunAsync<bool>(WindowsNTServiceCommands.SetNTServiceStartupType, request);
        }

        public static async Task<bool> StartNTServiceAsync(string serviceName)
        {
            return await RunAsync<bool>(WindowsNTServiceCommands.StartNTService, ServiceRequest(serviceName));
        }
    }
}
