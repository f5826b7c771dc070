using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects;
using Newtonsoft.Json.Linq;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Registry reads through the elevated service; key paths are full paths starting with the root
    /// key (HKEY_LOCAL_MACHINE\...). Failures reach the caller as exceptions.
    /// </summary>
    internal static class RegistryUtil
    {
        internal static string GetRegistryValue(string keyPath, string valueName)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}, valueName={valueName}");
            Task<RegistryValueResult> valueTask = Task.Run(async () => await WindowsRegistryHelper.ReadRegistryValueAsync(keyPath, valueName));
            valueTask.Wait();
            string value = valueTask.Result.DataValue?.ToString();
            LoggerUtil.LogExit($"value={value}");
            return value;
        }

        internal static bool CheckRegistryKeyPathExists(string keyPath)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}");
            Task<bool> existsTask = Task.Run(async () => await WindowsRegistryHelper.CheckKeyPathExistsAsync(keyPath));
            existsTask.Wait();
            LoggerUtil.LogExit($"exists={existsTask.Result}");
            return existsTask.Result;
        }

        internal static List<string> GetRegistrySubKeys(string keyPath)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}");
            Task<Dictionary<string, object>> subKeysTask = Task.Run(async () => await WindowsRegistryHelper.ReadRegistrySubKeysAsync(keyPath));
            subKeysTask.Wait();
            List<string> subKeys = subKeysTask.Result.Keys.ToList();
            LoggerUtil.LogExit($"count={subKeys.Count}");
            return subKeys;
        }

        /// <summary>
        /// A REG_MULTI_SZ value as its list of strings.
        /// </summary>
        internal static List<string> GetRegistryValueMultiString(string keyPath, string valueName)
        {
            LoggerUtil.LogEntry($"keyPath={keyPath}, valueName={valueName}");
            Task<RegistryValueResult> valueTask = Task.Run(async () => await WindowsRegistryHelper.ReadRegistryValueAsync(keyPath, valueName));
            valueTask.Wait();
            List<string> values = JToken.FromObject(valueTask.Result.DataValue).ToObject<List<string>>();
            LoggerUtil.LogExit($"count={values.Count}");
            return values;
        }
    }
}
