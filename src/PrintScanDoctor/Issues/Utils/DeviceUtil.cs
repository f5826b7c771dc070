/*
 * Queries and enables Windows device nodes through DeviceHelper, blocking the caller on each async
 * call. GetDeviceStatusList turns a status response's "resultStrings" into DeviceStatusInfo
 * entries. It pairs each description line with the "Status" line after it and maps the codes
 * through GetStatusEnum. The two Ensure methods build a device id from the print queue (its
 * hardware id or a USB VID/PID wildcard), look for a disabled node and call EnableDeviceNode,
 * which reads the enable response through EnableDeviceResponseList. IsDevNodeRetryDone is static
 * state shared by every call: once the printer retry loop times out, later retries are skipped
 * until something resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvevo.PrintScanDoctor.Common;
using Ixvevo.Bridge.Client.SDKs.DeviceSDK;
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json.Linq;
using Ixvevo.PrintScanDoctor.Issues.Shared;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal static class DeviceUtil
    {
        /// <summary>
        /// Set to true only when RetryAndGetDeviceStatus runs its full wait without success; while
        /// true, that method returns Failed at once without querying the device.
        /// </summary>
        internal static bool IsDevNodeRetryDone { get; set; }


        /// <summary>
        /// fetches and returns device status for matching device
        /// </summary>
        /// <param name="deviceId">Device id -hardware id</param>
        /// <returns>DeviceStatusInfo - status code and device info description</returns>        
        public static JObject GetDeviceStatus(string deviceId, string deviceClass)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={deviceClass}");

            JObject deviceDetails = null;
            // Task.Run moves the async call onto a thread-pool thread and Wait blocks until it
            // finishes; an exception from GetStatusAsync reaches the caller wrapped in an
            // AggregateException.
            Task task = Task.Run(async () => { deviceDetails = await DeviceHelper.GetStatusAsync(deviceId, deviceClass); });
            task.Wait();

            LoggerUtil.LogExit($"DeviceInfo={deviceDetails}");

            return deviceDetails;
        }

        /// <summary>
        /// Parse and get device node status 
        /// </summary>
        /// <param name="deviceId">Device Id - HWID</param>
        /// <param name="deviceStatusList">List of return strings due to Problem code for device node</param>
        /// <returns>result status</returns>
        public static int GetDeviceStatusList(string deviceId, string deviceClass, out List<DeviceStatusInfo> deviceStatusList)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={deviceClass}");

            int resultStatus = (int)ResultCode.Failed;
            string deviceDescription = null;
            string nodeStatus = null;
            string problemStatus = null;
            deviceStatusList = null;

            // A null response returns Failed with deviceStatusList left null, so callers must test
            // the result before using the list.
            JObject deviceDetails = GetDeviceStatus(deviceId, deviceClass);

            if (deviceDetails == null)
                return resultStatus;

            // Every code other than Failed lets parsing go on, so the list may be built even for
            // other failure codes.
            resultStatus = deviceDetails["resultStatus"].ToObject<int>();
            if (resultStatus != (int)ResultCode.Failed)
            {
                deviceStatusList = new List<DeviceStatusInfo>();
                var responses = deviceDetails["resultStrings"].ToObject<JArray>();
                // Entries are read in order: a description line sets deviceDescription, and the
                // next line containing "Status" consumes it to form one DeviceStatusInfo.
                foreach (var deviceInfo in responses.Children())
                {
                    var deviceInformation = deviceInfo.ToObject<string>();

                    if (deviceInformation.Contains("Status"))
                    {
                        // A Status line must contain a comma, because the second segment is
                        // indexed directly. For example, "Status: 1024, Code: 22" gives nodeStatus
                        // "1024" and problemStatus "22"; the label before each colon is ignored.
                        var statusString = deviceInformation.Split(',');
                        
                        if (statusString[0] != null)
                        {
                            var statusCode = statusString[0].Split(':');

                            if (statusCode.Length > 1)
                            {
                                // nodeStatus and problemStatus live outside the loop, so a segment
                                // without a colon keeps the value parsed from the previous Status
                                // line.
                                nodeStatus = statusCode[1].Trim();
                            }
                        }

                        if (statusString[1] != null)
                        {
                            var problemInfo = statusString[1].Split(':');

                            if (problemInfo.Length > 1)
                            {
                                problemStatus = problemInfo[1].Trim();
                            }
                        }

                        DeviceStatus status = GetStatusEnum(nodeStatus, problemStatus);
                        DeviceStatusInfo nodeInfo = new DeviceStatusInfo(deviceDescription, status);
                        deviceStatusList.Add(nodeInfo);

                        // The reset keeps one description from being reused: a Status line with no
                        // description line before it gets an empty description, or null if it is
                        // the first entry.
                        deviceDescription = "";
                    }
                    else
                    {
                        // Only the text before the first colon is kept, or the whole line if it
                        // has none; several description lines in a row leave just the last one.
                        var deviceName = deviceInformation.Split(':');
                        if (deviceName[0] != null)
                        {
                            deviceDescription = deviceName[0].Trim();
                        }
                    }
                }
            }

            LoggerUtil.LogExit($"resultStatus={resultStatus}");
            return resultStatus;
        }

        /// <summary>
        /// Sends request to peripheral client to enable the devicenode
        /// </summary>
        /// <param name="deviceId">Device ID - HWID</param>
        /// <returns>JObject received from client to enable deviceNode</returns>
        public static JObject EnableDevice(string deviceId, string deviceClass)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={deviceClass}");

            JObject deviceDetails = null;
            // Blocks on EnableAsync in the same way as GetDeviceStatus; a null result is returned
            // unchanged.
            Task task = Task.Run(async () => { deviceDetails = await DeviceHelper.EnableAsync(deviceId, deviceClass); });
            task.Wait();

            LoggerUtil.LogExit($"DeviceInfo={deviceDetails}");

            return deviceDetails;
        }

        /// <summary>
        /// Parse device enable response list
        /// </summary>
        /// <param name="deviceId">Device Id - USB- HWID</param>
        /// <param name="deviceClass">Device Class USB Or printer</param>
        /// <param name="deviceEnableInfo">Dictionary storing result for device node with node description and enable pass/fail value</param>
        /// <returns>result status</returns>
        public static int EnableDeviceResponseList(string deviceId, string deviceClass, out Dictionary<string, bool> deviceEnableInfo)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={deviceClass}");

            int resultStatus = (int)ResultCode.Failed;
            deviceEnableInfo = null;
            JObject deviceEnableResponse = EnableDevice(deviceId, deviceClass);

            // A response with no properties is treated as no answer and returns Failed with
            // deviceEnableInfo null.
            if (!deviceEnableResponse.HasValues)
                return resultStatus;

            resultStatus = deviceEnableResponse["resultStatus"].ToObject<int>();

            // Only Pass and UnknownFailure responses are parsed; any other code returns with
            // deviceEnableInfo still null.
            if (resultStatus == (int)ResultCode.Pass || resultStatus == (int)ResultCode.UnknownFailure)
            {
                var responses = deviceEnableResponse["resultStrings"].ToObject<JArray>();

                deviceEnableInfo = new Dictionary<string, bool>();
                foreach (var deviceInfo in responses.Children())
                {
                    // Splitting on every colon keeps only the text between the first and second
                    // colon as the result. For example, "USB Printer: Enabled" gives the key "USB
                    // Printer" with the value true.
                    var deviceInformation = deviceInfo.ToObject<string>().Split(':');

                    if (deviceInformation.Length > 1 && !string.IsNullOrEmpty(deviceInformation[1]))
                    {
                        string deviceName = deviceInformation[0].Trim();
                        string deviceResult = deviceInformation[1].Trim();

                        // The "fail" test runs first and both tests are case-sensitive; a line
                        // matching neither is skipped, and a repeated device name makes Add throw
                        // an ArgumentException.
                        if (deviceResult.Contains("fail"))
                        {
                            deviceEnableInfo.Add(deviceName, false);
                        }
                        else if (deviceResult.Contains("Enabled"))
                        {
                            deviceEnableInfo.Add(deviceName, true);
                        }
                    }
                }
            }

            LoggerUtil.LogExit($"resultStatus={resultStatus}");
            return resultStatus;
        }

        /// <summary>
        /// Ensure Printeer class device node is enabled
        /// </summary>
        /// <param name="diagnosticsData">diagnositcs data instance</param>
        /// <param name="devNodeCurrentStatus">current device node status</param>
        /// <returns>status</returns>
        public static bool EnsurePrinterDeviceNodeisEnabled(DiagnosticsData diagnosticsData, out DeviceStatus devNodeCurrentStatus)
        {
            devNodeCurrentStatus = DeviceStatus.NoProblem;
            PrintQueue printqueue = diagnosticsData.PrintQueueData;
            bool status = false;

            LoggerUtil.LogEntry($"QueueName={printqueue.QueueName}");

            // Empty hardware ids and ids containing "lptenum" in any letter case are skipped, so
            // the method returns false and reports NoProblem.
            if (!string.IsNullOrEmpty(printqueue.HardwareId) && !printqueue.HardwareId.ToLower().Contains("lptenum"))
            {
                LoggerUtil.LogInfo("Get Hardware Id " + printqueue.HardwareId);

                var result = GetDeviceStatusList(printqueue.HardwareId, "printer", out List<DeviceStatusInfo> printerClassDeviceStatus);
                if (result == (int) ResultCode.Failed)
                {
                    // A failed first query falls back to the timed retry, which only runs once per
                    // process because of IsDevNodeRetryDone.
                    result = RetryAndGetDeviceStatus(out printerClassDeviceStatus, printqueue.HardwareId);
                }
                

                if (result != (int)ResultCode.Failed)
                {
                    if (IsDeviceDisabled(printerClassDeviceStatus))
                    {
                        // The out value reports Disabled even if enabling then fails. The return
                        // value alone says whether enabling succeeded, so false means either
                        // nothing was disabled or the enable attempt failed.
                        devNodeCurrentStatus = DeviceStatus.Disabled;
                        status = EnableDeviceNode(printqueue.HardwareId, "printer");
                    }
                }
            }

            LoggerUtil.LogExit(' ');
            return status;
        }

        /// <summary>
        /// Ensure USB class device node is enabled
        /// </summary>
        /// <param name="diagnosticsData">diagnositcs data instance</param>
        /// <param name="devNodeCurrentStatus">current device node status</param>
        /// <returns>status</returns>
        public static bool EnsureUSBDeviceNodeisEnabled(DiagnosticsData diagnosticsData, out DeviceStatus devNodeCurrentStatus)
        {
            devNodeCurrentStatus = DeviceStatus.NoProblem;
            PrintQueue printqueue = diagnosticsData.PrintQueueData;
            bool status = false;

            LoggerUtil.LogEntry($"QueueName={printqueue.QueueName}");

            // Only queues whose creation-time port name starts with "usb" in any letter case are
            // checked; unlike the printer path, a failed status query here is not retried.
            if (printqueue.QueueCreationTimePortName.ToLower().StartsWith("usb"))
            {
                var deviceDiscoveryUtil = new DeviceDiscoveryUtil();
                var device = deviceDiscoveryUtil.DiscoverMatchingUsbDevice(diagnosticsData);

                if (device != null)
                {
                    // The VID/PID is wrapped in asterisks to form a wildcard pattern, and the same
                    // string is passed to the enable call.
                    var matchingDeviceValue = "*" + device.VidPidString + "*";

                    var result = GetDeviceStatusList(matchingDeviceValue, "usb", out List<DeviceStatusInfo> usbClassDeviceStatus);

                    if (result != (int) ResultCode.Failed)
                    {
                        if (IsDeviceDisabled(usbClassDeviceStatus))
                        {
                            devNodeCurrentStatus = DeviceStatus.Disabled;
                            status = EnableDeviceNode(matchingDeviceValue, "usb");
                        }
                    }
                }
            }

            LoggerUtil.LogExit($"status={status}");
            return status;
        }

        /// <summary>
        /// Get device status list. Retry for 45 secs max.
        /// </summary>
        /// <param name="printerClassDeviceStatus">device status list</param>
        /// <param name="deviceHWId">Device Id - HWID</param>
        /// <returns>result status</returns>
        public static int RetryAndGetDeviceStatus(out List<DeviceStatusInfo> printerClassDeviceStatus, string deviceHWId)
        {
            int elapsedTime = 0;
            int result = (int)ResultCode.Failed;
            printerClassDeviceStatus = null;
            LoggerUtil.LogEntry($"Get device status list. Init wait time. elapsedTime={elapsedTime}, IsDevNodeRetryDone={IsDevNodeRetryDone}");
            if (!IsDevNodeRetryDone)
            {
                // Each failed query waits 5 seconds. After the ninth failure elapsedTime reaches
                // 45000 and the loop stops, giving nine attempts and about 45 seconds of blocking.
                // Any non-Failed result exits early and leaves the flag false.
                while ((result = GetDeviceStatusList(deviceHWId, "printer", out printerClassDeviceStatus)) == (int)ResultCode.Failed)
                {
                    // Delay(...).Wait() blocks the calling thread for the whole interval.
                    Task.Delay(5000).Wait();
                    elapsedTime += 5000;

                    if (elapsedTime >= 45000)
                    {
                        IsDevNodeRetryDone = true;
                        break;
                    }
                }
            }

            LoggerUtil.LogExit($"Get device status list. Time Waited. elapsedTime={elapsedTime}, IsDevNodeRetryDone={IsDevNodeRetryDone}, result={result}");
            return result;
        }

        /// <summary>
        /// Check if device is disabled
        /// </summary>
        /// <param name="deviceList">device status list</param>
        /// <returns>true if disabled</returns>
        public static bool IsDeviceDisabled(List<DeviceStatusInfo> deviceList)
        {
            LoggerUtil.LogEntry(' ');
            bool isDeviceDisabled = false;
            if (deviceList == null)
            {
                return isDeviceDisabled;
            }

            // A single Disabled entry is enough to return true; an empty list returns false.
            if (deviceList.Any(x => x.status == DeviceStatus.Disabled))
            {
                isDeviceDisabled = true;
            }

            LoggerUtil.LogExit($"isDeviceDisabled={isDeviceDisabled}");
            return isDeviceDisabled;
        }

        /// <summary>
        /// Converts one Status line's raw node status and problem code into a DeviceStatus value. A
        /// "Phantom" status is decided without parsing any numbers.
        /// </summary>
        private static DeviceStatus GetStatusEnum(string statusCode, string problemCode)
        {
            LoggerUtil.LogEntry($"statusCode={statusCode}, problemCode={problemCode}");

            DeviceStatus status = DeviceStatus.NoProblem;

            if (statusCode.Contains("Phantom")) //DN_PHANTOM       
            {
                status = DeviceStatus.UninstallNeeded;
            }
            else
            {
                //DN_PRIVATE_PROBLEM 0x00008000
                //DN_HAS_PROBLEM     0x00000400

                ulong status_code = Convert.ToUInt64(statusCode.Trim());
                // Both strings are parsed as decimal numbers, so text that is not a plain number
                // makes Convert throw a FormatException.
                ulong problem_code = Convert.ToUInt64(problemCode.Trim());
                // The flag test runs before the problem test, so a node whose driver reports a
                // private problem is DriverProblem even when it also has a problem code; the
                // problem code is only read when bit 0x8000 is clear.
                if ((status_code & 0x8000) == 0x8000)
                {
                    status = DeviceStatus.DriverProblem;
                }
                else if ((status_code & 0x400) != 0)
                {
                    // The problem code is only consulted when bit 0x400 is set; if neither flag
                    // bit is set, the result stays NoProblem whatever the problem code is.
                    switch (problem_code)
                    {
                        case 1:
                        case 3:
                        case 10:
                        case 18:
                        case 19:
                        case 24:
                        case 28:
                        case 31:
                        case 39:
                        case 40:
                            // These problem codes are grouped as needing an uninstall; each listed
                            // code maps to exactly one status.
                            status = DeviceStatus.UninstallNeeded;
                            break;
                        case 14:
                        case 21:
                        case 38:
                        case 42:
                        case 44:
                        case 47:
                            status = DeviceStatus.RestartNeeded;
                            break;
                        case 22:
                            status = DeviceStatus.Disabled;
                            break;
                        case 32:
                            status = DeviceStatus.ServiceDisabled;
                            break;
                        default:
                            // Any problem code not listed, including 0, maps to Unknownfailure
                            // when the 0x400 flag is set.
                            status = DeviceStatus.Unknownfailure;
                            break;
                    }
                }
            }

            LoggerUtil.LogExit($"status={status}");
            return status;
        }


        private static bool EnableDeviceNode(string deviceId, string deviceClass)
        {
            LoggerUtil.LogEntry(' ');
            Dictionary<string, bool> deviceEnableInfo = null;
            bool enableStatus = false;
            // Only a Pass response counts: an UnknownFailure response is still parsed by
            // EnableDeviceResponseList but leaves this result false.
            if (EnableDeviceResponseList(deviceId, deviceClass, out deviceEnableInfo) == (int)ResultCode.Pass)
            {
                if (deviceEnableInfo != null)
                {
                    // One node reported as enabled is enough for success, even if other nodes in
                    // the same response failed.
                    if (deviceEnableInfo.Values.Count(x => x == true) > 0)
                    {
                        enableStatus = true;
                    }
                }
            }

            LoggerUtil.LogExit($"Device node enable status={enableStatus}");
            return enableStatus;
        }
    }
}
