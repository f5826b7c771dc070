/*
 * Base for diagnosable issues: it keeps one diagnose result and one fix result per instance, and
 * Diagnose and Fix return them unchanged unless a subclass overrides them. The helpers come in
 * pairs. The diagnose side reads state and records problems. The fix side reports actions for the
 * same conditions. EnsureDeviceNodeisEnabled saves device-node state in fields that
 * UpdateDeviceNodeEnabledResult later reads, so it must run first on the same instance. Every
 * recorded entry is added to a list that is created on first use, and each entry is logged.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using System;
using System.Collections.Generic;

namespace Ixvevo.PrintScanDoctor.Issues
{
    /// <summary>
    /// This is the  base class which issues must extend.
    /// Defines the standard methods shared by all issues.
    ///
    /// </summary>

    //--------------------------------------------------------------------------------------------------------------------
    internal abstract class Issue
    {
        /// <summary>
        /// Created once in the constructor, so every update made during a run accumulates in the
        /// object that Diagnose returns.
        /// </summary>
        protected PsdrDiagnoseInfo diagnoseInfo;
        protected PsdrFixInfo fixInfo;
        /// <summary>
        /// Set by EnsureDeviceNodeisEnabled and read by UpdateDeviceNodeEnabledResult. If the first
        /// is never called, they keep their default values.
        /// </summary>
        protected DeviceStatus printerDevNodeState;
        protected DeviceStatus usbDevNodeState;
        protected bool isPrinterDevNodeEnabled;
        protected bool isUsbDevNodeEnabled;
        public TestId testID { get; set; }
        protected Issue()
        {
            diagnoseInfo = new PsdrDiagnoseInfo();
            fixInfo = new PsdrFixInfo();
        }
        public virtual PsdrDiagnoseInfo Diagnose()
        {
            return diagnoseInfo;
        }
        public virtual PsdrFixInfo Fix()
        {
            return fixInfo;
        }
        //--------------------------------------------------------------------------------------------------------------------
        protected virtual void UpdateEnsureSpoolerRunningDiagnoseResult(DiagnosticsData diagnosticsData)
        {
            // If an exception occurred while collecting data, the diagnosis is marked failed and
            // the spooler check is skipped.
            if (diagnosticsData.diagnosticDataException != null)
            {
                SetDiagnoseFailed(diagnosticsData.diagnosticDataException);
                return;
            }

            // A null or empty state is treated as unread and reports nothing. The comparison is
            // case-sensitive, so both "Stopped" and "running" record SpoolerNotRunning.
            if (!string.IsNullOrEmpty(diagnosticsData.PrintSubSystem.spoolerState) &&
                !diagnosticsData.PrintSubSystem.spoolerState.Equals("Running"))
            {
                UpdateDiagnoseResultInfo(DetectedProblemId.SpoolerNotRunning);
            }
        }
        protected virtual void UpdateEnsureSpoolerRunningFixResult(DiagnosticsData diagnosticsData)
        {
            // The service is queried again at fix time. The attempted start counts as successful
            // only when this status equals ServiceUtil.ServiceRunning.
            ulong spoolerServiceState = ServiceUtil.GetServiceStatus("Spooler");
            diagnosticsData.finalPrintSubSystem.spoolerState = WinServiceState.GetServiceStateName(spoolerServiceState);
            // The pre-fix state in PrintSubSystem decides whether a fix was attempted, not the
            // refreshed finalPrintSubSystem value, so a spooler that was already running, or whose
            // state was not read, adds no entry, as in the diagnose step.
            if (!string.IsNullOrEmpty(diagnosticsData.PrintSubSystem.spoolerState) &&
                !diagnosticsData.PrintSubSystem.spoolerState.Equals("Running"))
            {
                UpdateFixResultInfo((ServiceUtil.ServiceRunning == spoolerServiceState), DetectedProblemId.SpoolerNotRunning, FixActionId.StartSpoolerService);
            }
        }
        protected virtual void EnsureDeviceNodeisEnabled(DiagnosticsData diagnosticsData)
        {
            // Roaming queues skip both device checks and leave the device-node fields untouched.
            if (diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                // should not do device node check for print roaming queue
                return;
            }
            isPrinterDevNodeEnabled = DeviceUtil.EnsurePrinterDeviceNodeisEnabled(diagnosticsData, out printerDevNodeState);
            // Any state other than DEVSTATUS_NONE is reported. The printer and USB checks add the
            // same problem id, so the list can hold DeviceInstanceIsDisabled twice.
            if (DeviceStatus.DEVSTATUS_NONE != printerDevNodeState)
            {
                UpdateDiagnoseResultInfo(DetectedProblemId.DeviceInstanceIsDisabled);
            }

            // The USB node is checked only for ports whose name begins with "usb" in any letter
            // case, such as "USB001". The port name must not be null.
            if (diagnosticsData.PrintQueueData.QueueCreationTimePortName.ToLower().StartsWith("usb"))
            {
                isUsbDevNodeEnabled = DeviceUtil.EnsureUSBDeviceNodeisEnabled(diagnosticsData, out usbDevNodeState);
                if (DeviceStatus.DEVSTATUS_NONE != usbDevNodeState)
                {
                    UpdateDiagnoseResultInfo(DetectedProblemId.DeviceInstanceIsDisabled);
                }
            }
        }
        protected virtual void UpdateDeviceNodeEnabledResult(DiagnosticsData diagnosticsData)
        {
            if (diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                // should not do device node check for print roaming queue
                return;
            }
            // These conditions mirror the diagnose step, so each recorded problem gets one
            // matching fix entry. Its status is the boolean saved during diagnosis.
            if (DeviceStatus.DEVSTATUS_NONE != printerDevNodeState)
            {
                UpdateFixResultInfo(isPrinterDevNodeEnabled, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
            }

            if (diagnosticsData.PrintQueueData.QueueCreationTimePortName.ToLower().StartsWith("usb") &&
                DeviceStatus.DEVSTATUS_NONE != usbDevNodeState)
            {
                UpdateFixResultInfo(isUsbDevNodeEnabled, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
            }
        }

        public void SetDiagnoseFailed( Exception ae )
        {
            diagnoseInfo.SetDiagnoseFailed(ae );
        }
        public void SetFixFailed( Exception ae)
        {
            fixInfo.SetFixFailed(ae);
        }
        public void SetDiagnoseResult(DiagnoseResult result)
        {
            diagnoseInfo.Result = result;
        }
        public void SetFixResult(FixResult result)
        {
            fixInfo.Result = result;
        }
        /// <summary>
        /// This overload only stores the address and adds no entry to the action list.
        /// </summary>
        public void UpdateFixResultInfo(string ipAddress)
        {
            fixInfo.IPAddress = ipAddress;
        }
        /// <summary>
        /// Appends one entry per call, so repeated calls for the same problem produce duplicate
        /// entries. A null actionStr takes the default text for actionId, while an empty string is
        /// kept as given.
        /// </summary>
        public void UpdateFixResultInfo(bool status, DetectedProblemId problemId, FixActionId actionId, string actionStr = null)
        {
            fixInfo.AttemptedFixActionList = fixInfo.AttemptedFixActionList ?? new List<FixActionInfo>();
            var fixInfoItem = new FixActionInfo
            {
                ProblemId = problemId,
                ActionId = actionId,
                ActionStr = actionStr == null ? Messages.ActionMessages[actionId] : actionStr,
                Status = status ? FixActionStatus.SUCCESS : FixActionStatus.FAILURE
            };
            fixInfo.AttemptedFixActionList.Add(fixInfoItem);
            LoggerUtil.LogInfo("Added FixAction to AttemptedFixActionList.....");
            LoggerUtil.LogInfo("===> ActionId  = [" + fixInfoItem.ActionId + "]");
            LoggerUtil.LogInfo("===> ActionStr = [" + fixInfoItem.ActionStr + "]");
            LoggerUtil.LogInfo(String.Format("===> Result    = [{0}]", fixInfoItem.Status));
        }
        /// <summary>
        /// Any recorded problem sets the result to ProblemFound, and nothing in this class resets
        /// it. A null problemStr falls back to the stored message for problemId.
        /// </summary>
        public void UpdateDiagnoseResultInfo(DetectedProblemId problemId, string problemStr = null)
        {
            diagnoseInfo.Result = DiagnoseResult.ProblemFound;
            diagnoseInfo.DetectedProblemList = diagnoseInfo.DetectedProblemList ?? new List<DetectedProblemInfo>();
            var diagnoseInfoItem = new DetectedProblemInfo
            {
                ProblemId = problemId,
                ProblemStr = problemStr == null ? Messages.ProblemMessages[problemId] : problemStr
            };
            SetDiagnoseResult(DiagnoseResult.ProblemFound);
            diagnoseInfo.DetectedProblemList.Add(diagnoseInfoItem);
            LoggerUtil.LogInfo("Added problemInfo to DetectedProblemList.....");
            LoggerUtil.LogInfo("===> ProblemId  = [" + problemId + "]");
            LoggerUtil.LogInfo("===> ProblemStr = [" + diagnoseInfoItem.ProblemStr + "]");
        }
    }
}
