/*
 * Receives one registry value from JSON, with its type under dataType and its data under
 * valueData. Because DataValue is typed as Object, the data keeps Json.NET's loose runtime types.
 */
using Newtonsoft.Json;
using System;
using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects
{
    public sealed class RegistryValueResult
    {
        [JsonProperty(PropertyName = RegistrySDKConstants.DataTypeJsonName)]
        public RegistryValueDataTypes DataType { get; set; }

        [JsonProperty(PropertyName = RegistrySDKConstants.ValueDataJsonName)]
        public Object DataValue { get; set; }
    }
}
