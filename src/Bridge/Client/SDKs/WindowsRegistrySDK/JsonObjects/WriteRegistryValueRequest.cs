/*
 * Packages a value write: key path, value name, requested data type and the data itself, under
 * keyPath, regKeyValueName, requestedDataType and writeDataValue. The two strings must be
 * non-empty and the data non-null. The checks run in that order, and the first failure stops
 * construction.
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
    public sealed class WriteRegistryValueRequest
    {
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        [JsonProperty(PropertyName = RegistrySDKConstants.RegKeyValueNameJsonName)]
        public string KeyValueName { get; set; }

        /// <summary>
        /// Although private, this field is still serialized, because Json.NET includes non-public
        /// members that carry JsonProperty. Callers can set it only through the constructor.
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.RequestedDataTypeJsonName)]
        private RegistryValueDataTypes RequestedDataType;

        /// <summary>
        /// As an Object, the data is written according to its runtime type, so an int 5 produces 5
        /// in the JSON while the string "5" produces "5".
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.WriteDataValueJsonName)]
        public Object WriteDataValue { get; set; }

        /// <summary>
        ///  WriteRegistryValue Request object constructor
        /// </summary>
        /// <param name="inKeyPath">full path to write value to</param>
        /// <param name="inKeyValueName">key Value name to write</param>
        public WriteRegistryValueRequest(string inKeyPath, string inKeyValueName, RegistryValueDataTypes inRequestedDataType, Object inWriteDataValue)
        {
            string methodName = "WriteRegistryValueRequest";
            UtilHelper utilHelper = new UtilHelper(SystemInformationEventSource.Log, WindowsRegistryServiceErrors.ErrorMessages);

            if (string.IsNullOrEmpty(inKeyPath))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }

            if (string.IsNullOrEmpty(inKeyValueName))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyValueName));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }

            // This is a plain null test, so an empty string, zero or an empty array passes. The
            // requested data type is not checked against the value at all.
            if (null == inWriteDataValue)
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(WriteDataValue));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }

            this.KeyPath = inKeyPath;
            this.KeyValueName = inKeyValueName;
            this.RequestedDataType = inRequestedDataType;
            this.WriteDataValue = inWriteDataValue;
        }
    }
}
