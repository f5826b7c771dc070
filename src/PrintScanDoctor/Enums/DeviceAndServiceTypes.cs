namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// How the library reaches a printer.
    /// </summary>
    public enum DeviceConnection
    {
        Network,
        Usb
    }

    /// <summary>
    /// How a discovered printer is connected.
    /// </summary>
    internal enum DeviceConnectionType
    {
        Network,
        Usb
    }

    /// <summary>
    /// Whether a printer speaks LEDM. The service returns these numbers, so the values are fixed.
    /// </summary>
    public enum DeviceLedmSupport
    {
        UnKnown = 0,
        LEDM = 1,
        NONLEDM = 2
    }

    /// <summary>
    /// Warranty status of a printer.
    /// </summary>
    public enum DeviceWarrantyStatus
    {
        Unknown,
        Active,
        Expired,
        Void,
        Revoked
    }

    /// <summary>
    /// Kind of printer reset. The names are matched with the printer's product action names.
    /// </summary>
    public enum ResetType
    {
        FactoryDefaults,
        Network,
        Memory
    }

    /// <summary>
    /// Kind of printer restart. The names are the printer's product action names.
    /// </summary>
    public enum RestartType
    {
        PowerCycle,
        DirtyPowerCycle
    }

    /// <summary>
    /// Printer status; the names are the LEDM status strings.
    /// </summary>
    public enum PrinterStatus
    {
        unknown,
        ready,
        inPowerSave,
        deviceInteraction,
        processing,
        shuttingDown,
        cancelJob,
        mediaDryTimeWait,
        closeDoorOrCover,
        trayEmptyOrOpen,
        trayEmpty,
        unexpectedTypeInTray,
        BBCMediaDuplexNotSupported,
        mediaTooShortToAutoDuplex,
        jamInPrinter,
        carriageJam,
        cartridgeFailure,
        outputBinFull,
        unexpectedSizeInTray,
        cartridgeInWrongOrder,
        cartridgeEmpty,
        inkTooLowToPrime,
        inkSystemFailed,
        insertOrCloseTray,
        badDuplexerConnection,
        outputBinClosed,
        nonHPSupplyDetected,
        sizeMismatchInTray,
        pickMotorStalled,
        initializing,
        mediaUpsideDown,
        massStorageFilesFound,
        inputTrayFailedToDisengage,
        inputTrayFailedToEngage,
        printFailure,
        calibrating,
        cartridgeAltered,
        cartridgeCounterfeit,
        cartridgeCounterfeitQuestion,
        cartridgeExpired,
        cartridgeMissing,
        cartridgeMissingOrJam,
        cartridgeRefilled,
        cartridgeVeryLow,
        cartridgeLow,
        connectingToWeb,
        copying,
        copyJobError,
        downloadingFromWeb,
        failedPrintHead,
        faxBusy,
        faxConnecting,
        faxDialing,
        faxProcessing,
        genuineHP,
        incompatibleConsumable,
        incompatiblePrintHead,
        incorrectCartridge,
        missingPrintHead,
        misprint,
        replaceCartridgeOut,
        singleCartridgeMode,
        unsupportedCartridge,
        upgrading,
        usedConsumable,
        scannerAdfDoorOpen,
        scannerAdfEmpty,
        scannerAdfJam,
        supplyForwardIncompatible,
        calibrationRequired,
        leftDoorOpen,
        antiTheftEnabledSupplyDetected,
        printerError,
        scannerError,
        defectiveMemory,
        insufficientMemory,
        memoryCardError,
        memoryCardPhotosNotFound,
        upgradeFailed,
        faxBlocking,
        faxSendError,
        faxT30CommError,
        faxErrorStorageFull,
        faxReceiveError,
        scannerAdfMispick,
        tonerSealInPlace,
        rearShippingMaterialInPlace,
        scanToDestinationNotSet,
        printerMispick,
        installFuser,
        replacePickRoller
    }

    /// <summary>
    /// Severity of a printer status alert.
    /// </summary>
    public enum StatusSeverity
    {
        unknown,
        Info,
        Warning,
        StrictWarning,
        Error
    }

    /// <summary>
    /// How the body of an HTTP response read over USB is delimited.
    /// </summary>
    internal enum HttpHeaderFlag
    {
        Unknown,
        ContentLength,
        Chunked,
        Location,
        CloseConnection
    }

    /// <summary>
    /// Wi-Fi network category.
    /// </summary>
    public enum PsdrWifiNetworkCategory
    {
        Unknown,
        Public,
        Private,
        DomainAuthenticated
    }

    /// <summary>
    /// Answer to the elevation prompt.
    /// </summary>
    internal enum UacResponse
    {
        NotAnswered,
        Declined
    }

    /// <summary>
    /// State of the service behind the RPC endpoint.
    /// </summary>
    internal enum PsdrServiceStatus
    {
        Unknown,
        RunningInElevatedMode
    }

    /// <summary>
    /// State of a scheduled task: the Windows TASK_STATE values, which the service returns.
    /// </summary>
    internal enum TaskState
    {
        UnKnown = 0,
        Disabled = 1,
        Queued = 2,
        Ready = 3,
        Running = 4
    }

    /// <summary>
    /// Times of a scheduled task.
    /// </summary>
    public class PSDrTaskProperties
    {
        public string LastRunTime { get; set; }
        public string RegisteredDateTime { get; set; }
    }
}
