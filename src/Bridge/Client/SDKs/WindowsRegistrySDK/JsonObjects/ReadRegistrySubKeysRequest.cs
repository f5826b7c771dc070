/*
 * Carries the key path whose subkeys are to be listed, serialized as keyPath, and refuses a null
 * or empty path before the object is returned.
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
    public sealed class ReadRegistrySubKeysRequest
    {
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        /// <summary>
        ///  ReadRegistrySubKeys Request object constructor
        /// </summary>
        /// <param name="inKeyPath">full path to read sub keys from</param>
        public ReadRegistrySubKeysRequest(string inKeyPath)
        {
            string methodName = "ReadRegistryValuesRequest";
            UtilHelper utilHelper = new UtilHelper(SystemInformationEventSource.Log, WindowsRegistryServiceErrors.ErrorMessages);

            // As in the other request types, "" fails the same way as null: an
            // ArgumentNullException naming KeyPath is passed to GenerateException with code 0 and
            // EventLevel.Warning.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }
            // Setting KeyPath afterwards bypasses this check.
            this.KeyPath = inKeyPath;
        }
    }
}
