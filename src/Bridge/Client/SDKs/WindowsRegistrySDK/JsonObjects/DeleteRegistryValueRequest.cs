/*
 * Holds a key path and a value name for a value deletion, serialized as keyPath and
 * regKeyValueName. Each is checked for null or empty in turn, so a request missing both reports
 * only the key path.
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
    public sealed class DeleteRegistryValueRequest
    {
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        [JsonProperty(PropertyName = RegistrySDKConstants.RegKeyValueNameJsonName)]
        public string KeyValueName { get; set; }

        /// <summary>
        ///  DeleteRegistyValue Request object constructor
        /// </summary>
        /// <param name="inKeyPath">full path of the key</param>
        /// <param name="inKeyValueName">key Value name to delete</param>
        public DeleteRegistryValueRequest(string inKeyPath, string inKeyValueName)
        {
            string methodName = "DeleteRegistryValueRequest";
            UtilHelper utilHelper = new UtilHelper(SystemInformationEventSource.Log, WindowsRegistryServiceErrors.ErrorMessages);

            // The key path is tested first; when it fails, the value name is never examined.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }
            this.KeyPath = inKeyPath;

            // An empty value name is rejected just like null, and the exception message names
            // KeyValueName.
            if (string.IsNullOrEmpty(inKeyValueName))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyValueName));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }
            // Both fields are set only after their checks pass; the public setters skip validation
            // later.
            this.KeyValueName = inKeyValueName;
        }
    }
}
