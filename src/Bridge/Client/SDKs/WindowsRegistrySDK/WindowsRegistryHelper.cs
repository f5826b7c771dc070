using Ixvevo.Bridge.Client.Utils;
using Newtonsoft.Json;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using System;
using System.IO;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using Ixvevo.Bridge.Client.Error;
using Newtonsoft.Json.Linq;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Logging;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK
{
    /// <summary>
    /// Class to hold all Windows Registry SDK helper methods
    /// </summary>
    public class WindowsRegistryHelper
    {
        /// <summary>
        /// One RPC client for the whole process is shared by every helper method.
        /// </summary>
        private static RpcClient client = RpcClient.GetClientForEndpoint("HPPrintScanDoctorSvcRpcEndpoint");
        private static DiagnosticsEventSource logger = DiagnosticsEventSource.Log;
        private static UtilHelper utilHelper = new UtilHelper(logger, WindowsRegistryServiceErrors.ErrorMessages);
        
        private const string WindowsRegistryServiceName = "WindowsRegistryService";
        private const string RpcClientEndPointName = "HPPrintScanDoctorSvcRpcEndpoint";

        /// <summary>
        /// get server info
        /// </summary>
        public static ServerInfo ServerInfo
        {
            get
            {
                return client.RpcServerInfo;
            }
        }

        /// <summary>
        ///  checks if the key path exists at given location
        /// </summary>
        /// <param name="keyPath">full path with root</param>
        /// <returns>
        ///  Exists - true if the Key Path is found
        ///  NotExists - false if the Key Path is not found
        /// </returns>
        public static async Task<bool> CheckKeyPathExistsAsync(string keyPath)
        {
            var request = new CheckKeyPathExistsRequest(keyPath);
            string checkKeyPathExistsRequestJson = JsonConvert.SerializeObject(request);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName, checkKeyPathExistsRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceCheckRegKeyPathExists);
        }

        /// <summary>
        ///   write a reg key
        /// </summary>
        /// <param name="keyPath">full path and key name</param>
        public static async Task<bool> WriteRegistryKeyAsync(string keyPath)
        {
            WriteRegistryKeyRequest writeRegistryKeyRequest = new WriteRegistryKeyRequest(keyPath);
            string writeRegistryKeyRequestJson = JsonConvert.SerializeObject(writeRegistryKeyRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName, writeRegistryKeyRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceWriteRegKey);
        }

        /// <summary>
        ///  Read a reg key value
        /// </summary>
        /// <param name="keyPath">full path and key name</param>
        /// <param name="keyValueName">value name</param>
        /// <returns>object of type RegistryValueResult</returns>
        public static async Task<RegistryValueResult> ReadRegistryValueAsync(string keyPath, string keyValueName, bool expandString = false)
        {
            string methodName = "ReadRegistryValueAsync";
            ReadRegistryValueRequest readRegistryValueRequest = new ReadRegistryValueRequest(keyPath, keyValueName, expandString);
            string readRegistryValueRequestJson = JsonConvert.SerializeObject(readRegistryValueRequest);
            JToken result = await RpcClientUtil.RunCustomCapabilityCommandAsync<JToken>(client, utilHelper, logger, WindowsRegistryServiceName, readRegistryValueRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceReadRegKeyValue);
            try
            {
                return result[keyValueName].ToObject<RegistryValueResult>();
            }
            catch (Exception exp)
            {
                throw utilHelper.GenerateException(methodName, exp.Message, exp, 0, EventLevel.Warning);
            }
        }

        /// <summary>
        ///  Read a all reg key value from the given key path
        /// </summary>
        /// <param name="keyPath">full path and key name</param>
        /// <returns>Dictionary with ValueName string as key and RegistryValueResult as value</returns>
        public static async Task<Dictionary<string, RegistryValueResult>> ReadRegistryValuesAsync(string keyPath, bool expandString = false)
        {
            string methodName = "ReadRegistryValuesAsync";
            ReadRegistryValuesRequest readRegistryValuesRequest = new ReadRegistryValuesRequest(keyPath, expandString);
            string readRegistryValuesRequestJson = JsonConvert.SerializeObject(readRegistryValuesRequest);
            JObject result = await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, WindowsRegistryServiceName, readRegistryValuesRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceReadRegValues);
            try
            {
                return result.ToObject<Dictionary<string, RegistryValueResult>>();
            }
            catch (Exception exp)
            {
                throw utilHelper.GenerateException(methodName, exp.Message, exp, 0, EventLevel.Warning);
            }
        }

        /// <summary>
        /// Delete registry key
        /// </summary>
        /// <param name="keyPath">full path and key name</param>
        public static async Task<bool> DeleteRegistryKeyAsync(string keyPath)
        {
            DeleteRegistryKeyRequest deleteRegistryKeyRequest = new DeleteRegistryKeyRequest(keyPath);
            string deleteRegistryKeyRequestJson = JsonConvert.SerializeObject(deleteRegistryKeyRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName, deleteRegistryKeyRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceDeleteRegKey);
        }

        /// <summary>
        /// Delete Registry Key Value
        /// </summary>
        /// <param name="keyPath">full path and key name</param>
        /// <param name="valueName">value name</param>
        public static async  Task<bool> DeleteRegistryValueAsync(string keyPath, string valueName)
        {
            DeleteRegistryValueRequest deleteRegistryValueRequest = new DeleteRegistryValueRequest(keyPath, valueName);
            string deleteRegistryValueRequestJson = JsonConvert.SerializeObject(deleteRegistryValueRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName, deleteRegistryValueRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceDeleteRegKeyValue);
        }

        /// <summary>
        /// The reply is written back to JSON and read again into a plain dictionary, so nested
        /// objects stay as JSON objects rather than becoming typed values.
        /// </summary>
        public static async Task<Dictionary<string, object>> ReadRegistrySubKeysAsync(string keyPath)
        {
            string methodName = "ReadRegistrySubKeysAsync";
            ReadRegistrySubKeysRequest readRegistrySubKeysRequest = new ReadRegistrySubKeysRequest(keyPath);
            string readRegistrySubKeysRequestJson = JsonConvert.SerializeObject(readRegistrySubKeysRequest);
            JObject result = await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, WindowsRegistryServiceName, readRegistrySubKeysRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceReadRegSubKeys);
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(result));
            }
            catch (Exception exp)
            {
                throw utilHelper.GenerateException(methodName, exp.Message, exp, 0, EventLevel.Warning);
            }
        }

        /// <summary>
        /// Write Registry Key value
        /// </summary>
        /// <param name="keyPath">full path and key name</param>
        /// <param name="keyValueName">value name</param>
        /// <param name="requestedDataType">value data type </param>
        /// <param name="writeDataValue">value data</param>
        public static async Task<bool> WriteRegistryValueAsync(string keyPath, string keyValueName, RegistryValueDataTypes requestedDataType, object writeDataValue)
        {
            WriteRegistryValueRequest writeRegistryValueRequest = new WriteRegistryValueRequest(keyPath, keyValueName, requestedDataType, writeDataValue);
            string writeRegistryValueRequestJson = JsonConvert.SerializeObject(writeRegistryValueRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName, writeRegistryValueRequestJson, (uint)BowerCmd.CmdWindowsRegistryServiceWriteRegKeyValue);
        }
    }
}
