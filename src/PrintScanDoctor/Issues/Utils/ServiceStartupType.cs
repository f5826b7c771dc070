namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Names of the Win32 service startup types (SERVICE_BOOT_START = 0 … SERVICE_DISABLED = 4).
    /// </summary>
    internal static class ServiceStartupType
    {
        private static readonly string[] TypeNames = { "Boot", "System", "Automatic", "Manual", "Disabled" };

        internal static string GetTypeName(ulong startupType)
        {
            return startupType < (ulong)TypeNames.Length ? TypeNames[startupType] : "Unknown";
        }
    }
}
