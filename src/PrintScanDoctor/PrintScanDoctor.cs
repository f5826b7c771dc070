/*
 * Provides one facade over print queue management, monitor-service registration, smart-driver
 * download and install, device discovery, Wi-Fi settings and per-device status queries. Most
 * public methods log entry and exit, delegate to a helper class, and turn exceptions into a logged
 * default or a response object that records the error. Initialize stores the telemetry opt-in,
 * send frequency and printer filter on the instance and an app id on TelemetryUtil; the test,
 * install and delete paths then pass these to TelemetryUtil, so the constructor defaults apply
 * until Initialize runs. Device queries build an IOServiceHelper from a caller-supplied device
 * input, continue only when the connection reports SUCCESS, and turn the returned key-value
 * dictionaries into typed results. A static lock serializes the calls that change queues or act on
 * a device, across all instances.
 */
using System;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System.Collections.Generic;
using HPUIODataProvider;
using System.Linq;

namespace Ixvevo.PrintScanDoctor
{
    /// <summary>
    /// The lock and the app instance id set in Initialize are static, so every instance shares
    /// them; only the opt-in flag, send frequency and printer list belong to one instance.
    /// </summary>
    public sealed class PrintScanDoctor
    {
        /// <summary>
        /// This will be used to collect telemetry data for install driver events and delete print queue events.
        /// </summary>
        internal bool HPSmartUserOptInValue { get; set; }

        /// <summary>
        /// This will be used to determine frequency of sending diagnose telemetry events. Default is 1.
        /// </summary>
        internal int TelemetrySendingFrequency { get; set; }

        /// <summary>
        /// This will be used to send telemetry events for the specific printers only.
        /// </summary>
        internal List<string> TelemetryEnabledPrinterList { get; set; }

        /// <summary>
        /// Constructor for the class. Currently it resets HPSmartUserOptInValue variable.
        /// </summary>
        public PrintScanDoctor()
        {
            // Until Initialize runs, telemetry opt-in stays off, the send frequency is 1 and
            // TelemetryEnabledPrinterList stays null, and these are the values the test and
            // install methods hand to TelemetryUtil.
            HPSmartUserOptInValue = false;
            TelemetrySendingFrequency = 1;
        }

        public void Initialize(bool userOptInValue, string hpSmartAppDeployedUUID, int telemetrySendingFrequency = 1, List<string> telemetryEnabledPrinterList = null)
        {
            // The caller's list is kept by reference and may be null; the Count log below then
            // prints an empty value because of the ?. operator.
            HPSmartUserOptInValue = userOptInValue;
            TelemetrySendingFrequency = telemetrySendingFrequency;
            TelemetryEnabledPrinterList = telemetryEnabledPrinterList;
            // This goes into a static on TelemetryUtil, so the last Initialize call on any
            // instance decides the id used by all of them.
            TelemetryUtil.HPSmartAppInstanceId = hpSmartAppDeployedUUID;
            LoggerUtil.LogInfo($"HPSmartUserOptInValue = {HPSmartUserOptInValue}");
            LoggerUtil.LogInfo($"HPSmartAppDeployedUUID = " + hpSmartAppDeployedUUID);
            LoggerUtil.LogInfo($"telemetrySendingFrequency = {telemetrySendingFrequency}");
            LoggerUtil.LogInfo($"TelemetryEnabledPrinterList = {TelemetryEnabledPrinterList?.Count}");
        }

        public bool CanRunDiagnostics()
        {
            // DiscoverOnlinePrinters and RetrievePrintQueueNamefromSerialNumber call the same
            // helper check before doing any work.
            return PsdrServiceHelper.CanRunDiagnostics();
        }

        /// <summary>
        /// These static wrappers pass straight through with no logging or exception handling, so
        /// any exception from the helper reaches the caller.
        /// </summary>
        public static bool IsPsdrServiceRunning()
        {
            return PsdrServiceHelper.IsPsdrServiceRunning();
        }

        public static bool IsPsdrMonitorServiceRunning()
        {
            return PsdrServiceHelper.IsPsdrMonitorServiceRunning();
        }
        public static string GetVersion()
        {
            return PsdrServiceHelper.GetVersion();
        }
        public static string GetNTServiceVersion()
        {
            return PsdrServiceHelper.GetNTServiceVersion();
        }

