/*
 * Holds the JSON property names shared by the registry request and result types. They are const
 * because attribute arguments must be compile-time constants, so editing one changes the wire name
 * in every JsonProperty that uses it.
 */
using Ixvevo.Bridge.Client.Utils;
using Newtonsoft.Json;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects;
using Ixvevo.Bridge.Client.Error;
using Newtonsoft.Json.Linq;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Logging;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK
{
    public class RegistrySDKConstants
    {
        public const string KeyPathJsonName = "keyPath";
        public const string ExpandStringJsonName = "expandString";
        public const string ResultJsonName = "result";
        public const string RegKeyValueNameJsonName = "regKeyValueName";
        public const string DataTypeJsonName = "dataType";
        public const string ValueDataJsonName = "valueData";
        public const string RequestedDataTypeJsonName = "requestedDataType";
        public const string WriteDataValueJsonName = "writeDataValue";
    }
}
