namespace Ixvevo.Bridge.Client.SDKs.DeviceSDK
{
    /// <summary>
    /// JSON property names of the device service's requests and replies.
    /// </summary>
    public class DeviceSDKConstants
    {
        public const string DeviceIdJsonName = "deviceId";
        public const string DeviceClassJsonName = "deviceClass";
        public const string ResultStatusJsonName = "resultStatus";
        public const string ResultStringsJsonName = "resultStrings";
    }
}
