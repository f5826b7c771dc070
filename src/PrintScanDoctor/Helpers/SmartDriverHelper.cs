using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.IO;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// The Smart Driver jobs, composed of SmartDriverUtil's steps: download the package (info and
    /// archive), extract it, stage its driver, create the local port and the roam queue, install
    /// the device metadata package. A step that fails sets its own result on the response (for
    /// example DriverStagingFailed) and the job stops there; a failure no step maps is mapped from
    /// its exception. Downloaded and extracted files are removed from the temp folder afterwards.
    /// </summary>
    internal static class SmartDriverHelper
    {
        private const string SmartDriverPackageInfoUrl = "https://downloads.example/pub/softlib/software13/printers/SUPD/SmartDriverPackageInfo.xml";

        /// <summary>
        /// An archive already downloaded (DriverPackageDownloadPath of the info passed in) is used
        /// as it is and left in place; otherwise the package is downloaded first.
        /// </summary>
        internal static void InstallSmartDriver(PsdrInstallPrinterResponse response, SmartDriverPackageInfo driverPackageInfo)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            string downloadedArchiveName = null;
            string extractedFolderName = null;
            try
            {
                SmartDriverPackageInfo packageInfo = driverPackageInfo;
                string archiveName = packageInfo?.DriverPackageDownloadPath;
                if (string.IsNullOrEmpty(archiveName))
                {
                    archiveName = downloadedArchiveName = SmartDriverUtil.DownloadSmartDriverPackageInfoAndPackage(response, out packageInfo);
                }
                StageDriverPackage(response, packageInfo, archiveName, out extractedFolderName);
                SmartDriverUtil.CreateLocalPort(response, packageInfo.RQueuePortName);
                SmartDriverUtil.CreateRoamPrintQueue(response, packageInfo.RQueueName, packageInfo.RQueuePortName, packageInfo.DriverName);
                SmartDriverUtil.TrySetDefaultPrinter(packageInfo.RQueueName);
                response.UpdateResponse(PsdrInstallResult.Success, "Success", packageInfo.RQueueName);
            }
            catch (Exception ex)
            {
                if (response.Result == PsdrInstallResult.FailedInternalError)
                {
                    response.UpdateResponse(ex);
                }
            }
            finally
            {
                CleanUp(downloadedArchiveName, extractedFolderName);
            }
            TelemetryUtil.UpdateTelemetryDataForSmartDriverInstallation(response);
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// With the check asked for and a roam queue installed, nothing is downloaded and Result is
        /// false. The archive stays in the temp folder for InstallSmartDriver.
        /// </summary>
        internal static void DownloadSmartDriver(PsdrDownloadSmartDriverResponse response, bool checkRoamQueueExistsBeforeDownload)
        {
            LoggerUtil.LogEntry($"checkRoamQueueExistsBeforeDownload={checkRoamQueueExistsBeforeDownload}");
            try
            {
                if (checkRoamQueueExistsBeforeDownload && PrintQueueHelper.IsRoamQueueInstalled(out string roamQueueName))
                {
                    response.UpdateResponse(false, null, $"Roam queue {roamQueueName} is already installed");
                }
                else
                {
                    SmartDriverUtil.DownloadSmartDriverPackageInfoAndPackage(null, out SmartDriverPackageInfo packageInfo);
                    response.UpdateResponse(true, packageInfo);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                response.UpdateResponse(ex);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Re-stages the roam queue's driver when the published package is newer than the installed
        /// driver. No roam queue, or no package info, ends as CheckForUpdateFailed.
        /// </summary>
        internal static void UpgradeSmartDriver(PsdrInstallPrinterResponse response)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            string downloadedArchiveName = null;
            string extractedFolderName = null;
            try
            {
                SmartDriverUtil.GetInstalledRoamQueueDetails(out string rQueueName, out string installedDriverVersion, out string driverStoreInfPath);
                SmartDriverPackageInfo packageInfo = SmartDriverUtil.DownloadAndParseSmartDriverPackageInfoXml(SmartDriverPackageInfoUrl);
                if (SmartDriverUtil.IsDriverUpdateAvailable(response, packageInfo?.DriverVersion, installedDriverVersion))
                {
                    downloadedArchiveName = SmartDriverUtil.DownloadSmartDriverPackageInfoAndPackage(response, out packageInfo);
                    StageDriverPackage(response, packageInfo, downloadedArchiveName, out extractedFolderName);
                    response.UpdateResponse(PsdrInstallResult.Success, $"Driver upgraded from {installedDriverVersion} to {packageInfo.DriverVersion}", rQueueName);
                }
                else
                {
                    response.UpdateResponse(PsdrInstallResult.Success, $"Driver {installedDriverVersion} is up to date", rQueueName);
                }
            }
            catch (Exception ex)
            {
                if (response.Result == PsdrInstallResult.FailedInternalError)
                {
                    response.UpdateResponse(ex);
                }
            }
            finally
            {
                CleanUp(downloadedArchiveName, extractedFolderName);
            }
            TelemetryUtil.UpdateTelemetryDataForSmartDriverInstallation(response, false, true);
            LoggerUtil.LogExit();
        }

        internal static void InstallSmartDriverDeviceMetadataPackage(PsdrInstallDXPResponse response)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            string downloadedArchiveName = null;
            string extractedFolderName = null;
            try
            {
                downloadedArchiveName = SmartDriverUtil.DownloadSmartDriverPackageInfoAndPackage(null, out SmartDriverPackageInfo packageInfo, "DXP");
                SmartDriverUtil.ExtractArchive(downloadedArchiveName, out extractedFolderName);
                SmartDriverUtil.InstallSmartDriverDeviceMetadataPackage(response, extractedFolderName);
                response.UpdateResponse(PsdrInstallDXPResult.Success, "Success");
            }
            catch (Exception ex)
            {
                // A fault the response maps to a result of its own (such as an invalid package
                // structure) names the failure; any other keeps the result of the step that failed.
                PsdrInstallDXPResult stepResult = response.Result;
                response.UpdateResponse(ex);
                if (response.Result == PsdrInstallDXPResult.FailedInternalError)
                {
                    response.Result = stepResult;
                }
            }
            finally
            {
                CleanUp(downloadedArchiveName, extractedFolderName);
            }
            LoggerUtil.LogExit();
        }

        private static void StageDriverPackage(PsdrInstallPrinterResponse response, SmartDriverPackageInfo packageInfo, string archiveName, out string extractedFolderName)
        {
            SmartDriverUtil.ExtractArchive(archiveName, out extractedFolderName);
            SmartDriverUtil.StagePrinterDriver(response, Path.Combine(extractedFolderName, packageInfo.DriverInfFileName), packageInfo.DriverName);
        }

        private static void CleanUp(string downloadedArchiveName, string extractedFolderName)
        {
            if (!string.IsNullOrEmpty(extractedFolderName))
            {
                CommonUtil.TryDeleteFolderFromTempDirectory(Path.GetFileName(extractedFolderName));
            }
            CommonUtil.TryDeleteFileFromTempDirectory(downloadedArchiveName);
        }
    }
}
