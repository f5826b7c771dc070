/*
 * Service-control command codes, each a single bit from 2 to 32; the value 1 is left unused.
 */
namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums
{
    public enum WindowsNTServiceCommands : uint
    {
        StartNTService = (1 << 1),
        StopNTService = (1 << 2),
        GetNTServiceStatus = (1 << 3),
        GetNTServiceStartupType = (1 << 4),
        SetNTServiceStartupType = (1 << 5)
    }
}
