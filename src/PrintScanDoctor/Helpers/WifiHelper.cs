using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Wi-Fi network category and passphrase of the connected network, through the elevated
    /// service. The service's categories are the Bridge's WifiNetworkCategory, named
    /// "NetworkCategory" + the name of the matching PsdrWifiNetworkCategory.
    /// </summary>
    internal static class WifiHelper
    {
        private const string CategoryPrefix = "NetworkCategory";

        internal static void GetWifiNetworkCategory(PsdrGetNwCategoryResponse response)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateNwCategoryResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            try
            {
                Task<uint> categoryTask = Task.Run(async () => await PsdrHelper.GetWifiNetworkCategoryAsync());
                categoryTask.Wait();
                string categoryName = ((WifiNetworkCategory)categoryTask.Result).ToString().Substring(CategoryPrefix.Length);
                PsdrWifiNetworkCategory category = (PsdrWifiNetworkCategory)Enum.Parse(typeof(PsdrWifiNetworkCategory), categoryName);
                response.UpdateGetNwCategoryResponse(category, PsdrNetworkCategoryResult.Success);
            }
            catch (Exception ex)
            {
                response.UpdateNwCategoryResponse(ex);
            }
            LoggerUtil.LogExit();
        }

        internal static void SetWifiNetworkCategory(PsdrWifiNetworkCategory category, PsdrSetNwCategoryResponse response)
        {
            LoggerUtil.LogEntry($"category={category}");
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateNwCategoryResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            try
            {
                WifiNetworkCategory serviceCategory = (WifiNetworkCategory)Enum.Parse(typeof(WifiNetworkCategory), CategoryPrefix + category);
                Task<bool> setTask = Task.Run(async () => await PsdrHelper.SetWifiNetworkCategoryAsync(serviceCategory));
                setTask.Wait();
                response.UpdateNwCategoryResponse(setTask.Result ? PsdrNetworkCategoryResult.Success : PsdrNetworkCategoryResult.InternalError);
            }
            catch (Exception ex)
            {
                response.UpdateNwCategoryResponse(ex);
            }
            LoggerUtil.LogExit();
        }

        internal static void GetWirelessPassphrase(PsdrGetWiFiPassphraseResponse response)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            try
            {
                Task<string> passphraseTask = Task.Run(async () => await PsdrHelper.GetWifiPassphraseAsync());
                passphraseTask.Wait();
                response.UpdateResponse(PsdrGetWirelessPassphraseResult.Success, passphraseTask.Result, "Success");
            }
            catch (Exception ex)
            {
                response.UpdateResponse(ex);
            }
            LoggerUtil.LogExit();
        }
    }
}
