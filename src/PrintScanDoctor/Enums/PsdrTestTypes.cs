/*
 * Defines the request and response objects exchanged with the print and scan diagnostic service,
 * plus lookup tables that turn fix-action and problem ids into readable text. Each response starts
 * in a not-started or failed state and is filled in later through its SetDiagnoseFailed,
 * SetFixFailed or UpdateResponse methods. The methods that take an exception all work the same
 * way. An AggregateException is flattened, and each inner exception is mapped by HResult onto a
 * result value and a message. Because each mapping overwrites the last, the final inner exception
 * decides the outcome. PsdrTestResponse owns one diagnose info and one fix info, forwards its
 * failure calls to them, and supplies a service timeout for each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.PrintScanDoctor.Issues;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.PrintScanDoctor.Issues.Shared;

namespace Ixvevo.PrintScanDoctor.Enums
{
    #region old enums from PSDr SDK 4.5

    /// <summary>
    /// Static lookup tables from SDK action and problem ids to user-facing text. The class holds no
    /// state beyond these two read-only dictionaries.
    /// </summary>
    internal static class Messages
    {
        #region Enum to string mapping for action messages

        /// <summary>
        /// Maps each listed FixActionId to a short description of the fix. An id missing from this
        /// table has no entry, so an indexer lookup on it throws KeyNotFoundException, while
        /// TryGetValue or ContainsKey do not. The readonly modifier only fixes the reference; the
        /// dictionary contents can still be changed at run time.
        /// </summary>
        internal static readonly Dictionary<FixActionId, string> ActionMessages =
            new Dictionary<FixActionId, string>
            {
                [FixActionId.NoAction] = "No fix available",
                [FixActionId.StartSpoolerService] = "Start print spooler service",
                [FixActionId.SetSpoolerServiceStartupTypeAuto] = "Set print spooler service startup type to auto",
                [FixActionId.ClearAllPrintJobs] = "Clear all stuck jobs in the print queue",
                [FixActionId.SetPrinterStatusOnline] = "Set printer status to online",
                [FixActionId.UncheckUsePrinterOffline] = "Uncheck use printer offline",
                [FixActionId.SetPrinterStatusResume] = "Set printer state to resume",
                [FixActionId.CheckDeviceOnline] = "Check if the device is online and discoverable",
                [FixActionId.CreateTcpIpPort] = "Create TCP/IP port",
                [FixActionId.FindExistingMatchingPrinterPort] = "Look for matching printer port",
                [FixActionId.AssignMatchingPrinterPort] = "Assign matching port to print queue",
                [FixActionId.AssignNewPrinterPort] = "Assign newly created or existing TCP/IP printer port to print queue",
                [FixActionId.DeviceEnable] = "Enable the device"
            };
        #endregion

        #region Enum to string mapping for problem messages

        /// <summary>
        /// Works the same way for DetectedProblemId. PrinterStateOffline and
        /// PrinterStateServerOffline both map to "The printer is offline.", so the text alone
        /// cannot tell those two problems apart.
        /// </summary>
        internal static readonly Dictionary<DetectedProblemId, string> ProblemMessages =
            new Dictionary<DetectedProblemId, string>
            {
                [DetectedProblemId.Unknown] = "Unknown problem",
                [DetectedProblemId.SpoolerNotRunning] = "Print spooler service is not running",
                [DetectedProblemId.SpoolerServiceStartupTypeNotAuto] = "Print spooler service startup type is not auto",
                [DetectedProblemId.JobsStuckInPrintQueue] = "There are print jobs stuck in the queue",
                [DetectedProblemId.UsePrinterOfflineChecked] = "Use Printer offline option is checked",
                [DetectedProblemId.PortMismatchDetected] = "Found a printer port mismatch",
                [DetectedProblemId.PortIPAddressUnreachable] = "IP Address of the print queue port is not reachable",
                [DetectedProblemId.DeviceInstanceIsDisabled] = "Device is disabled in device manager",
                [DetectedProblemId.PrinterConnectionProblem] ="Printer is either powered off or not connected to the system through USB, ethernet or wifi",                
                [DetectedProblemId.PrinterStatePaused] = "The printer is paused.",
                [DetectedProblemId.PrinterStateError] = "The printer is in an error state.",
                [DetectedProblemId.PrinterStatePendingDeletion] = "The print queue is being deleted. No more print jobs can be submitted to this queue.",
                [DetectedProblemId.PrinterStatePaperJam] = "Paper is stuck in the printer.",
                [DetectedProblemId.PrinterStateOutOfPaper] = "The printer is out of paper.",
                [DetectedProblemId.PrinterStatePaperProblem] = "The printer has an unspecified paper problem.",
                [DetectedProblemId.PrinterStateOffline] = "The printer is offline.",
                [DetectedProblemId.PrinterStateBusy] = "Printer is in busy state",
                [DetectedProblemId.PrinterStateOutputBinFull] = "The printer's output bin is full.",
                [DetectedProblemId.PrinterStateNotAvailable] = "The printer is not available for printing.",
                [DetectedProblemId.PrinterStateNoToner] = "The printer is out of supplies or toner. ",
                [DetectedProblemId.PrinterStatePagePunt] = "The printer cannot print the current page.",
                [DetectedProblemId.PrinterStateUserIntervention] = "The printer has an error that requires the user to do something.",
                [DetectedProblemId.PrinterStateOutOfMemory] = "Printer is out of memory.",
                [DetectedProblemId.PrinterStateDoorOpen] = "Printer door is open.",
                [DetectedProblemId.PrinterStateServerUnknown] = "Print queue server unknown.",
                [DetectedProblemId.PrinterStateServerOffline] = "The printer is offline.",
                [DetectedProblemId.PrinterStateNeedDriverUpdate] = "Printer needs driver update."
            };
        #endregion
    }

    /// <summary>
    ///     Diagnose result (problems found and recommendations) in PrintScanDoctor SDK 4.5 version
    /// </summary>
    public class PsdrDiagnoseInfo
    {
        #region PsdrDiagnoseInfo public properties

        /// <summary>
        ///     Gets or sets diagnose result
        /// </summary>
        public DiagnoseResult Result { get; set; }

        /// <summary>
        ///     Gets or sets diagnose message
        /// </summary>
        public string Message { get; set ;}

        /// <summary>
        ///     A collection of detected problems
        /// </summary>
        public List<DetectedProblemInfo> DetectedProblemList { get; set; }

        #endregion

        #region PsdrDiagnoseInfo default constructor

        /// <summary>
        /// The constructor is internal, so only this assembly can create instances. A new instance
        /// starts as NotStarted with an empty message and a null (not empty) problem list, so
        /// readers must check for null before iterating.
        /// </summary>
        internal PsdrDiagnoseInfo()
        {
            Result = DiagnoseResult.NotStarted;
            Message = string.Empty;
            DetectedProblemList = null;
        }

        #endregion

        #region SetDiagnoseFailed methods
        /// <summary>
        ///     Updates diagnose failure result and message
        /// </summary>
        internal void SetDiagnoseFailed(DiagnoseResult result, string message)
        {
            LoggerUtil.LogEntry();
            Result = result;
            Message = message;
            // Every failure setter clears the problem list to null. A failed diagnosis therefore
            // never carries problems left over from an earlier run.
            DetectedProblemList = null;
            LoggerUtil.LogExit($"Result={result.ToString()}, Message={message}");
        }

        /// <summary>
        ///     Updates diagnose failure result in case of UAC failure or no response
        /// </summary>
        internal void SetDiagnoseFailed(UacResponse uacResponse)
        {
            LoggerUtil.LogEntry();
            // Only Declined counts as the user refusing the prompt. Every other UacResponse value,
            // including any added later to the enum, falls into the DesktopExtensionNotRunning
            // branch.
            if (uacResponse == UacResponse.Declined)
            {
                Result = DiagnoseResult.UserDeclinedUAC;
                Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                Result = DiagnoseResult.DesktopExtensionNotRunning;
                Message =
                    "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            DetectedProblemList = null;
            LoggerUtil.LogExit($"Result={Result.ToString()}, Message={Message}");
        }

        /// <summary>
        ///     Updates diagnose failure result and message based on exception received
        /// </summary>
        private void _SetDiagnoseFailed(Exception e)
        {
            LoggerUtil.LogEntry();            
            // The exception is logged before it is mapped. Its full details stay in the log even
            // when the stored message is a fixed sentence.
            LoggerUtil.LogException(e);
            // The HResult checks run in order and the first match wins. The service's
            // invalid-printer code is tested before the codes 1722 and 5, and anything
            // unmatched becomes InternalError with a generic error string.
            if (PsdrServiceErrors.InvalidPrinterName == e.HResult)
            {
                Result = DiagnoseResult.InvalidPrintQueueName;
                Message = "Invalid print queue name provided";
            }
            else if (e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                Result = DiagnoseResult.DesktopExtensionNotRunning;
                Message =
                    "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else if (e.HResult == HRException.E5_ACCESSDENIED)
            {
                Result = DiagnoseResult.AccessDenied;
                Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else
            {
                Result = DiagnoseResult.InternalError;
                Message = CommonUtil.GetInternalErrorString(e);
            }
            DetectedProblemList = null;
            LoggerUtil.LogExit($"Result={Result.ToString()}, Message={Message}");
        }

        /// <summary>
        ///     Wraps setting failure from the public function. Handles aggregation
        ///     exceptions and calls private function to set diagnose failure.
        /// </summary>
        internal void SetDiagnoseFailed(Exception ex)
        {
            // Each flattened inner exception is passed to the private setter in turn, and each
            // call overwrites Result and Message, so the last inner exception wins. For example,
            // an aggregate holding an access-denied error followed by an RPC-unavailable error
            // ends as DesktopExtensionNotRunning. Flatten unwraps nested aggregates, so an inner
            // AggregateException is never mapped itself. An aggregate with no inner exceptions
            // leaves every field unchanged.
            if (ex is AggregateException)
            {
                foreach (var e in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    _SetDiagnoseFailed(e);
                }
            }
            else
            {
                _SetDiagnoseFailed(ex);
            }
        }
        #endregion
    }

    /// <summary>
    ///     Fix result (attempted fixes and fix result) in PrintScanDoctor SDK 4.5 version
    /// </summary>
    public class PsdrFixInfo
    {
        #region PsdrFixInfo public properties

        /// <summary>
        ///     Gets or sets the final fix result
        /// </summary>
        public FixResult Result { get; set; }

        /// <summary>
        ///     Gets or sets fix result message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///     Gets or sets IP Address of the device
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        ///     A collection of attempted fix actions and results
        /// </summary>
        public List<FixActionInfo> AttemptedFixActionList { get; set; }

        #endregion

        #region PsdrFixInfo default constructor

        /// <summary>
        /// A new fix info starts as NotStarted, with an empty message, an empty IP address and a
        /// null action list.
        /// </summary>
        internal PsdrFixInfo()
        {
            Result = FixResult.NotStarted;
            Message = string.Empty;
            IPAddress = string.Empty;
            AttemptedFixActionList = null;
        }

        #endregion

        #region SetFixFailed methods
        /// <summary>
        /// Every exception maps to FixResult.Failed with the generic internal error string; unlike
        /// the diagnose path, no HResult is inspected. IPAddress is left as it was, so an address
        /// recorded before the failure survives it.
        /// </summary>
        internal void _SetFixFailed(Exception e)
        {            
            LoggerUtil.LogException(e);
            Result = FixResult.Failed;
            Message = CommonUtil.GetInternalErrorString(e);
            AttemptedFixActionList = null;
            LoggerUtil.LogExit($"Result = {Result}, Message={Message}");
        }

        internal void SetFixFailed(Exception ex)
        {
            // Uses the same flattening pattern as the diagnose path. After the loop, the message
            // belongs to the last inner exception.
            if (ex is AggregateException)
            {
                foreach (var e in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    _SetFixFailed(e);
                }
            }
            else
            {
                _SetFixFailed(ex);
            }
        }
        #endregion
    }

    /// <summary>
    ///     Wrapper for test id and print queue name
    /// </summary>
    public class PsdrTestRequest
    {
        public TestId Id { get; set; }
        public string PrintQueueName { get; set; }
        public string SerialNumber { get; set; }
        public RequestType Type { get; set; }
    }

    /// <summary>
    /// Both lists stay null until a caller assigns them, so consumers must treat null as "no
    /// devices" or "no model names".
    /// </summary>
    public class PsdrDeviceDetectionResponse
    {
        public List<HPDevice> DetectedDeviceList { get; set; }

        public List<string> PrinterModelNameList { get; set; }

        internal PsdrDeviceDetectionResponse()
        {
            DetectedDeviceList = null;
            PrinterModelNameList = null;
        }
    }

    public class PsdrDeviceMatchingSerialNumResponse
    {
        public HPDevice DetectedDevice { get; set; }

        public List<string> PrinterModelNameList { get; set; }

        /// <summary>
        /// DetectedDevice stays null until a device matching the serial number is assigned. A null
        /// device is the only sign here that no match was found.
        /// </summary>
        internal PsdrDeviceMatchingSerialNumResponse()
        {
            DetectedDevice = null;
            PrinterModelNameList = null;
        }
    }

    /// <summary>
    ///     Wrapper for group test id and print queue name
    /// </summary>
    public class PsdrGroupTestRequest
    {
        public GroupTestId Id { get; set; }
        public IList<TestId> IdList { get; set; }
        public string PrintQueueName { get; set; }
        public string SerialNumber { get; set; }
        public RequestType Type { get; set; }
    }    

    /// <summary>
    ///     PrintScanDoctor SDK test response for individual test
    /// </summary>
    public class PsdrTestResponse
    {
        public TestId Id { get; set; }
        public PsdrDiagnoseInfo DiagnoseInfo { get; set; }
        public PsdrFixInfo FixInfo { get; set; }
        public string TimeElapsed { get; set; }
        internal DiagnosticsData diagnosticsData { get; set; }

        #region NT Service Request Timeout Value time
        /// <summary>
        /// Holds per-test timeouts in milliseconds for requests to the service. 60000 is 60
        /// seconds, DeviceManager gets 120 seconds, and PrinterOffline and PortMismatch get 150
        /// seconds each. It is an instance field, so every response builds its own copy of the
        /// table.
        /// </summary>
        private readonly Dictionary<TestId, int> PsdrTestTimeOutMap = new Dictionary<TestId, int>
        {
            {TestId.PrintSpooler,60000 },
            {TestId.PrintJobStuckInQueue ,60000 },
            {TestId.DeviceManager , 120000},
            {TestId.PrintQueueErrors , 60000},
            {TestId.DriverCheck,60000 },
            {TestId.PrinterOffline, 150000 },
            {TestId.PortMismatch, 150000}
        };        
        #endregion

        #region constructor "PsdrTestResponse(TestId testId)" method 
        /// <summary>
        /// Creates fresh diagnose, fix and diagnostics objects, so none of them is null right after
        /// construction. Each test response gets its own state rather than a shared one.
        /// </summary>
        internal PsdrTestResponse(TestId testId)
        {
            this.Id = testId;
            DiagnoseInfo = new PsdrDiagnoseInfo();
            FixInfo = new PsdrFixInfo();
            // "0_0" is the starting elapsed-time string, the same one used by the other responses
            // in this file.
            TimeElapsed = "0_0";
            diagnosticsData = new DiagnosticsData();
        }
        #endregion

        #region methods
        /// <summary>
        /// These setters forward to the owned DiagnoseInfo or FixInfo. Only the UAC overload below
        /// also records an elapsed time; the others leave TimeElapsed as it was.
        /// </summary>
        internal void SetDiagnoseFailed(DiagnoseResult result, string message)
        {
            DiagnoseInfo.SetDiagnoseFailed(result, message);
        }        

        internal void SetDiagnoseFailed(UacResponse uacResponse, string timeElapsed)
        {
            DiagnoseInfo.SetDiagnoseFailed(uacResponse);
            this.TimeElapsed = timeElapsed;
        }

        internal void SetDiagnoseFailed(Exception e)
        {
            DiagnoseInfo.SetDiagnoseFailed(e);
        }

        internal void SetFixFailed(Exception e)
        {
            FixInfo.SetFixFailed(e);
        }

        /// <summary>
        /// Looks up the testId argument, not this response's own Id, so any test's timeout can be
        /// read from any response. For example, PrinterOffline returns 150000, and an id absent
        /// from the table, such as one added later, returns the default 60000.
        /// </summary>
        internal int GetPsdrTestTimeOutValueInMilliSeconds(TestId testId)
        {
            var TimeOutValueInMilliSeconds = 60000;
            if (PsdrTestTimeOutMap.ContainsKey(testId))
            {
                TimeOutValueInMilliSeconds = PsdrTestTimeOutMap[testId];
            }
            return TimeOutValueInMilliSeconds;
        }
        #endregion
    }
    /// <summary>
    ///     PrintScanDoctor install request for HP printer
    /// </summary>
    public class PsdrInstallRequest
    {

        #region public definition
        public string UUId { set; get; }
        public string IpAddress { set; get; }
        public uint DiscoveryTimeout { get; set; }

        /// <summary>
        /// Callers subscribe to UpdateDriverResponse to receive driver update results, and
        /// SendUpdateDriverResponse raises the event.
        /// </summary>
        public delegate void UpdateDriverEventHandler(PsdrUpdateDriverResponse response);
        public event UpdateDriverEventHandler UpdateDriverResponse;

        internal void SendUpdateDriverResponse(PsdrUpdateDriverResponse response)
        {
            // The response must not be null. The log line reads its Result, TimeElapsed and
            // Message before the event is raised, so a null response throws NullReferenceException
            // here.
            LoggerUtil.LogEntry($"Result:{ response.Result}, TimeElapsed:{ response.TimeElapsed}, Message:{ response.Message}");
            // The null-conditional invoke means that, with no subscribers, the response is only
            // logged and then dropped, without an exception.
            UpdateDriverResponse?.Invoke(response);
            LoggerUtil.LogExit();
        }
        #endregion

        #region constructor "PsdrInstallRequest()" method
        /// <summary>
        /// UUId and IpAddress start as empty strings rather than null. DiscoveryTimeout starts at
        /// 0, and this class does not define its unit.
        /// </summary>
        public PsdrInstallRequest()
        {
            UUId = string.Empty;
            IpAddress = string.Empty;
            DiscoveryTimeout = 0;
        }
        #endregion
    }

    /// <summary>
    /// Describes a driver package: its links, file names, version and queue names. The internal
    /// constants are compile-time key strings visible only inside this assembly, and every public
    /// string starts as an empty string rather than null.
    /// </summary>
    public class SmartDriverPackageInfo
    {
        internal const string DriverInfo = "DriverInfo";
        internal const string Type = "type";
        internal const string Version = "Version";
        internal const string Inf = "INF";
        internal const string Name = "Name";
        internal const string Queue = "QUEUE";
        internal const string Port = "PORT";
        internal const string Download = "Download";
        public string DriverPackageDownloadLink { get; set; }
        public string DriverPackageDownloadPath { get; set; }
        public string DriverInfFileName { get; set; }
        public string DXPPackageDownloadLink { get; set; }
        public string DriverVersion { get; set; }
        public string DriverName { get; set; }
        public string RQueueName { get; set; }
        public string RQueuePortName { get; set; }
        #region constructor
        public SmartDriverPackageInfo()
        {
            DriverPackageDownloadLink = "";
            DriverPackageDownloadPath = "";
            DriverInfFileName = "";
            DXPPackageDownloadLink = "";
            DriverVersion = "";
            DriverName = "";
            RQueueName = "";
            RQueuePortName = "";
        }
        #endregion

    }

    public class PsdrDownloadSmartDriverResponse
    {
        public bool Result { get; set; }
        public string Message { get; set; }
        public string TimeElapsed { get; set; }

        public SmartDriverPackageInfo PackageInfo { get; set; }

        /// <summary>
        /// A new response reports failure (Result false) with no package info, so one returned
        /// without any update reads as unsuccessful.
        /// </summary>
        public PsdrDownloadSmartDriverResponse()
        {
            Result = false;
            Message = "";
            TimeElapsed = "0_0";
            PackageInfo = null;
        }
        public void UpdateResponse(bool result, SmartDriverPackageInfo pkgInfo, string message = null)
        {
            Result = result;
            PackageInfo = pkgInfo;
            // Only a null message is replaced with "Success". Any other message is stored as
            // given, whatever the result flag.
            if(message == null)
            Message = "Success";
            else
                Message = message;
        }
        /// <summary>
        /// Reports failure, drops the package info and copies e.Message. Unlike the other responses
        /// here, it neither flattens an AggregateException nor inspects HResult, so an aggregate
        /// contributes its own message rather than those of its inner exceptions.
        /// </summary>
        public void UpdateResponse(Exception e)
        {
            Result = false;
            PackageInfo = null;
            Message = e.Message;
        }
    }
    /// <summary>
    ///     PrintScanDoctor install response for HP printer
    /// </summary>
    public class PsdrInstallPrinterResponse
    {
        public PsdrInstallResult Result { get; set; }

        internal TelemetryDriverData TelemetryDriverData { get; set; }
        public string Message { get; set; }
        public string TimeElapsed { get; set; }        
        public string PrintQueueName { get; set; }
        public PsdrWifiNetworkCategory NetworkCategory { get; set; }

        #region constructor "PsdrInstallPrinterResponse()" method
        /// <summary>
        /// Defaults to FailedInternalError, so a response that is never updated reports failure.
        /// TelemetryDriverData is created here, so it is never null after construction.
        /// </summary>
        public PsdrInstallPrinterResponse()
        {
            Result = PsdrInstallResult.FailedInternalError;
            Message = "";
            TimeElapsed = "0_0";
            PrintQueueName = string.Empty;
            NetworkCategory = PsdrWifiNetworkCategory.Unknown;
            TelemetryDriverData = new TelemetryDriverData();
        }
        #endregion

        /// <summary>
        /// Order matters. The exception is mapped first, which sets Message, and then Result is
        /// overwritten with the caller's value. If the order were reversed, the mapping would
        /// replace the given result. For example, an access-denied exception with a caller result
        /// of DeviceDiscoveryFailed ends with DeviceDiscoveryFailed and the access-denied message.
        /// </summary>
        internal void UpdateResponse(PsdrInstallResult result, Exception ex)
        {
            UpdateResponse(ex);
            Result = result;
        }
        internal void UpdateResponse(Exception ex)
        {
            // Uses the same flattening pattern as the other responses, so the last inner exception
            // decides Result and Message. PrintQueueName and NetworkCategory are never touched on
            // this path.
            if (ex is AggregateException)
            {
                foreach (var e in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    _UpdateInstallPrinterResponse(e);
                }
            }
            else
            {
                _UpdateInstallPrinterResponse(ex);
            }
        }
        private void _UpdateInstallPrinterResponse(Exception e)
        {
            LoggerUtil.LogEntry();
            LoggerUtil.LogException(e);
            // The checks run in order and the first match wins. The service's install-timeout code
            // maps to DeviceDiscoveryFailed before the RPC-unavailable and access-denied codes are
            // tried, and anything else becomes FailedInternalError with the generic error string.
            if (PsdrServiceErrors.InstallTimeoutError == e.HResult)
            {
                Result = PsdrInstallResult.DeviceDiscoveryFailed;
                Message = "WSD function discovery failed";
            }
            else if(e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                Result = PsdrInstallResult.DesktopExtensionNotRunning;
                Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else if(HRException.E5_ACCESSDENIED == e.HResult)
            {
                Result = PsdrInstallResult.AccessDenied;
                Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else
            {
                Result = PsdrInstallResult.FailedInternalError;
                Message = CommonUtil.GetInternalErrorString(e);
            }
            LoggerUtil.LogExit($"Result={Result}, Message={Message}");
        }
        /// <summary>
        /// Each UpdateResponse overload sets only its own fields and logs them. Fields it does not
        /// name, such as PrintQueueName here or Result in the network-category overload, keep their
        /// earlier values.
        /// </summary>
        internal void UpdateResponse(PsdrInstallResult result, string message)
        {
            Result = result;
            Message = message;
            LoggerUtil.LogInfo($"Result={Result}, Message={Message}");
        }
        internal void UpdateResponse(PsdrWifiNetworkCategory category)
        {
            NetworkCategory = category;
            LoggerUtil.LogInfo($"NetworkCategory={NetworkCategory}");
        }

        internal void UpdateResponse(PsdrInstallResult result, string message, string printQueueName)
        {
            Result = result;
            Message = message;
            PrintQueueName = printQueueName;
            LoggerUtil.LogInfo($"Result={Result}, Message={Message}, Name={PrintQueueName}");
        }

        /// <summary>
        /// Maps the UAC outcome the same way as the diagnose path: Declined becomes
        /// UserDeclinedUAC, and any other value becomes DesktopExtensionNotRunning. PrintQueueName
        /// and NetworkCategory are left as they were.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                Result = PsdrInstallResult.UserDeclinedUAC;
                Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                Result = PsdrInstallResult.DesktopExtensionNotRunning;
                Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacResponse = {uacResponse}, Result={Result}, Message={Message}");
        }
    }

    public class PsdrUpdateDriverResponse
    {
        public PsdrUpdateDriverResult Result { get; set; }
        public string Message { get; set; }
        public string TimeElapsed { get; set; }
        public PsdrWifiNetworkCategory NetworkCategory { get; set; }

        #region constructor "PsdrUpdateDriverResponse()" method
        /// <summary>
        /// Defaults to Failed, so only an explicit successful update turns this into Success.
        /// </summary>
        public PsdrUpdateDriverResponse()
        {
            Result = PsdrUpdateDriverResult.Failed;
            Message = "";
            TimeElapsed = "0_0";
            NetworkCategory = PsdrWifiNetworkCategory.Unknown;
        }
        #endregion

        internal void UpdateResponse(bool updateDriverStatus, long timeElapsed)
        {
            // Any false status produces the fixed "Update Driver Failed" text. No detail about the
            // cause is carried in the message.
            if (updateDriverStatus)
            {
                Result = PsdrUpdateDriverResult.Success;
                Message = "Success";
            }
            else
            {
                Result = PsdrUpdateDriverResult.Failed;
                Message = "Update Driver Failed";
            }
            // Integer division drops the remainder before formatting. For example, 2500 gives "2",
            // 999 gives "0" and 60000 gives "60".
            TimeElapsed = (timeElapsed / 1000).ToString();
        }
    }

    /// <summary>
    ///     PrintScanDoctor SDK network category response. Return type for get network category API
    /// </summary>
    public class PsdrGetNwCategoryResponse : PsdrNwCategoryResponse
    {
        /// <summary>
        ///     Network category determined by the SDK after parsing printer supported network
        ///     network category values.
        /// </summary>
        /// <remarks>Refer PsdrNetworkCategory class for the fields.</remarks>
        public PsdrWifiNetworkCategory Category { get; set; }

        /// <summary>
        /// The base constructor runs first, so a new instance already holds InternalError and
        /// "Internal Library Error" before Category is set to Unknown.
        /// </summary>
        public PsdrGetNwCategoryResponse()
        {
            Category = PsdrWifiNetworkCategory.Unknown;
        }

        /// <summary>
        ///     Sets network category and its result.
        /// </summary>
        internal void UpdateGetNwCategoryResponse(PsdrWifiNetworkCategory nwCategory,
            PsdrNetworkCategoryResult result, string message = "")
        {
            // Category is stored before the base setter runs, so it is recorded even when the
            // result is a failure. The default empty message lets the base fill in text from its
            // message map.
            Category = nwCategory;
            UpdateNwCategoryResponse(result, message);
        }
    }

    /// <summary>
    ///     PrintScanDoctor SDK network category response. Return type for set network category API
    /// </summary>
    public class PsdrSetNwCategoryResponse : PsdrNwCategoryResponse
    {
        #region constructor "PsdrSetNwCategoryResponse()" method
        /// <summary>
        /// The body is empty; all defaults come from the base constructor, so a new instance
        /// reports InternalError.
        /// </summary>
        public PsdrSetNwCategoryResponse()
        {

        }
        #endregion
    }

    /// <summary>
    ///     PrintScanDoctor SDK network category response. Return type for get/set network category APIs
    /// </summary>
    public class PsdrNwCategoryResponse
    {
        /// <summary>
        ///     The result of get/set network category operation.
        /// </summary>
        /// <remarks>Refer PsdrNetworkCategoryResult enum for possible values.</remarks>
        public PsdrNetworkCategoryResult Result { get; set; }

        /// <summary>
        ///     Message related to get/set network category result.
        /// </summary>
        public string Message { get; set; }

        #region constructor "PsdrNwCategoryResponse()" method
        /// <summary>
        /// Starts with InternalError and a fixed message, so an untouched get or set response
        /// reports failure rather than success.
        /// </summary>
        public PsdrNwCategoryResponse()
        {
            Result = PsdrNetworkCategoryResult.InternalError;
            Message = "Internal Library Error";
        }

        #endregion

        /// <summary>
        ///     Sets network category response based on provided parameters.
        /// </summary>
        internal void UpdateNwCategoryResponse(PsdrNetworkCategoryResult result, string message = "")
        {
            Result = result;
            Message = message;
            // IsNullOrEmpty covers both the default empty string and an explicit null. The text
            // then comes from Errors.NwCategoryMessageMap, or, when the result has no entry there,
            // from the enum name itself.
            if (string.IsNullOrEmpty(message))
            {
                Message = Errors.NwCategoryMessageMap.ContainsKey(result)
                    ? Errors.NwCategoryMessageMap[result]
                    : result.ToString();
            }
            LoggerUtil.LogInfo($"Result={Result}, Message={Message}");
        }

        private void _UpdateNwCategoryResponse(Exception e)
        {
            LoggerUtil.LogException(e);
            // Message starts as the raw exception text. Only the access-denied and RPC-unavailable
            // branches replace it, so the wireless-interface, not-connected and fallback cases
            // keep the exception's own message.
            Message = e.Message;
            // The HResult checks run in order and the first match wins. The two wireless-service
            // codes are tested before the access-denied and RPC-unavailable codes, and anything
            // unmatched becomes InternalError.
            if (PsdrServiceErrors.WlanNoInterfaceFound == e.HResult)
            {
                Result = PsdrNetworkCategoryResult.WirelessInterfaceNotFound;
            }
            else if (PsdrServiceErrors.WlanNotConnected == e.HResult)
            {
                Result = PsdrNetworkCategoryResult.WirelessNetworkNotConnected;
            }
            else if(HRException.E5_ACCESSDENIED == e.HResult)
            {
                Result = PsdrNetworkCategoryResult.AccessDenied;
                Message = "Access denied.";
            }
            else if(e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                Result = PsdrNetworkCategoryResult.DesktopExtensionNotRunning;
                Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else
            {
                Result = PsdrNetworkCategoryResult.InternalError;
            }
            LoggerUtil.LogInfo($"Result={Result}, Message={Message}");
        }

        internal void UpdateNwCategoryResponse(Exception ex)
        {
            // Uses the same flattening pattern as the other responses, so the last inner exception
            // decides both Result and Message. An aggregate with no inner exceptions keeps the
            // constructor's defaults or any earlier values.
            if (ex is AggregateException)
            {
                foreach (var e in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    _UpdateNwCategoryResponse(e);
                }
            }
            else
            {
                _UpdateNwCategoryResponse(ex);
            }
        }

        internal void UpdateNwCategoryResponse(UacResponse uacResponse)
        {
            // Only Declined maps to UserDeclinedUAC. Every other UacResponse value maps to
            // DesktopExtensionNotRunning with the same wording used by the diagnose and install
            // responses.
            if (uacResponse == UacResponse.Declined)
            {
                Result = PsdrNetworkCategoryResult.UserDeclinedUAC;
                Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                Result = PsdrNetworkCategoryResult.DesktopExtensionNotRunning;
                Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacDeclined = {uacResponse},, Result={Result}, Message={Message}");
        }

    }
    #endregion
}
