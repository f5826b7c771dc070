/*
 * Requests every value under one key. The key path must be non-empty, and an optional ExpandString
 * flag, false by default, is sent as expandString.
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
    public sealed class ReadRegistryValuesRequest
    {
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        [JsonProperty(PropertyName = RegistrySDKConstants.ExpandStringJsonName)]
        public bool ExpandString { get; set; }

        /// <summary>
        ///  ReadRegistryValues Request object constructor
        /// </summary>
        /// <param name="inKeyPath">full path to read value from</param>
        public ReadRegistryValuesRequest(string inKeyPath, bool inExpandString = false)
        {
            string methodName = "ReadRegistryValuesRequest";
            UtilHelper utilHelper = new UtilHelper(SystemInformationEventSource.Log, WindowsRegistryServiceErrors.ErrorMessages);

            // A null or empty path is turned into an ArgumentNullException naming KeyPath, and
            // GenerateException's result is what gets thrown.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }
            this.KeyPath = inKeyPath;
            // Only the path is validated; the flag is stored as passed, and later setter calls
            // skip the check.
            this.ExpandString = inExpandString;
        }
    }
}
