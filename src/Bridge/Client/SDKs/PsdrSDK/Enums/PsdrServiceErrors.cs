using Ixvevo.Bridge.Client.Error;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums
{
    /// <summary>
    /// Maps each fault of the print, device and HP services to an application error code (the
    /// HResult the callers compare) and gives each code a message; {0} takes what the service
    /// named (queue, port, task, address…).
    /// </summary>
    public sealed class PsdrServiceErrors
    {
        public PsdrServiceErrors() { }

        public static int FunctionNotFoundError = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.FunctionNotFoundError);
        public static int InternalError = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.InternalError);
        public static int InvalidPrinterName = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.InvalidPrinterName);
        public static int InvalidPortName = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.InvalidPortName);
        public static int InvalidDriverName = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.InvalidDriverName);
        public static int PrinterAlreadyExists = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.PrinterAlreadyExists);
        public static int InstallTimeoutError = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.InstallTimeoutError);
        public static int PrinterNotReachable = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.PrinterNotReachable);
        public static int WlanNoInterfaceFound = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.WlanNoInterfaceFound);
        public static int WlanNotConnected = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.WlanNotConnected);
        public static int WirelessProfileNoEncryption = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.WirelessProfileNoEncryption);
        public static int InvalidMetadataPackageStructure = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.InvalidMetadataPackageStructure);
        public static int TaskAlreadyExist = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.TaskAlreadyExist);
        public static int TaskDoesNotExist = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.TaskDoesNotExist);
        public static int TaskAlreadyEnabled = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.TaskAlreadyEnabled);
        public static int TaskAlreadyDisabled = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.TaskAlreadyDisabled);
        /// <summary>
        /// Not a failure: the service reports the step that completes the HPSA monitor's set-up or
        /// removal with this code, and the register/unregister responses count it as Success.
        /// </summary>
        public static int HpHsaSuccess = ErrorParser.ServiceApplicationErrorCode((int)PsdrServiceFaults.HpHsaSuccess);
        /// <summary>
        /// Built from the static codes above, so those fields must be set up before this one.
        /// </summary>
        public static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            {FunctionNotFoundError, "function is not supported"},
            {InternalError, "internal service error: {0}"},
            {InvalidPrinterName, "print queue {0} doesn't exist"},
            {InvalidPortName, "printer port {0} doesn't exist"},
            {InvalidDriverName, "printer driver {0} is not installed"},
            {PrinterAlreadyExists, "print queue {0} already exists"},
            {InstallTimeoutError, "no printer {0} was found before the discovery time-out"},
            {PrinterNotReachable, "printer {0} doesn't answer"},
            {WlanNoInterfaceFound, "no wireless interface found"},
            {WlanNotConnected, "wireless interface is not connected"},
            {WirelessProfileNoEncryption, "wireless profile {0} is not encrypted"},
            {InvalidMetadataPackageStructure, "{0} holds no device metadata package"},
            {TaskAlreadyExist, "task {0} already exists"},
            {TaskDoesNotExist, "task {0} doesn't exist"},
            {TaskAlreadyEnabled, "task {0} is already enabled"},
            {TaskAlreadyDisabled, "task {0} is already disabled"},
            {HpHsaSuccess, "{0} done"}
        };
    }
}
