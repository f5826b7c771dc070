/*
 * Declares constant JSON property names for a result, a service name and a service startup type.
 */
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums;

namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK
{
    public class NTSDKConstants
    {
        public const string ResultJsonName = "result";
        public const string ServiceNameJsonName = "serviceName";
        public const string ServiceStartupTypeJsonName = "serviceStartupType";
    }
}