        public PsdrDeployMonitorServiceResponse DeployMonitorBinaries()
        {
            // The monitor-service methods below share one shape: the response is built inside the
            // try and filled in place by the helper, and an exception is only logged. The caller
            // gets the partly filled response, or null if the constructor itself threw.
            LoggerUtil.LogEntry('*');
            PsdrDeployMonitorServiceResponse response = null;
            try
            {
                response = new PsdrDeployMonitorServiceResponse();
                MonitorServiceHelper.DeployMonitorBinaries(response);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        public PsdrRegisterMonitorResponse RegisterMonitorService()
        {
            LoggerUtil.LogEntry('*');
            PsdrRegisterMonitorResponse response = null;
            try
            {
                response = new PsdrRegisterMonitorResponse();
                // Passing false here, and true in RegisterHPSAMonitorService, is the only
                // difference between the two registration paths.
                MonitorServiceHelper.RegisterMonitorService(response, false);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        public PsdrUnregisterMonitorResponse UnregisterMonitorService(bool stopTheTask = true)
        {
            LoggerUtil.LogEntry('*');
            PsdrUnregisterMonitorResponse response = null;
            try
            {
                response = new PsdrUnregisterMonitorResponse();
                // stopTheTask defaults to true and is passed through unchanged;
                // UnregisterHPSAMonitorService calls the same helper with an extra argument of
                // true.
                MonitorServiceHelper.UnregisterMonitorService(response, stopTheTask);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        public PsdrHPSATaskStatusResponse GetHPSATaskStatus()
        {
            LoggerUtil.LogEntry('*');
            PsdrHPSATaskStatusResponse response = null;
            try
            {
                response = new PsdrHPSATaskStatusResponse();
                MonitorServiceHelper.GetHPSATaskStatus(response);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        public PsdrHPSATaskStatusResponse EnableHPSAMonitorService()
        {
            LoggerUtil.LogEntry('*');
            PsdrHPSATaskStatusResponse response = null;
            try
            {
                response = new PsdrHPSATaskStatusResponse();
                // EnableHPSAMonitorService and DisableHPSAMonitorService share one helper and
                // differ only in this flag.
                MonitorServiceHelper.EnableorDisableHPSATask(response, true);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }
        public PsdrHPSATaskStatusResponse DisableHPSAMonitorService()
        {
            LoggerUtil.LogEntry('*');
            PsdrHPSATaskStatusResponse response = null;
            try
            {
                response = new PsdrHPSATaskStatusResponse();
                MonitorServiceHelper.EnableorDisableHPSATask(response, false);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }


        public PsdrRegisterMonitorResponse RegisterHPSAMonitorService()
        {
            LoggerUtil.LogEntry('*');
            PsdrRegisterMonitorResponse response = null;
            try
            {
                response = new PsdrRegisterMonitorResponse();
                MonitorServiceHelper.RegisterMonitorService(response, true);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        public PsdrUnregisterMonitorResponse UnregisterHPSAMonitorService(bool stopTheTask = true)
        {
            LoggerUtil.LogEntry('*');
            PsdrUnregisterMonitorResponse response = null;
            try
            {
                response = new PsdrUnregisterMonitorResponse();
                MonitorServiceHelper.UnregisterMonitorService(response, stopTheTask, true);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        public List<PsdrCreateOrUpdateTaskResponse> CreateOrUpdateScheduledTask(string taskArrayJson)
        {
            LoggerUtil.LogEntry('*');
            List<PsdrCreateOrUpdateTaskResponse> responseList = null;
            try
            {
                // The helper builds and returns the whole list from the JSON text, so nothing is
                // created here first, and an exception yields null rather than an empty list.
                responseList = MonitorServiceHelper.CreateOrUpdateScheduledTasks(taskArrayJson);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return responseList;
        }

        public PsdrGetTaskPropertiesResponse GetTaskProperties(string taskName)
        {
            LoggerUtil.LogEntry('*');
            PsdrGetTaskPropertiesResponse response = null;
            try
            {
                response = new PsdrGetTaskPropertiesResponse();
                // taskName is passed through unchecked; how a null or unknown name is reported is
                // left to the helper and its response.
                MonitorServiceHelper.GetTaskProperties(response, taskName);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        public void UnInstallNTServiceAndMonitor()
        {
            LoggerUtil.LogEntry('*');
            // Order matters: the roam queue is removed and the monitor unregistered before the
            // binaries are uninstalled. UnregisterMonitorService catches its own errors but
            // DeleteRoamQueue does not, so an exception there jumps to the catch below and skips
            // both later steps. The response handed to the uninstall is not read afterwards, so
            // its outcome shows only in the log.
            try
            {
                // Delete Roam Queue
                DeleteRoamQueue();
                // Un-register Monitor Service
                UnregisterMonitorService();
                //Un-install NT Service and MonitorService binaries
                MonitorServiceHelper.UnInstallNTServiceAndMonitor(new PsdrUnregisterMonitorResponse());

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
        }

        public bool SetDefaultPrintQueue(string printQueueName)
        {
            LoggerUtil.LogEntry();
            bool isSetDefaultRes = false;
            // Returns false without taking the lock when the service cannot be confirmed as
            // elevated or no name is given. The elevation check runs first, so it happens even for
            // an empty name.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode() || string.IsNullOrEmpty(printQueueName)) return isSetDefaultRes;

            // lockObj is static, so this waits on queue deletion, roam-queue removal and printer
            // reset, restart and firmware calls made through any instance.
            lock (lockObj)
            {
                try
                {
                    isSetDefaultRes = PrintUtil.SetDefaultPrinter(printQueueName);
                }
                catch (AggregateException aex)
                {
                    LoggerUtil.LogException(aex);
                }
            }

            LoggerUtil.LogExit();
            return isSetDefaultRes;
        }

        public static List<string> GetInstalledPrintQueues()
        {
            LoggerUtil.LogEntry();
            List<string> printQueueList = null;
            try
            {
                // Returns null, not an empty list, when the helper throws; the exit log then
                // prints an empty count through ?.
                printQueueList = PrintQueueHelper.GetInstalledPrintQueues();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"printQueueListCount={printQueueList?.Count}");
            return printQueueList;
        }

        public static List<SystemPrintQueue> GetInstalledSystemPrintQueues(bool includeStandaradOSPrintQueues = true)
        {
            LoggerUtil.LogEntry();
            List<SystemPrintQueue> printQueueList = null;
            try
            {
                // Follows the same null-on-failure contract as GetInstalledPrintQueues; the flag,
                // true by default, is passed to the helper unchanged.
                printQueueList = PrintQueueHelper.GetSystemPrintQueueList(includeStandaradOSPrintQueues);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"printQueueListCount={printQueueList?.Count}");
            return printQueueList;
        }

        public PsdrDeviceDetectionResponse DiscoverOnlinePrinters()
        {
            LoggerUtil.LogEntry('*');
            // Created before the try, so the caller always gets an object; when diagnostics cannot
            // run, both lists keep whatever the response type sets them to.
            PsdrDeviceDetectionResponse result = new PsdrDeviceDetectionResponse();
            try
            {
                if (PsdrServiceHelper.CanRunDiagnostics())
                {
                    // The two discoveries run in sequence; if the first throws, the Wi-Fi Direct
                    // list is never filled.
                    result.DetectedDeviceList = DeviceHelper.DiscoverAllOnlinePrinters();
                    result.PrinterModelNameList = DeviceHelper.DiscoverWiFiDirectPrinters();
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('*');
            return result;
        }

        public DeviceLedmSupport CheckDeviceSupportsLedm(string IpAddress)
        {
            LoggerUtil.LogEntry();
            DeviceLedmSupport res = DeviceLedmSupport.UnKnown;
            try
            {
                // This overload takes an IP address; an exception leaves the result at UnKnown.
                res = HttpUtil.CheckDeviceSupportsLedm(IpAddress);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return res;
        }

        public DeviceLedmSupport CheckDeviceSupportsLedm(uint pid)
        {
            LoggerUtil.LogEntry();
            DeviceLedmSupport res = DeviceLedmSupport.UnKnown;
            try
            {
                // Same as the IP overload but keyed by the device's pid, again falling back to
                // UnKnown on an exception.
                res = HttpUtil.CheckDeviceSupportsLedm(pid);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return res;
        }

        public PsdrDeviceMatchingSerialNumResponse DiscoverOnlinePrinterMatchingSerialNumber(string serialNumber)
        {
            LoggerUtil.LogEntry();
            PsdrDeviceMatchingSerialNumResponse response = new PsdrDeviceMatchingSerialNumResponse();
            PsdrDeviceDetectionResponse result = null;
            try
            {
                // Lowercasing here lets the Contains match below ignore case. A null serial throws
                // at this call and lands in the catch, so the empty response is returned.
                serialNumber = serialNumber.ToLower();
                // Serials shorter than 9 characters are refused: "abc" returns at once with no
                // device, while "cn1234567", at exactly 9 characters, goes on to discovery.
                if (string.IsNullOrWhiteSpace(serialNumber) || serialNumber.Length < 9)
                {
                    LoggerUtil.LogInfo("\n\nInvalid serial number passed");
                    return response;
                }
                // This runs the full discovery, including its CanRunDiagnostics check, so when
                // diagnostics are unavailable no device can be matched.
                result = DiscoverOnlinePrinters();
                if (result != null && result.DetectedDeviceList != null)
                {
                    // This is a substring match and the first hit wins. With "cn1234567", a device
                    // reporting "CN1234567X" matches, and if two devices contain the text, the one
                    // earlier in the list is returned.
                    response.DetectedDevice = result.DetectedDeviceList.FirstOrDefault((HPDevice device) =>
                    {
                        return !string.IsNullOrWhiteSpace(device.SerialNumber) && device.SerialNumber.ToLower().Contains(serialNumber);
                    });
                }
                if (result != null)
                {
                    // The Wi-Fi Direct model names are passed back even when no serial matched.
                    response.PrinterModelNameList = result.PrinterModelNameList;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            // response is never null at this point, so only DetectedDevice decides which message
            // is logged.
            if( response != null && response.DetectedDevice != null)
            {
                LoggerUtil.LogInfo("detected Device product number=" + response.DetectedDevice?.ProductNumber + ", serial num = " + response.DetectedDevice?.SerialNumber);
            }
            else
            {
                LoggerUtil.LogInfo("No device Found");

            }
            LoggerUtil.LogExit();
            return response;
        }

        /// <summary>
        /// This will diagnose the printer and print scan issues.
        /// </summary>
        /// <param name="request">PsdrTestRequest object</param>
        /// <returns></returns>
        public PsdrTestResponse RunSingleTest(PsdrTestRequest request)
        {
            // All the work and error handling live in _RunSingleTest.
            return _RunSingleTest(request);
        }


        /// <summary>
        /// This will diagnose the printer and print scan issues
        /// </summary>
        /// <param name="groupRequest">PsdrGroupTestRequest object</param>
        /// <returns></returns>
        public IList<PsdrTestResponse> RunMultipleTests(PsdrGroupTestRequest groupRequest)
        {
            // groupRequest is read for the entry log before the try, so a null request throws to
            // the caller instead of returning null.
            LoggerUtil.LogEntry($"Id={groupRequest.Id}, QueueName={groupRequest.PrintQueueName}, SerialNumber={groupRequest.SerialNumber}, Type={groupRequest.Type}", '#');
            IList<PsdrTestResponse> response = null;
            try
            {
                response = DiagnosticsHelper.RunMultipleTests(groupRequest);
                // Unlike the single-test path, no IsTelemetrySendingAllowed check precedes this
                // call, so the printer list and send frequency are not consulted here; only the
                // opt-in flag is passed.
                TelemetryUtil.CollectDiagnoseTelemetry(response, HPSmartUserOptInValue);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return response;
        }

        /// <summary>
        /// This will install Print Queue for any given IP address or Device Id
        /// </summary>
        /// <param name="request">PsdrInstallRequest</param>
        /// <returns></returns>
        public PsdrInstallPrinterResponse InstallPrinterDevice(PsdrInstallRequest request)
        {
            // request is dereferenced for logging before the try, so a null request throws to the
            // caller.
            LoggerUtil.LogEntry($"IP={request.IpAddress}, UUID={request.UUId}, Timeout={request.DiscoveryTimeout}", '#');
            PsdrInstallPrinterResponse response = null;
            try
            {
                response = new PsdrInstallPrinterResponse();
                // The timer spans only the helper call; the elapsed text it yields is then parsed
                // for telemetry.
                System.Diagnostics.Stopwatch stopWatch = PsdrServiceHelper.StartTimer();

                InstallDeviceHelper.InstallPrinterDevice(request, response);
                response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
                // For a TimeElapsed of the form "x_1234", the part after the first underscore,
                // 1234, becomes installDriverAPITimeElapsed. If that part is not an integer,
                // Convert.ToInt32 throws and the catch records the exception on the response.
                if (response != null && response.TimeElapsed.Contains("_"))
                {
                    string installTimeElapsed = response.TimeElapsed.Substring(response.TimeElapsed.IndexOf("_") + 1);
                    response.TelemetryDriverData.installDriverAPITimeElapsed = Convert.ToInt32(installTimeElapsed);
                }
                LoggerUtil.LogInfo($"Result:{response.Result}, TimeElapsed:{response.TimeElapsed}, Message:{response.Message}");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                response?.UpdateResponse(ex);
            }
            // Installation telemetry is collected after the try, so it also runs when the install
            // threw and the response carries the exception. It is tagged "MS Queue", while the
            // smart-driver install and upgrade pass "Roam Queue".
            TelemetryUtil.CollectTelemetryDataForInstallation(response, "MS Queue", HPSmartUserOptInValue);
            LoggerUtil.LogExit('#');
            return response;
        }

        /// <summary>
        /// This will install roam queue for any given IP address.
        /// </summary>
        /// <param name="driverPackageInfo">SmartDriver package information</param>
        /// <returns></returns>
        public PsdrInstallPrinterResponse InstallSmartDriver(SmartDriverPackageInfo driverPackageInfo = null)
        {
            LoggerUtil.LogEntry('#');
            PsdrInstallPrinterResponse response = null;
            try
            {
                response = new PsdrInstallPrinterResponse();
                System.Diagnostics.Stopwatch stopWatch = PsdrServiceHelper.StartTimer();
                // driverPackageInfo may be null, which is the default, and is handed to the helper
                // as is.
                SmartDriverHelper.InstallSmartDriver(response, driverPackageInfo);

                response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
                if (response != null && response.TimeElapsed.Contains("_"))
                {
                    string installTimeElapsed = response.TimeElapsed.Substring(response.TimeElapsed.IndexOf("_") + 1);
                    response.TelemetryDriverData.installDriverAPITimeElapsed = Convert.ToInt32(installTimeElapsed);
                }
                // Telemetry sits inside the try here, so an exception in the install or in the
                // elapsed-time parsing skips it, whereas InstallPrinterDevice collects it even
                // after a failure.
                TelemetryUtil.CollectTelemetryDataForInstallation(response, "Roam Queue", HPSmartUserOptInValue);
                LoggerUtil.LogInfo($"Result:{response.Result}, TimeElapsed:{response.TimeElapsed}, Message:{response.Message}");
            }
            catch(Exception ex)
            {
                // The exception is recorded on the response but not written to the log here.
                response?.UpdateResponse(ex);
            }
            LoggerUtil.LogExit('#');
            return response;
        }

        public PsdrDownloadSmartDriverResponse DownloadSmartDriver(bool checkRoamQueueExistsBeforeDownload = true)
        {
            LoggerUtil.LogEntry('#');
            PsdrDownloadSmartDriverResponse response = null;
            try
            {
                response = new PsdrDownloadSmartDriverResponse();
                System.Diagnostics.Stopwatch stopWatch = PsdrServiceHelper.StartTimer();
                // checkRoamQueueExistsBeforeDownload defaults to true and is passed through; a
                // download is timed, but no elapsed-time parsing or telemetry follows it.
                SmartDriverHelper.DownloadSmartDriver(response, checkRoamQueueExistsBeforeDownload);
                response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
                LoggerUtil.LogInfo($"Result:{response.Result}, TimeElapsed:{response.TimeElapsed}, Message:{response.Message}");
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(ex);
            }
            LoggerUtil.LogExit('#');
            return response;
        }

        public SmartDriverPackageInfo DownloadSmartDriverPackageInfo()
        {
            LoggerUtil.LogEntry();
            SmartDriverPackageInfo driverPackageInfo = null;
            try
            {
                // The package info is always fetched from one fixed address; a download or parse
                // failure returns null.
                driverPackageInfo = SmartDriverUtil.DownloadAndParseSmartDriverPackageInfoXml(@"https://drivers.example/pub/softlib/software13/printers/SUPD/SmartDriverPackageInfo.xml");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return driverPackageInfo;
        }

        /// <summary>
        /// This will upgrade latest smart driver from Roam queue as well as MS Queue's print processor.
        /// </summary>
        /// <remarks></remarks>
        /// <returns>PsdrInstallPrinterResponse</returns>
        public PsdrInstallPrinterResponse UpgradeSmartDriver()
        {
            LoggerUtil.LogEntry();
            // Built before the try, so the response is never null even when the upgrade throws.
            PsdrInstallPrinterResponse response = new PsdrInstallPrinterResponse();
            try
            {
                System.Diagnostics.Stopwatch stopWatch = PsdrServiceHelper.StartTimer();
                SmartDriverHelper.UpgradeSmartDriver(response);
                response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
                if (response != null && response.TimeElapsed.Contains("_"))
                {
                    // Uses the same underscore parsing as the install paths, but the value is
                    // stored as updateDriverAPITimeElapsed.
                    string updateTimeElapsed = response.TimeElapsed.Substring(response.TimeElapsed.IndexOf("_") + 1);
                    response.TelemetryDriverData.updateDriverAPITimeElapsed = Convert.ToInt32(updateTimeElapsed);
                }
                TelemetryUtil.CollectTelemetryDataForInstallation(response, "Roam Queue", HPSmartUserOptInValue);
                LoggerUtil.LogInfo($"Result:{response.Result}, TimeElapsed:{response.TimeElapsed}, Message:{response.Message}");
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(ex);
            }
            LoggerUtil.LogExit();
            return response;
        }

        /// <summary>
        /// This helps to find whether Roam queue is installed in the system or not.
        /// </summary>
        public bool IsRoamQueueInstalled()
        {
            LoggerUtil.LogEntry();
            string roamQueueName;
            // The queue name is read and then discarded; there is no exception handling, so helper
            // errors reach the caller.
            var result = PrintQueueHelper.IsRoamQueueInstalled(out roamQueueName);
            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// This helps to find whether Roam queue is installed in the system or not.
        /// </summary>
        /// <param name="roamQueueName"></param>
        public bool IsRoamQueueInstalled(out string roamQueueName)
        {
            LoggerUtil.LogEntry();
            // The helper's out value is passed straight through, again with no exception handling.
            var result = PrintQueueHelper.IsRoamQueueInstalled(out roamQueueName);
            LoggerUtil.LogExit();
            return result;
        }

        public bool IsRoamQueueInstalled(out string roamQueueName, out string driverVersion)
        {
            LoggerUtil.LogEntry();
            bool result = false;
            // Both outs are set to empty strings first so they hold a value if the helper throws.
            // The driver version is looked up only when the helper returned true with a non-empty
            // queue name.
            driverVersion = "";
            roamQueueName = "";
            try
            {
                result = PrintQueueHelper.IsRoamQueueInstalled(out roamQueueName);
                if (result && !string.IsNullOrEmpty(roamQueueName))
                {
                    driverVersion = PrintUtil.GetPrinterDriverVersion(roamQueueName);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return result;
        }

        public PsdrBoolResult IsRoamQueueInstalledAndSetAsDefault()
        {
            LoggerUtil.LogEntry();
            PsdrBoolResult result = PsdrBoolResult.Unknown;
            try
            {
                // Every queue is scanned but only default ones count: a roam default gives True, a
                // non-roam default gives False, and no default at all leaves Unknown. If several
                // queues report IsDefault, the last one in the list decides.
                List<SystemPrintQueue> queueList = PrintQueueHelper.GetSystemPrintQueueList();
                foreach (var queue in queueList)
                {
                    if (queue.IsDefault)
                    {
                        if (queue.IsRoamQueue)
                        {
                            //is Default is roam queue
                            result = PsdrBoolResult.True;
                        }
                        else
                        {
                            result = PsdrBoolResult.False;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return result;
        }

        public PsdrBoolResult SetRoamQueueAsDefault()
        {
            LoggerUtil.LogEntry();
            PsdrBoolResult result = PsdrBoolResult.Unknown;
            try
            {
                // Every queue marked IsRoamQueue is set as default in turn, so with two roam
                // queues the second ends up default and its outcome is returned; with none, the
                // result stays Unknown. Unlike SetDefaultPrintQueue, this method takes no lock and
                // makes no elevation check.
                List<SystemPrintQueue> queueList = PrintQueueHelper.GetSystemPrintQueueList();
                foreach (var queue in queueList)
                {
                    if (queue.IsRoamQueue)
                    {
                        result = PrintUtil.SetDefaultPrinter(queue.Name) ? PsdrBoolResult.True : PsdrBoolResult.False; 
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// This will delete roam queue.
        /// </summary>
        /// <returns></returns>
        public bool DeleteRoamQueue()
        {
            LoggerUtil.LogEntry();
            // The initial true is always overwritten inside the lock; an exception from the helper
            // is not caught and propagates once the lock is released.
            bool isDeleteRoam = true;
            lock (lockObj)
            {
                isDeleteRoam = PrintQueueHelper.DeleteRoamQueue();
            }
            LoggerUtil.LogExit();
            return isDeleteRoam;
        }

        /// <summary>
        /// This will delete of any installed printer queue from OS.
        /// </summary>
        /// <param name="printQueueName">Queue Name to be deleted.</param>
        /// <returns></returns>
        public bool DeletePrintQueue(string printQueueName)
        {
            LoggerUtil.LogEntry();
            bool isdelPrintQueue = false;
            // This uses the same guard as SetDefaultPrintQueue; the early return also skips the
            // deletion telemetry below.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode() || string.IsNullOrEmpty(printQueueName)) return isdelPrintQueue;

            lock (lockObj)
            {
                try
                {
                    isdelPrintQueue = PrintUtil.DeletePrinter(printQueueName);                    
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }
            // Deletion telemetry is collected whether the delete succeeded, returned false or
            // threw, but not after the early return.
            TelemetryUtil.CollectTelemetryDataForDeletion(printQueueName, HPSmartUserOptInValue);

            LoggerUtil.LogExit();
            return isdelPrintQueue;
        }

        /// <summary>
        /// This will get the Wi-Fi network category
        /// </summary>
        /// <returns></returns>
        public PsdrGetNwCategoryResponse GetWifiNetworkCategory()
        {
            LoggerUtil.LogEntry('*');
            PsdrGetNwCategoryResponse response = null;
            try
            {
                response = new PsdrGetNwCategoryResponse();
                // Errors go to UpdateNwCategoryResponse and are not logged here; if the
                // constructor failed, null is returned as is.
                WifiHelper.GetWifiNetworkCategory(response);
            }
            catch (Exception ex)
            {
                response?.UpdateNwCategoryResponse(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        /// <summary>
        /// This will set the Wi-Fi network category
        /// </summary>
        public PsdrSetNwCategoryResponse SetWifiNetworkCategory(PsdrWifiNetworkCategory category)
        {
            LoggerUtil.LogEntry($"Category={category}", '*');
            PsdrSetNwCategoryResponse response = null;
            try
            {
                response = new PsdrSetNwCategoryResponse();
                // category is logged on entry and passed through; the helper records the outcome
                // on the response.
                WifiHelper.SetWifiNetworkCategory(category, response);
            }
            catch (Exception ex)
            {
                response?.UpdateNwCategoryResponse(ex);
            }
            LoggerUtil.LogExit('*');
            return response;
        }

        /// <summary>
        /// This will get the WiFi Passphrase for the connected WiFi network
        /// </summary>
        /// <returns></returns>
        public PsdrGetWiFiPassphraseResponse GetWirelessPassphrase()
        {
            LoggerUtil.LogEntry('-');
            PsdrGetWiFiPassphraseResponse response= null;
            try
            {
                response = new PsdrGetWiFiPassphraseResponse();
                // The passphrase is carried only in the response; nothing in this method writes it
                // to the log.
                WifiHelper.GetWirelessPassphrase(response);
            }
            catch (Exception ex)
            {
                response.UpdateResponse(ex);
            }
            LoggerUtil.LogExit('-');
            return response;
        }

        public PsdrInstallDXPResponse InstallSmartDriverDeviceMetadataPackage()
        {
            LoggerUtil.LogEntry('#');
            PsdrInstallDXPResponse response = new PsdrInstallDXPResponse();
            try
            {
                System.Diagnostics.Stopwatch stopWatch = PsdrServiceHelper.StartTimer();
                // The response is created before the try; timing and metadata telemetry run only
                // when the install returns without throwing.
                SmartDriverHelper.InstallSmartDriverDeviceMetadataPackage(response);
                response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
                TelemetryUtil.CollectTelemetryDataForInstallMetaData(response, HPSmartUserOptInValue);
                LoggerUtil.LogInfo($"Result:{response.Result}, TimeElapsed:{response.TimeElapsed}, Message:{response.Message}");
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(ex);
            }
            LoggerUtil.LogExit('#');
            return response;
        }

        public PsdrRetrievePrintQueueNameResponse RetrievePrintQueueNamefromSerialNumber(string serialNumber)
        {
            LoggerUtil.LogEntry();
            PsdrRetrievePrintQueueNameResponse response = new PsdrRetrievePrintQueueNameResponse();
            try
            {
                System.Diagnostics.Stopwatch stopWatch = PsdrServiceHelper.StartTimer();
                // When diagnostics cannot run, the response is marked DiagnosticsNotSupported
                // without consulting the serial-number map; the timer covers both branches.
                if (!PsdrServiceHelper.CanRunDiagnostics())
                {
                    response.UpdateResponse(RetrievePrintQueueNameResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                }
                else
                {
                    QueueNameMapHelper.RetrievePrintQueueNamefromSerialNumber(serialNumber, response);
                }
                response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
                LoggerUtil.LogInfo($"Result:{response.Result}, TimeElapsed:{response.TimeElapsed}, PrintQueueName:{response.PrintQueueName}");
            }
            catch (Exception ex)
            {
                // This path logs only the exception message rather than the whole exception.
                LoggerUtil.LogError(ex.Message);
                response?.UpdateResponse(ex);
            }
            LoggerUtil.LogExit();
            return response;
        }

        private PsdrTestResponse _RunSingleTest(PsdrTestRequest request)
        {
            LoggerUtil.LogEntry($"UserOptin = {HPSmartUserOptInValue}", '#');
            // This static flag on DeviceUtil is cleared at the start of every single test, so a
            // retry recorded during an earlier test is not seen by this one.
            DeviceUtil.IsDevNodeRetryDone = false;
            PsdrTestResponse response = null;
            try
            {
                // Standard OS queues skip diagnostics entirely and get a response whose message
                // says so; every other queue name goes on to diagnostics.
                if (!PrintQueueHelper.IsStandardOSPrintQueue(request.PrintQueueName))
                {
                    // Added for Automation team requirement. However HPSA should always send PrintQueueName, PrintquswNameSerialNumberMap.json should be used only when PrintQueueName is not available.
                    if (string.IsNullOrWhiteSpace(request.PrintQueueName) && !string.IsNullOrWhiteSpace(request.SerialNumber))
                    {
                        PsdrRetrievePrintQueueNameResponse retrievePrintQueueNameRes = new PsdrRetrievePrintQueueNameResponse();
                        QueueNameMapHelper.RetrievePrintQueueNamefromSerialNumber(request.SerialNumber, retrievePrintQueueNameRes);
                        // This overwrites PrintQueueName on the caller's own request object, so
                        // the caller sees the looked-up name afterwards; when the map has no
                        // match, whatever the lookup left in its response is used.
                        request.PrintQueueName = retrievePrintQueueNameRes.PrintQueueName;
                    }
                    response = DiagnosticsHelper.RunDiagnostics(request);

                    // now send response to hps
                    if (TelemetryUtil.IsTelemetrySendingAllowed(response, TelemetryEnabledPrinterList, HPSmartUserOptInValue, TelemetrySendingFrequency))
                    {
                        TelemetryUtil.CollectDiagnoseTelemetry(response, HPSmartUserOptInValue);
                    }
                }
                else
                {
                    response = new PsdrTestResponse(request.Id);
                    response.DiagnoseInfo.Message = "Diagnostics is not suported for this print queue";
                }
            }
            catch (Exception ex)
            {
                // Any partial response is discarded: a fresh one carrying the request id is marked
                // failed with the exception and its added context.
                response = new PsdrTestResponse(request.Id);
                response?.SetDiagnoseFailed(ex.AddErrorContext());
            }
            LoggerUtil.LogExit('#');
            return response;
        }
        public PsdrRetrievePrinterStatusResponse GetDeviceStatus(string deviceInput)
        {
            LoggerUtil.LogEntry('#');
            PsdrRetrievePrinterStatusResponse response = new PsdrRetrievePrinterStatusResponse();
            Dictionary<string, string> deviceStatusDict = null;
            try
            {
                UIOResponse uioResponse = new UIOResponse();
                // The helper constructor reports its connection outcome through uioResponse; only
                // SUCCESS goes on to query status.
                IOServiceHelper ioserviceHelper = new IOServiceHelper(deviceInput, out uioResponse);
                if (ioserviceHelper != null && uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS)
                {
                    uioResponse = ioserviceHelper.GetPrinterStatus(out deviceStatusDict);
                    if (uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS && deviceStatusDict != null)
                    {
                        // Note: All of them might be returned or any of them. code should only take cognizance of expected keys (any of the StatusCategory)
                        int alertCount = 0;
                        // alertCount counts the ProductStatusAlertID keys met so far in the loop,
                        // so the n-th such key reads Severity{n} and AlertPriority{n}.
                        response.deviceStatusList = new List<HPDeviceStatus>();
                        foreach (KeyValuePair<string, string> kvp in deviceStatusDict)
                        {
                            // For a category entry, if its value also appears among the alert ids,
                            // the helper returns that alert's index and the alert's severity and
                            // priority are used; otherwise the entry is added as Info with
                            // priority 0. For example, StatusCategory1 = V, with V matching alert
                            // 2, adds V with Severity2 and AlertPriority2.
                            if (kvp.Key == "StatusCategory1" || kvp.Key == "StatusCategory2")
                            {
                                HPDeviceStatus deviceStatus = new HPDeviceStatus();
                                int alertCountFromStatusCategory = 0;
                                if (CommonUtil.IsStatusCategoryInAlertID(kvp.Value, deviceStatusDict, out alertCountFromStatusCategory))
                                {
                                    // A match reported with index 0 adds nothing to the list.
                                    if (alertCountFromStatusCategory > 0)
                                    {
                                        string severityLevel = deviceStatusDict["Severity" + alertCountFromStatusCategory];
                                        string alertPriority = deviceStatusDict["AlertPriority" + alertCountFromStatusCategory];
                                        deviceStatus.eStatus = CommonUtil.PsdrGetPrinterStatusEnum(kvp.Value);
                                        deviceStatus.eSeverity = CommonUtil.PsdrGetPrinterStatusSeverityEnum(severityLevel);
                                        deviceStatus.priority = int.Parse(alertPriority);
                                        response.deviceStatusList.Add(deviceStatus);
                                    }
                                }
                                else
                                {
                                    deviceStatus.eStatus = CommonUtil.PsdrGetPrinterStatusEnum(kvp.Value);
                                    deviceStatus.eSeverity = StatusSeverity.Info;
                                    deviceStatus.priority = 0;
                                    response.deviceStatusList.Add(deviceStatus);
                                }
                            }
                            // An alert entry is added only when no status already in the list has
                            // the same enum, so an alert already added through a category is not
                            // listed twice.
                            if (kvp.Key.Contains("ProductStatusAlertID"))
                            {
                                alertCount = alertCount + 1;
                                bool isDuplicate = false;
                                foreach (HPDeviceStatus deviceStatus in response.deviceStatusList)
                                {
                                    if (deviceStatus.eStatus == CommonUtil.PsdrGetPrinterStatusEnum(kvp.Value))
                                    {
                                        isDuplicate = true;
                                        break;
                                    }
                                }
                                if (!isDuplicate)
                                {
                                    HPDeviceStatus deviceStatus = new HPDeviceStatus();
                                    // A missing Severity or AlertPriority key, or a priority that
                                    // is not numeric, throws. The catch only logs, so the response
                                    // keeps the entries added so far and has no result or message.
                                    string severityLevel = deviceStatusDict["Severity" + alertCount];
                                    string alertPriority = deviceStatusDict["AlertPriority" + alertCount];
                                    deviceStatus.eStatus = CommonUtil.PsdrGetPrinterStatusEnum(kvp.Value);
                                    deviceStatus.eSeverity = CommonUtil.PsdrGetPrinterStatusSeverityEnum(severityLevel);
                                    deviceStatus.priority = int.Parse(alertPriority);
                                    response.deviceStatusList.Add(deviceStatus);
                                }
                            }
                        }
                        // On success, the device's response code and message are copied even if no
                        // category or alert key was present, which leaves an empty list.
                        response.result = uioResponse.ResponseCode;
                        response.message = uioResponse.Message;
                    }
                    else
                    {
                        // If the status query itself failed, the response code is used, falling
                        // back to the status name when there is none.
                        if (uioResponse.ResponseCode != null)
                        {
                            response.result = uioResponse.ResponseCode;
                        }
                        else
                        {
                            response.result = uioResponse.Status.ToString();
                        }
                        response.message = uioResponse.Message;
                    }
                }
                else
                {
                    // On a connection failure, the status name becomes the result and the message
                    // is the stock printer-connection problem text.
                    response.result = uioResponse.Status.ToString();
                    response.message = Messages.ProblemMessages[DetectedProblemId.PrinterConnectionProblem];
                }
                LoggerUtil.LogInfo("Result=" + response.result.ToString() + ", Message=" + response.message);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return response;
        }

        public PsdrRetrievePrinterSupplyInkLevels GetSupplyInkLevels(string deviceInput)
        {
            LoggerUtil.LogEntry('#');
            PsdrRetrievePrinterSupplyInkLevels response = new PsdrRetrievePrinterSupplyInkLevels();
            Dictionary<string, string> inkLevelDict = null;
            try
            {
                UIOResponse uioResponse = new UIOResponse();
                IOServiceHelper ioserviceHelper = new IOServiceHelper(deviceInput, out uioResponse);
                if (ioserviceHelper != null && uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS)
                {
                    uioResponse = ioserviceHelper.GetInkLevel(out inkLevelDict);
                    // An empty dictionary is treated like a failed query and falls to the else
                    // branch.
                    if (uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS && inkLevelDict != null && inkLevelDict.Count > 0)
                    {
                        // Exactly one entry, keyed "K", means a mono device: {K: "40"} gives MONO
                        // with BlackInkLevel 40. Any other shape is read as color and needs C, M,
                        // Y and K all present and numeric, or the lookup or parse throws into the
                        // catch.
                        if (inkLevelDict.Count == 1 && inkLevelDict.ContainsKey("K"))
                        {
                            response.eColorType = PsdrRetrievePrinterSupplyInkLevels.DeviceColorType.MONO;
                            response.BlackInkLevel = int.Parse(inkLevelDict["K"]);
                        }
                        else
                        {
                            response.eColorType = PsdrRetrievePrinterSupplyInkLevels.DeviceColorType.COLOR;
                            response.CyanInkLevel = int.Parse(inkLevelDict["C"]);
                            response.MegentaInkLevel = int.Parse(inkLevelDict["M"]);
                            response.YellowInkLevel = int.Parse(inkLevelDict["Y"]);
                            response.BlackInkLevel = int.Parse(inkLevelDict["K"]);
                        }
                        // Unlike GetDeviceStatus, the success branch here also uses the response
                        // code first and falls back to the status name.
                        if (uioResponse.ResponseCode != null)
                        {
                            response.result = uioResponse.ResponseCode;
                        }
                        else
                        {
                            response.result = uioResponse.Status.ToString();
                        }
                        response.message = uioResponse.Message;
                    }
                    else
                    {
                        if (uioResponse.ResponseCode != null)
                        {
                            response.result = uioResponse.ResponseCode;
                        }
                        else
                        {
                            response.result = uioResponse.Status.ToString();
                        }
                        response.message = uioResponse.Message;
                    }
                }
                else
                {
                    response.result = uioResponse.Status.ToString();
                    response.message = Messages.ProblemMessages[DetectedProblemId.PrinterConnectionProblem];
                }
                LoggerUtil.LogInfo("Result=" + response.result.ToString() + ", Message=" + response.message);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return response;
        }

        public Dictionary<string, string> GetSupplyStatus(string deviceInput)
        {
            LoggerUtil.LogEntry('#');
            PsdrRetrievePrinterSupplyInkLevels response = new PsdrRetrievePrinterSupplyInkLevels();
            Dictionary<string, string> supplyStatusDict = null;
            try
            {
                UIOResponse uioResponse = new UIOResponse();
                IOServiceHelper ioserviceHelper = new IOServiceHelper(deviceInput, out uioResponse);
                if (ioserviceHelper != null && uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS)
                {
                    uioResponse = ioserviceHelper.GetSuppliesStatus(out supplyStatusDict);
                    if (uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS && supplyStatusDict != null && supplyStatusDict.Count > 0)
                    {
                        // The "CMYK" entry is removed before the dictionary goes back to the
                        // caller. Callers receive the dictionary itself, which is null when the
                        // connection fails before the query.
                        if (supplyStatusDict.ContainsKey("CMYK"))
                        {
                            supplyStatusDict.Remove("CMYK");//this key is for monitor. don't send it to UI.
                        }
                    }
                    LoggerUtil.LogInfo("Result=" + uioResponse.Status.ToString() + ", Message=" + uioResponse.Message);
                }
                else
                {
                    LoggerUtil.LogInfo("Result=" + uioResponse.Status.ToString() + ", Message=" + uioResponse.Message);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return supplyStatusDict;
        }

        public string GetPrinterSerialNumber(string deviceInput)
        {
            LoggerUtil.LogEntry('#');
            string printerSerialNumebr = null;
            UIOResponse uioResponse = null;
            Dictionary<string, string> configDict = null;
            try
            {
                // Product information comes from HttpUtil rather than IOServiceHelper, and
                // deviceInput is passed as is.
                uioResponse = HttpUtil.GetProductInformation(deviceInput, out configDict);
                if (uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS && configDict != null)
                {
                    LoggerUtil.LogInfo("Device SerialNumebr = " + configDict["SerialNumber"]);
                    LoggerUtil.LogInfo("Result=" + uioResponse.Status.ToString() + ", Message=" + uioResponse.Message);
                }
                // The serial is read even when the status was not SUCCESS; a null dictionary or a
                // missing key throws, and the catch leaves the result null.
                printerSerialNumebr = configDict["SerialNumber"];
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return printerSerialNumebr;
        }

        public string GetPrinterProductNumber(string deviceInput)
        {
            LoggerUtil.LogEntry('#');
            string productNumber = null;
            UIOResponse uioResponse = null;
            Dictionary<string, string> configDict = null;
            try
            {
                uioResponse = HttpUtil.GetProductInformation(deviceInput, out configDict);
                if (uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS && configDict != null)
                {
                    LoggerUtil.LogInfo("Device ProductNumber = " + configDict["ProductNumber"]);
                    LoggerUtil.LogInfo("Result=" + uioResponse.Status.ToString() + ", Message=" + uioResponse.Message);
                }
                // The product number is read outside the success check, as in
                // GetPrinterSerialNumber, with the same null result for a missing dictionary or
                // key.
                productNumber = configDict["ProductNumber"];
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return productNumber;
        }

        public string GetPrinterBornOnDate(string deviceInput)
        {
            LoggerUtil.LogEntry('#');
            string printerBornOnDateStr = null;
            try
            {
                UIOResponse uioResponse = new UIOResponse();
                IOServiceHelper ioserviceHelper = new IOServiceHelper(deviceInput, out uioResponse);
                if (ioserviceHelper != null && uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS)
                {
                    // The born-on date string is returned exactly as the device gives it, with no
                    // parsing here.
                    uioResponse = ioserviceHelper.GetBornOnDate(out printerBornOnDateStr);
                    if (uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS && printerBornOnDateStr != null)
                    {
                        LoggerUtil.LogInfo("Device BOD = " + printerBornOnDateStr);
                        LoggerUtil.LogInfo("Result=" + uioResponse.Status.ToString() + ", Message=" + uioResponse.Message);
                    }
                    else
                    {
                        LoggerUtil.LogInfo("GetBornOnDate API failed: " + uioResponse.Status.ToString());
                    }
                }
                else
                {
                    // Failures are only logged, so the caller receives null with no way of telling
                    // a failed connection from a failed query.
                    LoggerUtil.LogInfo("Printer communication error: " + uioResponse.Status.ToString());
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return printerBornOnDateStr;
        }

        public DeviceWarrantyStatus GetPrinterWarrantyStatus(string deviceInput)
        {
            LoggerUtil.LogEntry('#');
            // Unknown is what comes back for a failed connection, a failed query, a thrown
            // exception and any text not recognised below.
            DeviceWarrantyStatus deviceWarrentyStatus = DeviceWarrantyStatus.Unknown;
            string warrentyStatus = null;
            try
            {
                UIOResponse uioResponse = new UIOResponse();
                IOServiceHelper ioserviceHelper = new IOServiceHelper(deviceInput, out uioResponse);
                if (ioserviceHelper != null && uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS)
                {
                    uioResponse = ioserviceHelper.GetDeviceWarrantyStatus(out warrentyStatus);
                    if (uioResponse.Status == UIOResponse.ResponseStatus.SUCCESS && warrentyStatus != null)
                    {
                        // Matching is exact and case-sensitive: "active" gives Active, while
                        // "Active" or any other text falls to Unknown.
                        if (warrentyStatus == "active")
                        {
                            deviceWarrentyStatus = DeviceWarrantyStatus.Active;
                        }
                        else if (warrentyStatus == "expired")
                        {
                            deviceWarrentyStatus = DeviceWarrantyStatus.Expired;
                        }
                        else if (warrentyStatus == "void")
                        {
                            deviceWarrentyStatus = DeviceWarrantyStatus.Void;
                        }
                        else if (warrentyStatus == "revoked")
                        {
                            deviceWarrentyStatus = DeviceWarrantyStatus.Revoked;
                        }
                        else
                        {
                            deviceWarrentyStatus = DeviceWarrantyStatus.Unknown;
                        }
                        LoggerUtil.LogInfo("Result=" + uioResponse.Status.ToString() + ", Message=" + uioResponse.Message);
                    }
                    else
                    {
                        LoggerUtil.LogInfo("GetDeviceWarrantyStatus API failed: " + uioResponse.Status.ToString());
                    }
                }
                else
                {
                    LoggerUtil.LogInfo("Printer communication error: " + uioResponse.Status.ToString());
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return deviceWarrentyStatus;
        }

        /// <summary>
        /// This will perform Reset to Factory Settings for the device requested (can be network or usb connected)
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="deviceIpOrPid"></param>
        /// <param name="resetType"></param>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public PrinterResetResult ResetPrinter(DeviceConnection connectionType, string deviceIpOrPid, ResetType resetType, string userName = "", string pwd = "")
        {
            // The entry log records the connection, target and reset type but leaves userName and
            // pwd out.
            LoggerUtil.LogEntry($"connectionType={connectionType}, deviceIpOrPid={deviceIpOrPid}, resetType={resetType}");
            var res = PrinterResetResult.Failed;
            // The lock is held for the whole device call, so a long reset blocks queue changes and
            // other device operations on every instance until it returns; an exception leaves the
            // result at Failed.
            lock (lockObj)
            {
                try
                {
                    res = DeviceHelper.ResetPrinter(connectionType, deviceIpOrPid, resetType, userName, pwd);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }
            LoggerUtil.LogExit();
            return res;
        }

        /// <summary>
        /// This will perform Restart Factory Settings for the device requested (can be network or usb connected)
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="deviceIpOrPid"></param>
        /// <param name="restartType"></param>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public PrinterResetResult RestartPrinter(DeviceConnection connectionType, string deviceIpOrPid, RestartType restartType, string userName = "", string pwd = "")
        {
            // Uses the same locking and Failed default as ResetPrinter; only the helper and the
            // type argument differ.
            LoggerUtil.LogEntry($"connectionType={connectionType}, deviceIpOrPid={deviceIpOrPid}, restartType={restartType}");
            var res = PrinterResetResult.Failed;
            lock (lockObj)
            {
                try
                {
                    res = DeviceHelper.RestartPrinter(connectionType, deviceIpOrPid, restartType, userName, pwd);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }
            LoggerUtil.LogExit();
            return res;
        }

        /// <summary>
        /// This will enable Auto Update Firmware for the device requested (can be network, usb or wifi connected)
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="deviceIpOrPid"></param>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public AutoFirmwareUpdateResult EnableAutoFirmwareUpdate(DeviceConnection connectionType, string deviceIpOrPid, string userName = "", string pwd = "")
        {
            // Follows the same locked pattern and returns AutoFirmwareUpdateResult.Failed when the
            // helper throws.
            LoggerUtil.LogEntry($"connectionType={connectionType}, deviceIpOrPid={deviceIpOrPid}");
            var res = AutoFirmwareUpdateResult.Failed;
            lock (lockObj)
            {
                try
                {
                    res = DeviceHelper.EnableAutoFirmwareUpdate(connectionType, deviceIpOrPid, userName, pwd);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }
            LoggerUtil.LogExit();
            return res;
        }

        public string GetIPV6AddressFromLEDM(string ipv4Address)
        {
            LoggerUtil.LogExit($"ipv4Address = " + ipv4Address);
            string printerIpv6Address = "";
            try
            {
                // Returns an empty string, not null, when the lookup throws;
                // GetIPV4AddressFromLEDM returns null in that case.
                printerIpv6Address = TelemetryUtil.GetIPV6Address(ipv4Address);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"printerIpv6Address = " + printerIpv6Address);
            return printerIpv6Address;
        }

        public string GetIPV4AddressFromLEDM(string ipv6Address)
        {
            LoggerUtil.LogExit($"ipv6Address = " + ipv6Address);
            string printerIpv4Address = null;
            try
            {
                // A zone suffix is cut off first, so "fe80::1%12" becomes "fe80::1". A null input
                // throws here, and the method then returns null.
                if (ipv6Address.Contains("%"))
                {
                    ipv6Address = ipv6Address.Split('%')[0];
                }
                //ex Ipaddress = ""[fe80::e538:cede:f7a8:581f]:8080""

                if (!ipv6Address.Contains("["))
                {
                    // Brackets are added when missing, so "fe80::1" is queried as "[fe80::1]".
                    ipv6Address = "[" + ipv6Address + "]";
                }
                var IPAdresssList = XmlUtil.GetIPAddressesFromLEDM(ipv6Address);
                IPAdresssList.ForEach((ip) =>
                {
                    if (ip.Contains("."))
                    {
                        string[] ipv4NumbersInString = ip.Split('.');
                        if (4 == ipv4NumbersInString.Length)
                        {
                            printerIpv4Address = ip;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"printerIpv4Address = " + printerIpv4Address);
            return printerIpv4Address;
        }

        public static void EnableVerbosity(bool enableVerbosity = false)
        {
            // This sets a static flag on the logger for the whole process; the parameter defaults
            // to false, so a call with no argument turns verbose logging off.
            LoggerUtil.VerboseEnabled = enableVerbosity;
        }

        public PsdrBoolResult IsAppInstalled(string appFamilyName)
        {
            LoggerUtil.LogEntry();
            PsdrBoolResult isInstalled = PsdrBoolResult.Unknown;
            try
            {
                // Unknown comes back both when the helper reports it and when the helper throws.
                isInstalled = MonitorServiceHelper.IsAppInstalled(appFamilyName);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"IsInstalled = {isInstalled}");
            return isInstalled;
        }

        public static string DownloadFile(string Url)
        {
            string destPath = "";
            try
            {
                LoggerUtil.LogInfo($"++++++++++++++ Reading Monitor config file from SOAR");
                // Returns the helper's result, or an empty string if the download throws; this
                // static method skips the entry and exit logs the other methods write.
                destPath = SmartDriverUtil.DownloadFile(Url);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return destPath;
        }

        /// <summary>
        /// Static, so one lock covers every PrintScanDoctor instance. It guards default-queue
        /// changes, queue and roam-queue deletion, and device reset, restart and firmware calls,
        /// but the install methods and SetRoamQueueAsDefault here do not take it.
        /// </summary>
        private static readonly object lockObj = new object();
    }
}
