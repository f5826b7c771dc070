/*
 * Command codes for a device service, each one a distinct bit.
 */
namespace Ixvevo.Bridge.Client.SDKs.DeviceSDK.Enums
{
    internal enum DeviceServiceCommands
    {
        // no starting command yet
        Disable = (1 << 1),
        Enable = (1 << 2),
        Status = (1 << 3)
    }
}
