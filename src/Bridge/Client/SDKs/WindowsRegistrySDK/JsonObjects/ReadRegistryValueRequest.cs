/*
 * Describes a read of one named value under a key. The path, the value name and an ExpandString
 * flag travel as keyPath, regKeyValueName and expandString. The path and the name must be
 * non-empty; the flag is optional and defaults to false.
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
    public sealed class ReadRegistryValueRequest
    {
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        [JsonProperty(PropertyName = RegistrySDKConstants.RegKeyValueNameJsonName)]
        public string KeyValueName { get; set; }

        [JsonProperty(PropertyName = RegistrySDKConstants.ExpandStringJsonName)]
        public bool ExpandString { get; set; }

        /// <summary>
        ///  ReadRegistyValue Request object constructor
        /// </summary>
        /// <param name="inKeyPath">full path to read value from</param>
        /// <param name="inKeyValueName">key Value name to read</param>
        public ReadRegistryValueRequest(string inKeyPath, string inKeyValueName, bool inExpandString = false)
        {
            string methodName = "ReadRegistryValueRequest";
            UtilHelper utilHelper = new UtilHelper(SystemInformationEventSource.Log, WindowsRegistryServiceErrors.ErrorMessages);

            // Both strings are checked before any property is assigned. The path check comes
            // first, so a call with both empty reports KeyPath.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }

            // The exception message names KeyValueName, and an empty name fails the same as a null
            // one.
            if (string.IsNullOrEmpty(inKeyValueName))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyValueName));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }
            this.KeyPath = inKeyPath;
            this.KeyValueName = inKeyValueName;
            // ExpandString is copied as given with no check; with the default argument it is
            // false.
            this.ExpandString = inExpandString;
        }
    }
}
