// Stand-in for the elevated service behind the RPC endpoint: its registry service, acting on the
// "registry" object of the stand-in PC file ({ "<full key path>": { "<value name>": {dataType, valueData} } }).
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.Bridge.Client;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// The eight registry commands. A key exists when it is listed or a listed key lies below it;
    /// key paths compare without regard to case, as in the Windows registry.
    /// </summary>
    public static class RegistryService
    {
        private static readonly string[] RootKeys = { "HKEY_LOCAL_MACHINE", "HKEY_CURRENT_USER", "HKEY_CLASSES_ROOT", "HKEY_USERS", "HKEY_CURRENT_CONFIG" };

        public static void Register(ServiceHost host)
        {
            host.AddService("WindowsRegistryService", new Dictionary<uint, CommandHandler>
            {
                [(uint)BowerCmd.CmdWindowsRegistryServiceCheckRegKeyPathExists] = CheckKeyPathExists,
                [(uint)BowerCmd.CmdWindowsRegistryServiceWriteRegKey] = WriteKey,
                [(uint)BowerCmd.CmdWindowsRegistryServiceReadRegKeyValue] = ReadValue,
                [(uint)BowerCmd.CmdWindowsRegistryServiceReadRegValues] = ReadValues,
                [(uint)BowerCmd.CmdWindowsRegistryServiceWriteRegKeyValue] = WriteValue,
                [(uint)BowerCmd.CmdWindowsRegistryServiceDeleteRegKey] = DeleteKey,
                [(uint)BowerCmd.CmdWindowsRegistryServiceDeleteRegKeyValue] = DeleteValue,
                [(uint)BowerCmd.CmdWindowsRegistryServiceReadRegSubKeys] = ReadSubKeys
            }, WindowsRegistryServiceErrors.FunctionNotFoundError, WindowsRegistryServiceErrors.InternalError);
        }

        /// <summary>
        /// The registry object of the PC, created when the file has none.
        /// </summary>
        public static JObject Registry(JObject machine)
        {
            if (!(machine["registry"] is JObject registry))
            {
                registry = new JObject();
                machine["registry"] = registry;
            }
            return registry;
        }

        /// <summary>
        /// The listed key of that path, or null when it is not listed.
        /// </summary>
        public static JProperty FindKey(JObject registry, string keyPath)
        {
            return registry.Properties().FirstOrDefault(key => string.Equals(key.Name, keyPath, StringComparison.OrdinalIgnoreCase));
        }

        public static bool KeyExists(JObject registry, string keyPath)
        {
            // A bare root key counts as present only when some listed key lies below it, unlike
            // the Windows registry, where the five root keys always exist.
            return registry.Properties().Any(key => string.Equals(key.Name, keyPath, StringComparison.OrdinalIgnoreCase)
                || key.Name.StartsWith(keyPath + "\\", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The values of an existing key (listed on demand), after the checks every command makes.
        /// </summary>
        private static JObject ExistingKeyValues(JObject registry, string keyPath, ref bool changed)
        {
            if (!KeyExists(registry, keyPath))
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.KeyPathNotFoundError, keyPath);
            }
            JProperty key = FindKey(registry, keyPath);
            if (key == null)
            {
                key = new JProperty(keyPath, new JObject());
                registry.Add(key);
                changed = true;
            }
            return (JObject)key.Value;
        }

        private static string CheckedKeyPath(JObject request)
        {
            string keyPath = (string)request[RegistrySDKConstants.KeyPathJsonName];
            if (string.IsNullOrEmpty(keyPath))
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.KeyPathNullError, string.Empty);
            }
            keyPath = keyPath.TrimEnd('\\');
            string root = keyPath.Split('\\')[0];
            if (!RootKeys.Contains(root, StringComparer.OrdinalIgnoreCase))
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.InvalidRootKeyError, keyPath);
            }
            return keyPath;
        }

        private static string CheckedValueName(JObject request)
        {
            string valueName = (string)request[RegistrySDKConstants.RegKeyValueNameJsonName];
            if (string.IsNullOrEmpty(valueName))
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.RegValueNameNullError, string.Empty);
            }
            return valueName;
        }

        private static JToken CheckKeyPathExists(JObject machine, string requestJson, ref bool changed)
        {
            return KeyExists(Registry(machine), CheckedKeyPath(JObject.Parse(requestJson)));
        }

        private static JToken WriteKey(JObject machine, string requestJson, ref bool changed)
        {
            string keyPath = CheckedKeyPath(JObject.Parse(requestJson));
            JObject registry = Registry(machine);
            if (FindKey(registry, keyPath) == null)
            {
                registry.Add(keyPath, new JObject());
                changed = true;
            }
            return true;
        }

        private static JToken ReadValue(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string keyPath = CheckedKeyPath(request);
            string valueName = CheckedValueName(request);
            JObject values = ExistingKeyValues(Registry(machine), keyPath, ref changed);
            JObject result = new JObject();
            JProperty value = values.Properties().FirstOrDefault(v => string.Equals(v.Name, valueName, StringComparison.OrdinalIgnoreCase));
            if (value != null)
            {
                result[valueName] = Expanded((JObject)value.Value, (bool?)request[RegistrySDKConstants.ExpandStringJsonName] == true);
            }
            return result;
        }

        private static JToken ReadValues(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            bool expand = (bool?)request[RegistrySDKConstants.ExpandStringJsonName] == true;
            JObject values = ExistingKeyValues(Registry(machine), CheckedKeyPath(request), ref changed);
            JObject result = new JObject();
            foreach (JProperty value in values.Properties())
            {
                result[value.Name] = Expanded((JObject)value.Value, expand);
            }
            return result;
        }

        /// <summary>
        /// With expandString, a REG_EXPAND_SZ value comes back with its %variables% replaced.
        /// </summary>
        private static JObject Expanded(JObject value, bool expand)
        {
            JObject copy = (JObject)value.DeepClone();
            if (expand && (int)copy[RegistrySDKConstants.DataTypeJsonName] == (int)RegistryValueDataTypes.REG_EXPAND_SZ)
            {
                copy[RegistrySDKConstants.ValueDataJsonName] = Environment.ExpandEnvironmentVariables((string)copy[RegistrySDKConstants.ValueDataJsonName]);
            }
            return copy;
        }

        private static JToken WriteValue(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string keyPath = CheckedKeyPath(request);
            string valueName = CheckedValueName(request);
            JToken data = request[RegistrySDKConstants.WriteDataValueJsonName];
            if (data == null || data.Type == JTokenType.Null)
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.WriteDataValueNullError, string.Empty);
            }
            JToken dataType = request[RegistrySDKConstants.RequestedDataTypeJsonName];
            if (dataType == null || !Enum.IsDefined(typeof(RegistryValueDataTypes), (int)dataType))
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.InvalidRequestedValueDataType, (string)dataType);
            }
            JObject values = ExistingKeyValues(Registry(machine), keyPath, ref changed);
            JProperty existing = values.Properties().FirstOrDefault(v => string.Equals(v.Name, valueName, StringComparison.OrdinalIgnoreCase));
            existing?.Remove();
            values[valueName] = new JObject
            {
                [RegistrySDKConstants.DataTypeJsonName] = (int)dataType,
                [RegistrySDKConstants.ValueDataJsonName] = data
            };
            changed = true;
            return true;
        }

        private static JToken DeleteKey(JObject machine, string requestJson, ref bool changed)
        {
            string keyPath = CheckedKeyPath(JObject.Parse(requestJson));
            JObject registry = Registry(machine);
            if (!KeyExists(registry, keyPath))
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.KeyPathNotFoundError, keyPath);
            }
            foreach (JProperty key in registry.Properties().Where(key => string.Equals(key.Name, keyPath, StringComparison.OrdinalIgnoreCase)
                || key.Name.StartsWith(keyPath + "\\", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                key.Remove();
            }
            changed = true;
            return true;
        }

        private static JToken DeleteValue(JObject machine, string requestJson, ref bool changed)
        {
            JObject request = JObject.Parse(requestJson);
            string keyPath = CheckedKeyPath(request);
            string valueName = CheckedValueName(request);
            JObject values = ExistingKeyValues(Registry(machine), keyPath, ref changed);
            JProperty value = values.Properties().FirstOrDefault(v => string.Equals(v.Name, valueName, StringComparison.OrdinalIgnoreCase));
            if (value == null)
            {
                return false;
            }
            value.Remove();
            changed = true;
            return true;
        }

        /// <summary>
        /// Each direct sub-key with its values.
        /// </summary>
        private static JToken ReadSubKeys(JObject machine, string requestJson, ref bool changed)
        {
            string keyPath = CheckedKeyPath(JObject.Parse(requestJson));
            JObject registry = Registry(machine);
            if (!KeyExists(registry, keyPath))
            {
                throw new ServiceFault(WindowsRegistryServiceErrors.KeyPathNotFoundError, keyPath);
            }
            JObject result = new JObject();
            foreach (JProperty key in registry.Properties().Where(key => key.Name.StartsWith(keyPath + "\\", StringComparison.OrdinalIgnoreCase)))
            {
                string subKeyName = key.Name.Substring(keyPath.Length + 1).Split('\\')[0];
                if (result[subKeyName] == null)
                {
                    JProperty subKey = FindKey(registry, keyPath + "\\" + subKeyName);
                    result[subKeyName] = subKey == null ? new JObject() : subKey.Value.DeepClone();
                }
            }
            return result;
        }
    }
}
