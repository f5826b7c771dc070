using Ixvevo.Bridge.Client.SDKs.DeviceSDK.Enums;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Ixvevo.Bridge.Client.SDKs.DeviceSDK
{
    /// <summary>
    /// The device service's commands on the device nodes of a class whose instance or hardware id
    /// matches deviceId (* matches any text). Each reply is { resultStatus: ResultCode value,
    /// resultStrings: [...] }: for status, a "name: instance id" line then a
    /// "Status: n, Problem: m" line per node; for enable, a "name: Enabled" or "name: Enable
    /// failed" line per node.
    /// </summary>
    public static class DeviceHelper
    {
        private static RpcClient client = RpcClient.GetClientForEndpoint("HPPrintScanDoctorSvcRpcEndpoint");
        private static DiagnosticsEventSource logger = DiagnosticsEventSource.Log;
        private static UtilHelper utilHelper = new UtilHelper(logger, PsdrServiceErrors.ErrorMessages);

        private const string DeviceServiceName = "DeviceService";

        private static Task<JObject> RunAsync(DeviceServiceCommands command, string deviceId, string deviceClass)
        {
            JObject request = new JObject
            {
                [DeviceSDKConstants.DeviceIdJsonName] = deviceId,
                [DeviceSDKConstants.DeviceClassJsonName] = deviceClass
            };
            return RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, DeviceServiceName, request.ToString(Formatting.None), (uint)command);
        }

        public static async Task<JObject> GetStatusAsync(string deviceId, string deviceClass)
        {
            return await RunAsync(DeviceServiceCommands.Status, deviceId, deviceClass);
        }

        public static async Task<JObject> EnableAsync(string deviceId, string deviceClass)
        {
            return await RunAsync(DeviceServiceCommands.Enable, deviceId, deviceClass);
        }
    }
}
