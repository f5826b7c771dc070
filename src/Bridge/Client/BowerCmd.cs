using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;

namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// RPC command ids of the registry service.
    /// </summary>
    public enum BowerCmd : uint
    {
        /// <summary>
        /// Each id is taken from WindowsRegistryServiceCommands, so the number sent over RPC
        /// follows that numbering and must match the registry service's command.
        /// </summary>
        CmdWindowsRegistryServiceCheckRegKeyPathExists = WindowsRegistryServiceCommands.CheckRegistryPathExists,
        CmdWindowsRegistryServiceWriteRegKey = WindowsRegistryServiceCommands.WriteRegistryKey,
        CmdWindowsRegistryServiceReadRegKeyValue = WindowsRegistryServiceCommands.ReadRegistryValue,
        CmdWindowsRegistryServiceReadRegValues = WindowsRegistryServiceCommands.ReadRegistryValues,
        CmdWindowsRegistryServiceWriteRegKeyValue = WindowsRegistryServiceCommands.WriteRegistryValue,
        CmdWindowsRegistryServiceDeleteRegKey = WindowsRegistryServiceCommands.DeleteRegistryKey,
        CmdWindowsRegistryServiceDeleteRegKeyValue = WindowsRegistryServiceCommands.DeleteRegistryValue,
        CmdWindowsRegistryServiceReadRegSubKeys = WindowsRegistryServiceCommands.ReadRegistrySubKeys
    }
}
