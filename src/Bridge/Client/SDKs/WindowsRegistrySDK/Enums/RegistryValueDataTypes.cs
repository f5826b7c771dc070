namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums
{
    public enum RegistryValueDataTypes
    {
        /// <summary>
        /// Values match the Windows registry type codes, so 8 to 10 are skipped and REG_QWORD is
        /// 11.
        /// </summary>
        REG_SZ = 1,	// Unicode nul terminated string
        REG_EXPAND_SZ = 2,	// Unicode nul terminated string
        REG_BINARY = 3,	// Free form binary
        REG_DWORD = 4,	// 32  bit number, also known as REG_DWORD_LITTLE_ENDIAN
        REG_DWORD_BIG_ENDIAN = 5,	// 32-bit number
        REG_LINK = 6,	// Symbolic Link (unicode)
        REG_MULTI_SZ = 7,	// Multiple Unicode strings
        REG_QWORD = 11	// 64  bit number, also known as REG_QWORD_LITTLE_ENDIAN
    }
}
