/*
 * Turns the outcome of a call into a Result code and a readable Message, logging each change. Both
 * response classes start at InternalError with an empty message and are overwritten by an
 * UpdateResponse overload: a direct result, a UAC answer or an exception, and for the task class
 * also a task state. Exceptions are matched on HResult against known error codes, with
 * AggregateException flattened so each inner exception is mapped in turn. Two small holders carry
 * a device's instance ID with its status, and a print queue's counts, names, status and flags.
 */
using System;
using Ixvevo.PrintScanDoctor.Issues;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Newtonsoft.Json;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;

namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// Result and Message pair for the monitor-binaries deployment; until an UpdateResponse
    /// overload runs it reports InternalError with an empty message.
    /// </summary>
    public class PsdrDeployMonitorServiceResponse
    {
        public PsdrDeployMonitorBinariesResult Result { get; set; }
        public string Message { get; set; }

        public PsdrDeployMonitorServiceResponse()
        {
            // Starting at InternalError means a response that no update reached reports a failure
            // rather than a success.
            Result = PsdrDeployMonitorBinariesResult.InternalError;
            Message = "";
        }

        /// <summary>
        /// Stores both values exactly as given and logs them; no mapping is applied.
        /// </summary>
        internal void UpdateResponse(PsdrDeployMonitorBinariesResult result, string message)
        {
            Result = result;
            Message = message;
            Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogInfo(
                string.Format("Result={0}, Message={1}", Result, Message));
        }

        /// <summary>
        /// Logs the exception first, then maps it: an HResult equal to HRException.E5_ACCESSDENIED
        /// becomes AccessDenied with a fixed message, and anything else becomes InternalError with
        /// text from CommonUtil.GetInternalErrorString; the final pair is logged last.
        /// </summary>
        void _UpdatePsdrDeployMonitorBinariesResponse(Exception e)
        {
            Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogException(e);

            if (e.HResult == HRException.E5_ACCESSDENIED)
            {
                Result = PsdrDeployMonitorBinariesResult.AccessDenied;
                Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else
            {
                Result = PsdrDeployMonitorBinariesResult.InternalError;
                Message = CommonUtil.GetInternalErrorString(e, "internalErrorDescription");
            }

            Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogInfo(string.Format("Result = {0}, Message =  {1}", Result, Message));
        }

        /// <summary>
        /// Only Declined maps to UserDeclinedUAC; every other UacResponse value maps to
        /// DesktopExtensionNotRunning.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                Result = PsdrDeployMonitorBinariesResult.UserDeclinedUAC;
                Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {

                Result = PsdrDeployMonitorBinariesResult.DesktopExtensionNotRunning;
                Message =
                    "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo(string.Format("uacResponse = {0}, Result = {1}, Message = [{2}]", uacResponse, Result, Message));
        }

        /// <summary>
        /// Flatten unwraps nested aggregates, and each inner exception is mapped in order; since
        /// every mapping overwrites Result and Message, the last one decides the final values while
        /// all are logged. For example, inner exceptions [access denied, other] end as
        /// InternalError.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is AggregateException)
            {
                foreach (var innerEx in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    _UpdatePsdrDeployMonitorBinariesResponse(innerEx);
                }
            }
            else
            {
                _UpdatePsdrDeployMonitorBinariesResponse(ex);
            }
        }
    }

    /// <summary>
    /// Same Result and Message pattern for the task status request, with extra mapping from task
    /// states and task error codes.
    /// </summary>
    public class PsdrHPSATaskStatusResponse
    {
        public PsdrHPSATaskStatusResult Result { get; set; }
        public string Message { get; set; }

        public PsdrHPSATaskStatusResponse()
        {
            Result = PsdrHPSATaskStatusResult.InternalError;
            Message = "";
        }

        internal void UpdateResponse(PsdrHPSATaskStatusResult result, string message)
        {
            Result = result;
            Message = message;
            Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogInfo(
                string.Format("Result={0}, Message={1}", Result, Message));
        }

        /// <summary>
        /// Maps the five listed TaskState values one-to-one onto Task results and keeps the given
        /// message. Any other state leaves Result and Message unchanged, so a fresh object keeps
        /// InternalError and an empty message; the log line runs either way.
        /// </summary>
        internal void UpdateResponse(TaskState state, string message)
        {
            if (state == TaskState.UnKnown)
            {
                Result = PsdrHPSATaskStatusResult.TaskUnKnown;
                Message = message;
            }

            else if (state == TaskState.Disabled)
            {
                Result = PsdrHPSATaskStatusResult.TaskDisabled;
                Message = message;
            }

            else if (state == TaskState.Queued)
            {
                Result = PsdrHPSATaskStatusResult.TaskQueued;
                Message = message;
            }

            else if (state == TaskState.Ready)
            {
                Result = PsdrHPSATaskStatusResult.TaskReady;
                Message = message;
            }

            else if (state == TaskState.Running)
            {
                Result = PsdrHPSATaskStatusResult.TaskRunning;
                Message = message;
            }
            Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogInfo(
                string.Format("Result={0}, Message={1}", Result, Message));
        }

        /// <summary>
        /// Checks access denied first, then the three PsdrServiceErrors task codes, whose results
        /// carry the exception's own Message; an unmatched HResult falls back to InternalError.
        /// </summary>
        void _UpdatePsdrEnableorDisableHPSATaskResponse(Exception e)
        {
            Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogException(e);

            if (e.HResult == HRException.E5_ACCESSDENIED)
            {
                Result = PsdrHPSATaskStatusResult.AccessDenied;
                Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else if (e.HResult == Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums.PsdrServiceErrors.TaskAlreadyDisabled)
            {
                Result = PsdrHPSATaskStatusResult.TaskAlreadyDisabled;
                Message = e.Message;
            }
            else if (e.HResult == Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums.PsdrServiceErrors.TaskAlreadyEnabled)
            {
                Result = PsdrHPSATaskStatusResult.TaskAlreadyEnabled;
                Message = e.Message;
            }
            else if (e.HResult == Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums.PsdrServiceErrors.TaskDoesNotExist)
            {
                Result = PsdrHPSATaskStatusResult.TaskDoesNotExist;
                Message = e.Message;
            }
            else
            {
                Result = PsdrHPSATaskStatusResult.InternalError;
                Message = CommonUtil.GetInternalErrorString(e, "internalErrorDescription");
            }

            Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogInfo(string.Format("Result = {0}, Message =  {1}", Result, Message));
        }

        /// <summary>
        /// Only Declined gives UserDeclinedUAC; all other values give DesktopExtensionNotRunning.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                Result = PsdrHPSATaskStatusResult.UserDeclinedUAC;
                Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {

                Result = PsdrHPSATaskStatusResult.DesktopExtensionNotRunning;
                Message =
                    "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo(string.Format("uacResponse = {0}, Result = {1}, Message = [{2}]", uacResponse, Result, Message));
        }

        /// <summary>
        /// As with the deploy response, the mapping of the last flattened inner exception is what
        /// remains.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is AggregateException)
            {
                foreach (var innerEx in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    _UpdatePsdrEnableorDisableHPSATaskResponse(innerEx);
                }
            }
            else
            {
                _UpdatePsdrEnableorDisableHPSATaskResponse(ex);
            }
        }
    }

    /// <summary>
    /// Plain holder pairing a device instance ID with its DeviceStatus.
    /// </summary>
    internal class DeviceStatusInfo
    {
        public string instanceID;
        public DeviceStatus status;

        public DeviceStatusInfo(string instID, DeviceStatus devStatus)
        {
            instanceID = instID;
            status = devStatus;
        }
    }

    /// <summary>
    /// Mutable holder for one print queue's details; on a fresh instance every string is empty and
    /// every number zero, so nothing read from it is null.
    /// </summary>
    internal class PrintQueueInfo
    {
        /// <summary>
        /// Bits of the spooler's printer status (the Win32 PRINTER_STATUS_* values).
        /// </summary>
        internal enum PrintPrinterStatus
        {
            /// <summary>
            /// Several bits can be set at once; for example a status of 0x18 means paper jam (0x8)
            /// plus paper out (0x10), and a bit is tested with (status &amp; (int)flag) != 0.
            /// </summary>
            PRINTER_STATUS_PAUSED = 0x1,
            PRINTER_STATUS_ERROR = 0x2,
            PRINTER_STATUS_PENDING_DELETION = 0x4,
            PRINTER_STATUS_PAPER_JAM = 0x8,
            PRINTER_STATUS_PAPER_OUT = 0x10,
            PRINTER_STATUS_PAPER_PROBLEM = 0x40,
            PRINTER_STATUS_OUTPUT_BIN_FULL = 0x800,
            PRINTER_STATUS_NOT_AVAILABLE = 0x1000,
            PRINTER_STATUS_NO_TONER = 0x40000,
            PRINTER_STATUS_PAGE_PUNT = 0x80000,
            PRINTER_STATUS_USER_INTERVENTION = 0x100000,
            PRINTER_STATUS_OUT_OF_MEMORY = 0x200000,
            PRINTER_STATUS_DOOR_OPEN = 0x400000,
            PRINTER_STATUS_SERVER_UNKNOWN = 0x800000
        }

        internal Int32 jobsCount, status, attributes;
        internal string PrinterName, driverName, portName, roamQueuePortName, printerOfflineFixPortName;
        internal String diagonoseAndFixSuccessInfo;
        internal bool isRoamQueue;

        public PrintQueueInfo()
        {
            jobsCount = 0;
            status = 0;
            attributes = 0;

            PrinterName = "";
            driverName = "";
            portName = "";
            roamQueuePortName = "";
            printerOfflineFixPortName = "";

            isRoamQueue = false;
            diagonoseAndFixSuccessInfo = "";
        }
    }

}
