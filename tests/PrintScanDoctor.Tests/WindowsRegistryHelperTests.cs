using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects;
using Xunit;

namespace PrintScanDoctor.Tests
{
    [Collection("stand-ins")]
    public class WindowsRegistryHelperTests
    {
        /// <summary>
        /// The tracked machine file must hold this key with InstallDir, LogPath and RunCount, and a
        /// Settings subkey.
        /// </summary>
        private const string PsdrKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Ixvevo\PrintScanDoctor";
        private readonly StandIns standIns;

        public WindowsRegistryHelperTests(StandIns standIns)
        {
            this.standIns = standIns;
            // Reset before each test so writes and deletes from one test never reach the next.
            standIns.Reset();
        }

        [Fact]
        public async Task CheckKeyPathExists_TellsListedAndMissingKeysApart()
        {
            Assert.True(await WindowsRegistryHelper.CheckKeyPathExistsAsync(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ixvevo"));
            Assert.False(await WindowsRegistryHelper.CheckKeyPathExistsAsync(PsdrKey + @"\Missing"));
        }

        [Fact]
        public async Task WriteRegistryKey_CreatesTheKey()
        {
            Assert.True(await WindowsRegistryHelper.WriteRegistryKeyAsync(PsdrKey + @"\Cache"));
            Assert.True(await WindowsRegistryHelper.CheckKeyPathExistsAsync(PsdrKey + @"\Cache"));
        }

        [Fact]
        public async Task WriteRegistryValue_IsReadBackWithItsType()
        {
            Assert.True(await WindowsRegistryHelper.WriteRegistryValueAsync(PsdrKey, "Channel", RegistryValueDataTypes.REG_SZ, "stable"));
            Assert.True(await WindowsRegistryHelper.WriteRegistryValueAsync(PsdrKey, "Retries", RegistryValueDataTypes.REG_DWORD, 7));

            RegistryValueResult channel = await WindowsRegistryHelper.ReadRegistryValueAsync(PsdrKey, "Channel");
            RegistryValueResult retries = await WindowsRegistryHelper.ReadRegistryValueAsync(PsdrKey, "Retries");

            Assert.Equal(RegistryValueDataTypes.REG_SZ, channel.DataType);
            Assert.Equal("stable", channel.DataValue);
            Assert.Equal(RegistryValueDataTypes.REG_DWORD, retries.DataType);
            // The boxed type of DataValue is not fixed by the test, so the value is compared as a
            // number.
            Assert.Equal(7, Convert.ToInt32(retries.DataValue));
        }

        [Fact]
        public async Task ReadRegistryValues_ReturnsEveryValueOfTheKey()
        {
            Dictionary<string, RegistryValueResult> values = await WindowsRegistryHelper.ReadRegistryValuesAsync(PsdrKey);

            // Order matters: the keys must come back in this order.
            Assert.Equal(new[] { "InstallDir", "LogPath", "RunCount" }, values.Keys);
            Assert.Equal(3, Convert.ToInt32(values["RunCount"].DataValue));
        }

        [Fact]
        public async Task ReadRegistrySubKeys_ReturnsTheDirectSubKeys()
        {
            Dictionary<string, object> subKeys = await WindowsRegistryHelper.ReadRegistrySubKeysAsync(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ixvevo");

            Assert.Equal(new[] { "PrintScanDoctor" }, subKeys.Keys);
        }

        [Fact]
        public async Task DeleteRegistryValue_RemovesOnlyThatValue()
        {
            Assert.True(await WindowsRegistryHelper.DeleteRegistryValueAsync(PsdrKey, "RunCount"));

            Dictionary<string, RegistryValueResult> values = await WindowsRegistryHelper.ReadRegistryValuesAsync(PsdrKey);
            Assert.Equal(new[] { "InstallDir", "LogPath" }, values.Keys);
        }

        [Fact]
        public async Task DeleteRegistryKey_RemovesTheKeyAndItsSubKeys()
        {
            Assert.True(await WindowsRegistryHelper.DeleteRegistryKeyAsync(PsdrKey));

            Assert.False(await WindowsRegistryHelper.CheckKeyPathExistsAsync(PsdrKey));
            // The subkey is gone too, so deleting a key also removes its subkeys.
            Assert.False(await WindowsRegistryHelper.CheckKeyPathExistsAsync(PsdrKey + @"\Settings"));
        }

        [Fact]
        public async Task ReadUnderMissingKey_ThrowsKeyPathNotFound()
        {
            Exception exception = await Assert.ThrowsAnyAsync<Exception>(() => WindowsRegistryHelper.ReadRegistryValueAsync(PsdrKey + @"\Missing", "Any"));

            // The failure is identified by the exception's HResult, not by its type.
            Assert.Equal(WindowsRegistryServiceErrors.KeyPathNotFoundError, exception.HResult);
        }

        [Fact]
        public async Task EmptyKeyPath_IsRefusedBeforeAnyCall()
        {
            // With no service listening, a call that got through would fail with 1722. Getting
            // ArgumentNullException instead shows the empty path is refused locally.
            standIns.StopService();
            try
            {
                Exception exception = await Assert.ThrowsAnyAsync<Exception>(() => WindowsRegistryHelper.CheckKeyPathExistsAsync(string.Empty));
                // The ArgumentNullException arrives as the inner exception, not as the thrown one.
                Assert.IsType<ArgumentNullException>(exception.InnerException);
            }
            finally
            {
                // Restarted in finally so later tests in the collection have a service even if an
                // assert fails.
                standIns.StartService();
            }
        }

        [Fact]
        public async Task NoServiceListening_ThrowsRpcServerUnavailable()
        {
            standIns.StopService();
            try
            {
                Exception exception = await Assert.ThrowsAnyAsync<Exception>(() => WindowsRegistryHelper.CheckKeyPathExistsAsync(PsdrKey));
                // 1722 is the Win32 code RPC_S_SERVER_UNAVAILABLE.
                Assert.Equal(1722, exception.HResult);
            }
            finally
            {
                standIns.StartService();
            }
        }
    }
}
