/*
 * Carries the key path for an existence check. It rejects a null or empty path at construction and
 * serializes the path under the keyPath JSON name.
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
    public sealed class CheckKeyPathExistsRequest
    {
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        /// <summary>
        ///  CheckKeyPathExists Request object constructor
        /// </summary>
        /// <param name="inKeyPath">full key path</param>
        public CheckKeyPathExistsRequest(string inKeyPath)
        {
            string methodName = "CheckKeyPathExistsRequest";
            UtilHelper utilHelper = new UtilHelper(SystemInformationEventSource.Log, WindowsRegistryServiceErrors.ErrorMessages);
            // Empty strings are refused too, though the exception built is an
            // ArgumentNullException; its message names KeyPath, the property, rather than
            // inKeyPath.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                ArgumentNullException argNullExp = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, argNullExp.Message, argNullExp, 0, EventLevel.Warning);
            }
            // Validation lives only in the constructor; the public setter takes any value
            // afterwards.
            this.KeyPath = inKeyPath;
        }
    }
}
