/*
 * Registry command codes given as single bits.
 */
namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums
{
    public enum WindowsRegistryServiceCommands : uint
    {
        /// <summary>
        /// 0U &lt;&lt; 1 is 0, so this command's code is zero rather than a bit.
        /// </summary>
        CheckRegistryPathExists = (0U << 1),
        WriteRegistryKey = (1U << 1),
        ReadRegistryValue = (1U << 2),
        ReadRegistryValues = (1U << 3),
        WriteRegistryValue = (1U << 4),
        DeleteRegistryKey = (1U << 5),
        DeleteRegistryValue = (1U << 6),
        ReadRegistrySubKeys = (1U << 7)
    }
}
