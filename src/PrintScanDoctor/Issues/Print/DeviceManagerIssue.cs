using Ixvevo.PrintScanDoctor.Common;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    /// <summary>
    /// DeviceManagerIssue class provides methods to diagnose and fix issues related to device manager.
    /// </summary>
    internal class DeviceManagerIssue : Issue
    {
        private DiagnosticsData diagnosticsData;

        /// <summary>
        /// Both lists stay null until Diagnose fills them, so Fix relies on Diagnose having run on
        /// this instance first; the printer list is filled only when a hardware Id was found, the
        /// USB list only for USB queues with a discovered device.
        /// </summary>
        private List<DeviceStatusInfo> printerClassDeviceStatus = null;
        private List<DeviceStatusInfo> usbClassDeviceStatus = null;

        // Hardware Id of print device
        private string deviceHWId = null;
        // Instance Id of USB print device
        private string usbInstanceId = null;

        /// <summary>
        /// Constructor for DeviceManagerIssue class.
        /// </summary>
        public DeviceManagerIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            // testID is an inherited field, so the base class reports results under the test this
            // instance was created for.
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        /// <summary>
        /// Diagnose method checks for the device status in the device manager and updates diagnose result accordingly.
        /// </summary>
        /// <returns>PsdrDiagnoseInfo object</returns>
        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();

            // The queue is read before the error check, but its members are used only after that
            // check has passed.
            PrintQueue currentPrintQueue = diagnosticsData.PrintQueueData;

            // Set default diagnose result
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);

            // Update ensure spooler is running diagnose result
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // Ignore diagnostics if there are data collection errors or roaming queue
            if (diagnosticsData.diagnosticDataException != null ||
                diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                // Returns NoProblemFound, or whatever the spooler check set, without querying any
                // devices.
                return diagnoseInfo;
            }

            // Any exception from the device queries marks the diagnosis as failed instead of
            // propagating, and findings recorded before the throw are kept.
            try
            {
                // Get hardware Id and device classes related to printer devices
                deviceHWId = CommonUtil.GetHardwareId(currentPrintQueue.QueueName);
                // Plain concatenation, so a null Id is logged as empty; a null or empty Id skips
                // the printer checks below but not the USB check.
                LoggerUtil.LogInfo("Get Hardware Id [" + deviceHWId + "]");

                // Ignore check for lpt enumerated devices
                if (!string.IsNullOrEmpty(deviceHWId) && deviceHWId.ToLower().Contains("lptenum"))
                {
                    // Queues on LPT-enumerated devices end as NoProblemFound at this point, even
                    // when the spooler check reported something, and the USB lookup is skipped.
                    SetDiagnoseResult(DiagnoseResult.NoProblemFound);
                    return diagnoseInfo;
                }

                // Check printer device status if a hardware Id is available
                if (!string.IsNullOrEmpty(deviceHWId))
                {
                    // Get printer device status from device manager
                    int status = DeviceUtil.GetDeviceStatusList(deviceHWId, "printer", out printerClassDeviceStatus);
                    // Interpolating the list logs its type name, not its items.
                    LoggerUtil.LogInfo($"Get device status list {printerClassDeviceStatus}, result" + status);
                    // FirstOrDefault on an empty list returns null, so the status read throws and
                    // is handled by the catch as a failed diagnosis.
                    if (printerClassDeviceStatus != null)
                    {
                        diagnosticsData.PrintSubSystem.devMgrPrinterNodeStatus = printerClassDeviceStatus?.FirstOrDefault().status.ToString();
                    }

                    // Retry and get device status in case of unknown result
                    // Usually this issue found when UpdateStatus api fails with configmg error
                    if (status == (int)ResultCode.Failed)
                    {
                        // A status of 2 is the unknown result; one retry replaces both the status
                        // and the list.
                        status = DeviceUtil.RetryAndGetDeviceStatus(out printerClassDeviceStatus, deviceHWId);
                    }

                    // Update device manager status in diagnostics information
                    if (status != (int)ResultCode.Failed)
                    {
                        // Findings are recorded only when the status is known; an unknown status
                        // leaves the result as it was.
                        UpdateDeviceManagerDiagnoseInformation(printerClassDeviceStatus);
                    }
                }

                // Get Instance Id by Vid Pid to refer USB port printers
                if (currentPrintQueue.QueueCreationTimePortName.ToUpper().StartsWith("USB"))
                {
                    DeviceDiscoveryUtil discoveryUtil = new DeviceDiscoveryUtil();
                    Device usbDevice = discoveryUtil.DiscoverMatchingUsbDevice(diagnosticsData);
                    if (usbDevice != null)
                    {
                        // The wildcards make the lookup match any instance Id that contains the
                        // VID/PID string.
                        usbInstanceId = "*" + usbDevice.VidPidString + "*";

                        // Get Device Status List for Device Usb port type
                        int status = DeviceUtil.GetDeviceStatusList(usbInstanceId, "usb", out usbClassDeviceStatus);
                        if (status != (int)ResultCode.Failed)
                        {
                            UpdateDeviceManagerDiagnoseInformation(usbClassDeviceStatus);
                            if (usbClassDeviceStatus != null)
                            {
                                // Overwrites the printer node status set above, so for USB queues
                                // the recorded value comes from the USB device.
                                diagnosticsData.PrintSubSystem.devMgrPrinterNodeStatus = usbClassDeviceStatus?.FirstOrDefault().status.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SetDiagnoseFailed(e);
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit();
            return diagnoseInfo;
        }

        /// <summary>
        /// Fix method enables the device and updates the fix result accordingly.
        /// </summary>
        /// <returns>PsdrFixInfo object</returns>
        public override PsdrFixInfo Fix()
        {
            // Relies on Diagnose having filled the device lists and Ids earlier; otherwise they
            // are null when passed to DeviceUtil.
            LoggerUtil.LogEntry();

            // Set default fix result
            SetFixResult(FixResult.Success);

            // Update ensure spooler is running fix result
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            try
            {
                // Enable device if it is disabled
                if (DeviceUtil.IsDeviceDisabled(printerClassDeviceStatus))
                {
                    // Enabling the printer class device first, then the USB node, reports each
                    // separately through DeviceManagerEnableDevice.
                    DeviceManagerEnableDevice(deviceHWId, "printer");
                }
                if (DeviceUtil.IsDeviceDisabled(usbClassDeviceStatus))
                {
                    DeviceManagerEnableDevice(usbInstanceId, "usb");
                }

                // Update device status after fix and update diagnostics information
                DeviceUtil.GetDeviceStatusList(deviceHWId, "printer", out printerClassDeviceStatus);
                // No list (no hardware Id, or no device returned) leaves the final status as it
                // is, as in Diagnose, rather than failing a fix whose enabling worked.
                if (printerClassDeviceStatus != null)
                {
                    diagnosticsData.finalPrintSubSystem.devMgrPrinterNodeStatus = printerClassDeviceStatus.FirstOrDefault().status.ToString();
                }
            }
            catch (Exception e)
            {
                SetFixFailed(e);
            }

            LoggerUtil.LogExit();
            return fixInfo;
        }

        /// <summary>
        /// DeviceManagerEnableDevice method enables the device and updates fix information accordingly.
        /// </summary>
        /// <param name="devId">Device Id</param>
        /// <param name="devClass">Device Class</param>
        private void DeviceManagerEnableDevice(string devId, string devClass)
        {
            // Each call adds a fix entry only for the disabled-device problem, so printer and USB
            // calls may add two entries.
            LoggerUtil.LogEntry($"devId={devId}, devClass={devClass}");
            Dictionary<string, bool> enableDeviceResponse = null;

            // Enable the device and get the response
            int result = DeviceUtil.EnableDeviceResponseList(devId, devClass, out enableDeviceResponse);

            // Update fix information based on the response
            if (result != (int)ResultCode.Failed && enableDeviceResponse != null)
            {
                // A response map with no entries records nothing, so no fix entry is added.
                int responseCount = enableDeviceResponse.Count;
                // Update fix information if fix fails
                if (enableDeviceResponse.Values.Count(x => x == false) > 0)
                {
                    // A single device that failed to enable marks the whole action as failed, even
                    // if others succeeded.
                    UpdateFixResultInfo(false, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
                }
                // Update fix information if devices were enabled
                else if ((result == (int)ResultCode.Pass || result == (int)ResultCode.UnknownFailure) && responseCount > 0)
                {
                    UpdateFixResultInfo(true, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
                }
            }
            else
            {
                // Status 2, or no response map, counts as a failed enable.
                UpdateFixResultInfo(false, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// UpdateDeviceManagerDiagnoseInformation method updates diagnose information based on the device status.
        /// </summary>
        /// <param name="deviceList">List of DeviceStatusInfo objects</param>
        private void UpdateDeviceManagerDiagnoseInformation(List<DeviceStatusInfo> deviceList)
        {
            // A null list records nothing; every device in the list adds its own finding, so
            // duplicates can appear.
            LoggerUtil.LogEntry();
            if (deviceList != null)
            {
                foreach (DeviceStatusInfo device in deviceList)
                {
                    // Update diagnose result based on device status
                    if (device.status == DeviceStatus.Disabled)
                    {
                        UpdateDiagnoseResultInfo(DetectedProblemId.DeviceInstanceIsDisabled);
                    }
                    else if (device.status == DeviceStatus.UninstallNeeded)
                    {
                        UpdateDiagnoseResultInfo(DetectedProblemId.DeviceSWUninstallNeeded);
                    }
                    else if (device.status == DeviceStatus.RestartNeeded)
                    {
                        UpdateDiagnoseResultInfo(DetectedProblemId.DeviceRestartNeeded);
                    }
                }
            }
            LoggerUtil.LogExit();
        }
    }
}
