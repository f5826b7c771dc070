namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// The diagnostics tests. Telemetry takes Enum.GetNames of this type as the list of tests a
    /// queue must complete, so it holds exactly the tests that exist.
    /// </summary>
    public enum TestId
    {
        PrintSpooler,
        PrintJobStuckInQueue,
        DeviceManager,
        PrintQueueErrors,
        DriverCheck,
        PrinterOffline,
        PortMismatch
    }

    /// <summary>
    /// Group of tests run by RunMultipleTests; Print stands for all print tests.
    /// </summary>
    public enum GroupTestId
    {
        Print
    }

    /// <summary>
    /// Whether a test only diagnoses or also fixes what it found.
    /// </summary>
    public enum RequestType
    {
        Diagnose,
        DiagnoseAndFix
    }

    /// <summary>
    /// Result of a diagnosis. The zero value NotStarted counts as "not a failure" in telemetry.
    /// </summary>
    public enum DiagnoseResult
    {
        NotStarted,
        NoProblemFound,
        ProblemFound,
        UserDeclinedUAC,
        DesktopExtensionNotRunning,
        InvalidPrintQueueName,
        AccessDenied,
        InternalError
    }

    /// <summary>
    /// Result of a fix.
    /// </summary>
    public enum FixResult
    {
        NotStarted,
        Success,
        Failed,
        FailedAutoFixNotSupported
    }

    /// <summary>
    /// Fix actions. NoAction is the zero value: default(FixActionId) means "no automatic fix".
    /// </summary>
    public enum FixActionId
    {
        NoAction = 0,
        StartSpoolerService,
        SetSpoolerServiceStartupTypeAuto,
        ClearAllPrintJobs,
        SetPrinterStatusOnline,
        UncheckUsePrinterOffline,
        SetPrinterStatusResume,
        CheckDeviceOnline,
        CreateTcpIpPort,
        FindExistingMatchingPrinterPort,
        AssignMatchingPrinterPort,
        AssignNewPrinterPort,
        DeviceEnable
    }

    /// <summary>
    /// Detected problems. Unknown is the zero value: default(DetectedProblemId) means "no problem
    /// matched".
    /// </summary>
    public enum DetectedProblemId
    {
        Unknown = 0,
        SpoolerNotRunning,
        SpoolerServiceStartupTypeNotAuto,
        JobsStuckInPrintQueue,
        UsePrinterOfflineChecked,
        PortMismatchDetected,
        PortIPAddressUnreachable,
        DeviceInstanceIsDisabled,
        PrinterConnectionProblem,
        PrinterStatePaused,
        PrinterStateError,
        PrinterStatePendingDeletion,
        PrinterStatePaperJam,
        PrinterStateOutOfPaper,
        PrinterStatePaperProblem,
        PrinterStateOffline,
        PrinterStateBusy,
        PrinterStateOutputBinFull,
        PrinterStateNotAvailable,
        PrinterStateNoToner,
        PrinterStatePagePunt,
        PrinterStateUserIntervention,
        PrinterStateOutOfMemory,
        PrinterStateDoorOpen,
        PrinterStateServerUnknown,
        PrinterStateServerOffline,
        PrinterStateNeedDriverUpdate,
        DeviceSWUninstallNeeded,
        DeviceRestartNeeded
    }

    /// <summary>
    /// Outcome of one attempted fix action.
    /// </summary>
    public enum FixActionStatus
    {
        SUCCESS,
        FAILURE
    }

    /// <summary>
    /// One detected problem of a diagnosis.
    /// </summary>
    public class DetectedProblemInfo
    {
        public DetectedProblemId ProblemId { get; set; }
        public string ProblemStr { get; set; }
    }

    /// <summary>
    /// One attempted fix action and its outcome.
    /// </summary>
    public class FixActionInfo
    {
        public DetectedProblemId ProblemId { get; set; }
        public FixActionId ActionId { get; set; }
        public string ActionStr { get; set; }
        public FixActionStatus Status { get; set; }
    }

    /// <summary>
    /// State of a device node. DEVSTATUS_NONE (checked by the issues) and NoProblem (set by
    /// DeviceUtil) are the same value; NoProblem is declared first so that it is the name printed.
    /// </summary>
    internal enum DeviceStatus
    {
        NoProblem = 0,
        DEVSTATUS_NONE = NoProblem,
        Disabled,
        UninstallNeeded,
        RestartNeeded,
        DriverProblem,
        ServiceDisabled,
        Unknownfailure
    }
}
