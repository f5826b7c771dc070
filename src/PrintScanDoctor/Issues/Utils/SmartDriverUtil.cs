/*
 * Downloads a package-description XML over HTTP(S), picks out the driver name, queue, port,
 * version, INF file and download links that match this machine's architecture, and then drives the
 * install steps: download the archive with retries, extract it, stage the driver, create the local
 * port and print queue, and optionally make it the default printer. It also reads the installed
 * roam queue's driver version and compares it with the remote version to decide whether an update
 * is due. Each async platform call is run on a pool thread and waited on, so every method here
 * blocks its caller. Most install steps record a specific failure result on the optional response
 * object before rethrowing, so callers get both the exception and a categorised result.
 */
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.PrintScanDoctor.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;


namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal static class SmartDriverUtil
    {
        /// <summary>
        /// Blocks until the helper's async FTP download finishes and returns its success flag; an
        /// exception inside the task reaches the caller wrapped in an AggregateException by Wait.
        /// </summary>
        internal static bool DownloadFromFtpLocation(string ftpUrl, string saveFileLocation)
        {
            LoggerUtil.LogEntry($"Src: {ftpUrl}, Dst: {saveFileLocation}");
            bool isFileDownloaded = false;

            Task<bool> task = Task.Run(async () => { return await PsdrHelper.FtpDownloadFileAsync(ftpUrl, saveFileLocation); });
            task.Wait();
            isFileDownloaded = task.Result;
            LoggerUtil.LogExit($"isFileDownloaded : {isFileDownloaded}");
            return isFileDownloaded;
        }


        /// <summary>
        /// To parse and populate the provided smart driver package info xml contents.
        /// </summary>
        private static void ParseSmartDriverPackageInfoXmlContents(string xmlContents, out SmartDriverPackageInfo packageInfo)
        {
            LoggerUtil.LogEntry();
            packageInfo = null;
            try
            {
                if (string.IsNullOrEmpty(xmlContents))
                {
                    throw new Exception("xmlContents is empty");
                }
                XDocument doc = XDocument.Parse(xmlContents);
                ParseSmartDriverPackageInfo(doc.Root, out packageInfo);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
        }


        /// <summary>
        /// To parse and populate the provided smart driver package info xml file.
        /// </summary>
        private static void ParseSmartDriverPackageInfoXmlFile(string xmlFileName, out SmartDriverPackageInfo packageInfo)
        {
            LoggerUtil.LogEntry();
            packageInfo = null;
            try
            {
                if (string.IsNullOrEmpty(xmlFileName))
                {
                    throw new Exception("xmlFileName is empty");
                }
                XElement element = XElement.Load(xmlFileName);
                ParseSmartDriverPackageInfo(element, out packageInfo);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            finally
            {
                CommonUtil.TryDeleteFileFromTempDirectory(xmlFileName);
            }
            LoggerUtil.LogExit();
        }


        /// <summary>
        /// To parse and populate the smart driver package info.
        /// </summary>
        private static void ParseSmartDriverPackageInfo(XElement element, out SmartDriverPackageInfo packageInfo)
        {
            LoggerUtil.LogEntry();

            packageInfo = new SmartDriverPackageInfo();
            try
            {
                // The architecture string ("x64" or "x86") is compared verbatim with the XML's
                // arch attributes, so the case must match.
                GetOSArchitecture(out string osArchitecture);
                if (string.IsNullOrEmpty(osArchitecture))
                {
                    LoggerUtil.LogExit("osArchitecture is empty");
                    packageInfo = null;
                    return;
                }

                if (element != null)
                {
                    Array driverInfoList = element.Descendants("DriverInfo").ToArray();
                    foreach (XElement driverInfo in driverInfoList)
                    {
                        foreach (XAttribute driverInfoType in driverInfo.Attributes("type"))
                        {
                            if (driverInfoType.Value == "Rqueue")
                            {
                                // Descendants walks every nested level, so a matching element
                                // anywhere under DriverInfo is picked up; if a tag repeats, the
                                // last one read wins.
                                Array driverInfoArray = driverInfo.Descendants().ToArray();
                                foreach (XElement driverInfoElement in driverInfoArray)
                                {
                                    if (driverInfoElement.Name == "Name")
                                    {
                                        packageInfo.DriverName = driverInfoElement.Value;
                                    }
                                    else if (driverInfoElement.Name == "QUEUE")
                                    {
                                        packageInfo.RQueueName = driverInfoElement.Value;
                                    }
                                    else if (driverInfoElement.Name == "PORT")
                                    {
                                        packageInfo.RQueuePortName = driverInfoElement.Value;
                                    }
                                    else if (driverInfoElement.Name == "Version")
                                    {
                                        packageInfo.DriverVersion = driverInfoElement.Value;
                                    }
                                    else if (driverInfoElement.Name == "INF")
                                    {
                                        // An INF element is used only when one of its arch
                                        // attributes equals this machine's architecture; for
                                        // example, with osArchitecture "x64", an INF with
                                        // arch="x86" is ignored and one with arch="x64" sets
                                        // DriverInfFileName.
                                        string arch = "";
                                        foreach (XAttribute driverArch in driverInfoElement.Attributes("arch"))
                                        {
                                            arch = driverArch.Value;
                                            if (arch == osArchitecture)
                                            {
                                                packageInfo.DriverInfFileName = driverInfoElement.Value;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Array downloadList = element.Descendants("Download").ToArray();
                    foreach (XElement downloadLink in downloadList)
                    {
                        // Each child of a Download element is expected to carry both type and arch
                        // attributes, because both are read before either is tested.
                        Array downloadInfo = downloadLink.Descendants().ToArray();
                        foreach (XElement downloadElement in downloadInfo)
                        {
                            XAttribute elementType = downloadElement.Attribute("type");
                            XAttribute elementArch = downloadElement.Attribute("arch");

                            // The driver link must match both type and architecture, whereas the
                            // DXP link is taken for any arch, so with several DXP entries the last
                            // one in document order is kept.
                            if (elementType.Value == "driver_rqueue" && elementArch.Value == osArchitecture)
                            {
                                packageInfo.DriverPackageDownloadLink = downloadElement.Value;
                            }
                            else if (elementType.Value == "DXP")
                            {
                                packageInfo.DXPPackageDownloadLink = downloadElement.Value;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                packageInfo = null;
                throw ex;
            }
            LoggerUtil.LogExit("Driver Version: " + packageInfo.DriverVersion);
        }


        /// <summary>
        /// Download the smart driver package info xml file & parse as SmartDriverPackageInfo object.
        /// </summary>
        internal static SmartDriverPackageInfo DownloadAndParseSmartDriverPackageInfoXml(string packageInfoXmlFtpLocation)
        {
            LoggerUtil.LogEntry();

            SmartDriverPackageInfo packageInfo = null;
            try
            {
                ParseSmartDriverPackageInfoXmlContents(DownloadFile(packageInfoXmlFtpLocation), out packageInfo);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();
            return packageInfo;
        }

        /// <summary>
        /// Get the Http Client, with caching and cookies disabled when no save location is provided.
        /// </summary>
        private static Windows.Web.Http.HttpClient GetHttpClient(string saveFileLocation)
        {
            Windows.Web.Http.HttpClient httpClient = null;
            if (string.IsNullOrWhiteSpace(saveFileLocation))
            {
                Windows.Web.Http.Filters.HttpBaseProtocolFilter httpFilter = new Windows.Web.Http.Filters.HttpBaseProtocolFilter();
                httpFilter.CacheControl.ReadBehavior = Windows.Web.Http.Filters.HttpCacheReadBehavior.MostRecent;
                httpFilter.CacheControl.WriteBehavior = Windows.Web.Http.Filters.HttpCacheWriteBehavior.NoCache;
                httpFilter.CookieUsageBehavior = Windows.Web.Http.Filters.HttpCookieUsageBehavior.NoCookies;
                httpClient = new Windows.Web.Http.HttpClient(httpFilter);
            }
            else
            {
                httpClient = new Windows.Web.Http.HttpClient();
            }
            return httpClient;
        }

        /// <summary>
        /// Downloads file from provided cloud path(HTTP/HTTPS) & saves it at the location provided & returns the downloaded file contents as string.
        /// </summary>
        internal static string DownloadFile(string Url, string saveFileLocation = "")
        {
            LoggerUtil.LogEntry();
            string contents = "";
            Windows.Web.Http.HttpClient httpClient = null;

            // The URL is converted before any request, so an invalid or non-HTTP(S) address throws
            // here without a network call.
            Uri resourceAddress = ReplaceFtpToHttps(Url);
            // The local function assigns the captured httpClient so the finally block below can
            // dispose it even when the request throws.
            async Task<string> DownloadAsync()
            {
                Windows.Web.Http.HttpRequestMessage requestMsg = new Windows.Web.Http.HttpRequestMessage(Windows.Web.Http.HttpMethod.Get, resourceAddress);
                httpClient = GetHttpClient(saveFileLocation);

               
                // ResponseHeadersRead lets the call return once the headers arrive, so the body is
                // streamed afterwards rather than buffered by the send.
                Windows.Web.Http.HttpResponseMessage httpResponseMessage = await httpClient.SendRequestAsync(requestMsg, Windows.Web.Http.HttpCompletionOption.ResponseHeadersRead);

                
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    LoggerUtil.LogInfo("**** Successfully got the result from " + httpResponseMessage.Source.ToString());
                    if (string.IsNullOrWhiteSpace(saveFileLocation))
                    {
                        contents = await httpResponseMessage.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        // Any existing file at the destination is removed first; FileMode.Create
                        // would also truncate it.
                        CommonUtil.TryDeleteFileFromTempDirectory(saveFileLocation);
                        using (var httpResponseStream = (await httpResponseMessage.Content.ReadAsInputStreamAsync()).AsStreamForRead())
                        using (var destinationStream = new FileStream(saveFileLocation, FileMode.Create))
                        {
                            await httpResponseStream.CopyToAsync(destinationStream);
                        }
                    }
                }
                else
                {
                    throw new Exception("ResponseHeadersRead failed");
                }

                return contents;
            }

            try
            {
                // Running the async work on a pool thread and waiting means its awaits do not need
                // the calling thread's synchronization context; failures come back from Wait
                // wrapped in an AggregateException.
                Task<string> task = Task.Run(DownloadAsync);
                task.Wait();
                contents = task.Result;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                httpClient?.Dispose();
                httpClient = null;
            }
            LoggerUtil.LogExit();

            return contents;
        }

        /// <summary>
        /// Download the smart driver package (driver/dxp) based on the package type provided & returns the full local file name of the downloaded archive.
        /// </summary>
        internal static string DownloadSmartDriverPackageInfoAndPackage(PsdrInstallPrinterResponse response, out SmartDriverPackageInfo packageInfo, string packageType = "driver_rqueue")
        {
            LoggerUtil.LogEntry("packageType : " + packageType);

            string downloadedArchiveName = null;
            bool downloadStatus = false;
            packageInfo = null;

            try
            {
                packageInfo = DownloadAndParseSmartDriverPackageInfoXml("https://downloads.example/pub/softlib/software13/printers/SUPD/SmartDriverPackageInfo.xml");
                if (packageInfo != null)
                {
                    // An unrecognised packageType gives an empty link, which makes every attempt
                    // fail inside TryDownloadSmartDriverPackage and ends in the exception below.
                    string downloadLink = GetDownloadLinkBasedOnPackageType(packageInfo, packageType);

                    // try maximum thrice on failure.
                    for (int downloadTryNumber = 1; downloadTryNumber <= 3; downloadTryNumber++)
                    {
                        // The assignment inside the condition keeps the status of the last
                        // attempt, so a success on try two stops the loop with downloadStatus
                        // true.
                        if(downloadStatus = TryDownloadSmartDriverPackage(downloadLink, out downloadedArchiveName))
                        {
                            // Only driver packages store their local path on packageInfo; a DXP
                            // download is reported solely through the return value.
                            if (packageType == "driver_rqueue")
                            {
                                packageInfo.DriverPackageDownloadPath = downloadedArchiveName;
                            }
                            break;
                        }
                    }
                }

                // Reached with false either when every attempt failed or when the package
                // description could not be read, because packageInfo null skips the loop.
                if (!downloadStatus)
                {
                    throw new Exception("Driver Download failed after multiple retries.");
                }
            }
            catch (Exception e)
            {
                response?.UpdateResponse(PsdrInstallResult.DriverDownloadFailed, e);
                downloadedArchiveName = "";
                throw e;
            }
            LoggerUtil.LogExit($"downloadStatus : {downloadStatus}, downloadedArchiveName : {downloadedArchiveName}");
            return downloadedArchiveName;
        }

        /// <summary>
        /// Try download the smart driver package from the provided link & returns whether it succeeded, with the local archive name.
        /// </summary>
        internal static bool TryDownloadSmartDriverPackage(string driverPackageDownloadLink, out string downloadedArchiveName)
        {
            LoggerUtil.LogEntry();
            downloadedArchiveName = "";
            bool downloadStatus = false;

            try
            {
                downloadedArchiveName =  CommonUtil.GetTempFolderPath() + Path.GetFileName(driverPackageDownloadLink).Split('/').Last();
                DownloadFile(driverPackageDownloadLink, downloadedArchiveName);
                downloadStatus = true;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit("downloadedArchiveName : " + downloadedArchiveName);
            return downloadStatus;
        }

        /// <summary>
        /// Extract the downloaded archive and returns the extracted folder name.
        /// </summary>
        internal static void ExtractArchive(string downloadedArchiveName, out string extractedFolderName)
        {
            LoggerUtil.LogEntry("downloadedArchiveName : " + downloadedArchiveName);
            bool extractSuccess = false;
            try
            {
                extractSuccess = CommonUtil.ExtractArchive(downloadedArchiveName, out extractedFolderName);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                extractedFolderName = "";
                throw e;
            }

            LoggerUtil.LogExit($"extractSuccess : {extractSuccess}, extractedFolderName : {extractedFolderName}");
        }

        /// <summary>
        /// to stage the printer driver locally in the machine.
        /// </summary>
        internal static void StagePrinterDriver(PsdrInstallPrinterResponse response, string sourceInfFileName, string driverName)
        {
            LoggerUtil.LogEntry(sourceInfFileName + ", " + driverName);

            GetOSArchitecture(out string osArchitecture);

            try
            {
                // A problem starting the spooler is only logged, so staging is still attempted and
                // any real failure shows up from the staging call.
                ServiceUtil.EnsureSpoolerRunning(out ulong _);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            try
            {
                // Wait blocks until staging completes; an error from the helper arrives as an
                // AggregateException and is recorded on the response below.
                Task.Run(async () =>
                {
                    return await PsdrHelper.AddPrinterDriverPackageAsync(sourceInfFileName, driverName, osArchitecture);
                }).Wait();
            }
            catch (Exception e)
            {
                response?.UpdateResponse(PsdrInstallResult.DriverStagingFailed, e);
                throw e;
            }
            LoggerUtil.LogExit();
        }


        /// <summary>
        /// to create a local port for the print queue
        /// </summary>
        internal static void CreateLocalPort(PsdrInstallPrinterResponse response, string localPortName)
        {
            LoggerUtil.LogEntry();

            try
            {
                if (!PrintUtil.CheckPortExists(localPortName))
                {
                    // create new port
                    PrintUtil.CreateLocalPort(localPortName);
                }
            }
            catch (Exception e)
            {
                response?.UpdateResponse(PsdrInstallResult.LocalPortCreationFailed, e);
                throw e;
            }
            LoggerUtil.LogExit();
        }


        /// <summary>
        /// To create a print queue for the given printer & port/driver details.
        /// </summary>
        internal static void CreateRoamPrintQueue(PsdrInstallPrinterResponse response, string printQueueName, string localPortName, string driverName)
        {
            LoggerUtil.LogEntry();

            try
            {
                PrintUtil.CreatePrintQueue(printQueueName, localPortName, driverName);
            }
            catch (Exception e)
            {
                response?.UpdateResponse(PsdrInstallResult.PrintQueueCreationFailed, e);
                throw e;
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// To try setting default printer once the print queue is installed
        /// </summary>
        internal static void TrySetDefaultPrinter(string printQueueName)
        {
            LoggerUtil.LogEntry();

            try
            {
                // Blocks the calling thread for five seconds before the default is changed.
                Task.Delay(5000).Wait();
                PrintUtil.SetDefaultPrinter(printQueueName);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();
        }


        /// <summary>
        /// To get the OS Architecture (x64 or x86)
        /// </summary>
        internal static void GetOSArchitecture(out string osArchitecture)
        {
            osArchitecture = string.Empty;

            if (Environment.Is64BitOperatingSystem)
            {
                osArchitecture = "x64";
            }
            else
            {
                osArchitecture = "x86";
            }
        }
        
        /// <summary>
        /// To get the installed roam queue's details.
        /// </summary>
        internal static void GetInstalledRoamQueueDetails(out string rQueueName, out string driverVersion, out string driverStoreInfPath)
        {
            LoggerUtil.LogEntry();

            rQueueName = string.Empty;
            driverVersion = string.Empty;
            driverStoreInfPath = string.Empty;

            try
            {
                List<SystemPrintQueue> printQueues = PrintScanDoctor.GetInstalledSystemPrintQueues(true);

                if (printQueues != null)
                {
                    foreach (SystemPrintQueue systemPrintQueue in printQueues)
                    {
                        if (systemPrintQueue.IsRoamQueue)
                        {
                            rQueueName = systemPrintQueue.Name;
                            driverVersion = PrintUtil.GetPrinterDriverVersion(systemPrintQueue.Name);
                            driverStoreInfPath = PrintUtil.GetPrinterDriverInfPath(systemPrintQueue.Name);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                throw e;
            }

            LoggerUtil.LogExit("rQueueName = " + rQueueName + ", driverVersion = " + driverVersion + ", driverStoreInfPath = " + driverStoreInfPath);
        }


        /// <summary>
        /// To Check whether driver update available for the installed roam queue based on it's current driver & remote driver versions.
        /// </summary>
        internal static bool IsDriverUpdateAvailable(PsdrInstallPrinterResponse response, string soarDriverVersion, string installedDriverVersion)
        {
            LoggerUtil.LogEntry("soarDriverVersion : " + soarDriverVersion + ", installedDriverVersion : " + installedDriverVersion);

            bool isUpdateAvailable = false;
            try
            {
                Version soarDriverVersionObj = new Version(soarDriverVersion);
                Version installedDriverVersionObj = new Version(installedDriverVersion);
                // Only a strictly newer remote version counts; equal versions return false.
                // Missing components count as lower, so "4.2.0" is newer than "4.2".
                if (soarDriverVersionObj.CompareTo(installedDriverVersionObj) > 0)
                {
                    isUpdateAvailable = true;
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                response?.UpdateResponse(PsdrInstallResult.CheckForUpdateFailed, e);
                throw e;
            }

            LoggerUtil.LogExit($"isUpdateAvailable : {isUpdateAvailable}");
            return isUpdateAvailable;
        }

        /// <summary>
        /// To install SmartDriver device metadata package.
        /// </summary>
        internal static void InstallSmartDriverDeviceMetadataPackage(PsdrInstallDXPResponse response, string deviceMetadataPackagePath)
        {
            LoggerUtil.LogEntry("deviceMetadataPackagePath = " + deviceMetadataPackagePath);
            bool installResult = false;
            try
            {
                installResult = PrintUtil.InstallDXPForSmartDriver(deviceMetadataPackagePath);
                if (!installResult)
                {
                    throw new Exception("Device metadata package installation failed");
                }
            }
            catch (Exception e)
            {
                response?.UpdateResponse(PsdrInstallDXPResult.DXPInstallationFailed, e);
                throw e;
            }
            LoggerUtil.LogExit($"installResult = {installResult}");
        }

        /// <summary>
        /// To get the download link for the provided package type (driver/dxp).
        /// </summary>
        private static string GetDownloadLinkBasedOnPackageType(SmartDriverPackageInfo smartDriverPackageInfo, string packageType)
        {
            LoggerUtil.LogEntry();
            string downloadLink = string.Empty;

            if (smartDriverPackageInfo != null)
            {
                if ("driver_rqueue" == packageType)
                {
                    downloadLink = smartDriverPackageInfo.DriverPackageDownloadLink;
                }
                else if ("DXP" == packageType)
                {
                    downloadLink = smartDriverPackageInfo.DXPPackageDownloadLink;
                }
            }

            LoggerUtil.LogExit("packageType = " + packageType + ", downloadLink = " + downloadLink);
            return downloadLink;
        }

        private static Uri ReplaceFtpToHttps(string Url)
        {
            Url = Url.Replace("ftp:", "https:");
            Uri resourceUrl;
            // Surrounding whitespace is trimmed before parsing; a relative or unparsable address
            // throws.
            if (!Uri.TryCreate(Url.Trim(), UriKind.Absolute, out resourceUrl))
            {
                throw new Exception("Url conversion failed");
            }

            // Rejects any absolute URI that is not HTTP or HTTPS, such as a file URI, before a
            // request is built.
            if (resourceUrl.Scheme != Uri.UriSchemeHttp && resourceUrl.Scheme != Uri.UriSchemeHttps)
            {
                throw new Exception("Scheme is not https");
            }
            return resourceUrl;
        }
    }
}
