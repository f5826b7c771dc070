/*
 * Command names a client can place in a service request, plus a separate set of Wi-Fi network
 * category values.
 */
namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums
{
    // The below set of Print commands are sent from PsdrDesktopExtension to WindowsNTService
    public enum PrintCommands
    {
        /// <summary>
        /// No explicit values are given, so members number from 0 in declaration order; inserting,
        /// removing or reordering a member renumbers every member after it, so both ends that
        /// exchange these numbers must change together.
        /// </summary>
        GetPrinterPorts,
        GetPrinterInfo,
        ClearPrintJobs,
        SetPrinterOnline,
        ResumePrinter,
        SetPrinterPort,
        CreatePrinterPort,
        GetInstalledPrintQueues,
        InstallPrinter,
        GetWifiNetworkCategory,
        SetWifiNetworkCategory,
        GetWifiPassphrase,
        TriggerDriverUpdate,
        CheckElevatedAccess,
        TerminateExtension,
        GetPrintInfoFromSerialNumber,
        FtpFileDownload,
        AddNewPrinter,
        AddDriverPackage,
        AddLocalPort,
        SetTheDefaultPrinter,
        RegisterTask,
        UnRegisterTask,
        UpdatePrintProperties,
        DeleteThePrinter,
        GetPrinterDriverInfo,
        DeleteDriverPackage,
        InstallDeviceMetadata,
        IsAppInstalled,
        CreateOrUpdateTask,
        GetNTServiceVersion,
        DeleteTaskFolder,
        RetrieveSystemData,
        GetTaskProperties,
        SetDiagonoseAndFixSuccessInfo,
        GetPrinterSerialNumberAndProductNumber,
        GetPrinterIPAddress,
        CheckPrinterSupportsLedm,
        DeployMonitorBinaries,
        IsMonitorServiceRunning,
        GetHPSATaskStatus
    }

    /// <summary>
    /// Numbered 0, 1 and 2 in declaration order, since no values are set.
    /// </summary>
    public enum WifiNetworkCategory
    {
        NetworkCategoryPublic,
        NetworkCategoryPrivate,
        NetworkCategoryDomainAuthenticated
    }
}
