/*
 * Turns the outcomes of service calls into response objects that each carry a result code and, for
 * all but the print-queue-name response, a readable message, and defines plain records for print
 * queues, devices and device status. Each response constructor starts at an internal-error result,
 * so a response that is never updated still reports failure. Callers then fill it through
 * UpdateResponse overloads: an explicit result, a UAC prompt outcome, or an exception whose
 * HResult picks the result. An AggregateException is flattened and each inner exception is mapped
 * in turn, so the last one decides the final state. Every mapping is logged through LoggerUtil.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Ixvevo.PrintScanDoctor.Issues;
using Newtonsoft.Json;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// Response for registering a monitor. Result stays InternalError with an empty Message until
    /// one of the UpdateResponse overloads runs.
    /// </summary>
    public class PsdrRegisterMonitorResponse
    {
        public PsdrRegisterMonitorResult Result {get; set;}
        public string Message {get; set;}

        public PsdrRegisterMonitorResponse()
        {
            Result = PsdrRegisterMonitorResult.InternalError;
            Message = "";
        }
        /// <summary>
        /// Maps one exception to a result by comparing its HResult against known codes. Known
        /// access and RPC codes get fixed text, an existing task keeps the service's own message,
        /// and any other code gets CommonUtil.GetInternalErrorString. The exception is logged
        /// before mapping and the outcome after, so both appear in the log even when the result is
        /// InternalError.
        /// </summary>
        private void _UpdatePsdrRegisterMonitorResponse(Exception e)
        {
            LoggerUtil.LogException(e);
            if (HRException.E5_ACCESSDENIED == e.HResult)
            {
                this.Result = PsdrRegisterMonitorResult.AccessDenied;
                this.Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else if (e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                this.Result = PsdrRegisterMonitorResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else if (e.HResult == PsdrServiceErrors.TaskAlreadyExist)
            {
                this.Result = PsdrRegisterMonitorResult.AlreadyRegistered;
                this.Message = e.Message;
            }
            else if (e.HResult == PsdrServiceErrors.HpHsaSuccess)
            {
                this.Result = PsdrRegisterMonitorResult.Success;
                this.Message = "Success";
            }
            else
            {
                Result = PsdrRegisterMonitorResult.InternalError;
                Message = CommonUtil.GetInternalErrorString(e);
            }
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// For an AggregateException each flattened inner exception overwrites Result and Message,
        /// so only the last one survives and earlier ones are only logged. An aggregate with no
        /// inner exceptions changes nothing and leaves the previous state in place.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is System.AggregateException)
            {
                // Flatten unwraps nested aggregates first. For example, an aggregate holding
                // another aggregate with an access-denied error plus a task-already-exists error
                // becomes two entries processed in that order, leaving AlreadyRegistered as the
                // result.
                foreach (Exception ie in (ex as System.AggregateException).Flatten().InnerExceptions)
                {
                    _UpdatePsdrRegisterMonitorResponse(ie);
                }
            }
            else
            { 
                _UpdatePsdrRegisterMonitorResponse(ex);
            }
        }
        /// <summary>
        /// Sets the result directly without any HResult mapping. The message defaults to empty,
        /// which clears any earlier text.
        /// </summary>
        internal void UpdateResponse(PsdrRegisterMonitorResult result, string message = "")
        {         
            this.Result = result;
            this.Message = message;
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// Only Declined is told apart. Every other UacResponse value, whatever its meaning, maps
        /// to DesktopExtensionNotRunning.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                this.Result = PsdrRegisterMonitorResult.UserDeclinedUAC;
                this.Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                this.Result = PsdrRegisterMonitorResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacResponse = {uacResponse}, Result = {this.Result}, Message = [{this.Message}]");
        }
    }

    /// <summary>
    /// Response for unregistering a monitor. It follows the same mapping and overload pattern as
    /// the registration response, with a missing task treated as already unregistered.
    /// </summary>
    public class PsdrUnregisterMonitorResponse
    {
        public PsdrUnregisterMonitorResult Result { get; set; }
        public string Message { get; set; }

        public PsdrUnregisterMonitorResponse()
        {
            Result = PsdrUnregisterMonitorResult.InternalError;
            Message = "";
        }
        private void _UpdatePsdrUnregisterMonitorResponse(Exception e)
        {
            LoggerUtil.LogException(e);
            if (HRException.E5_ACCESSDENIED == e.HResult)
            {
                this.Result = PsdrUnregisterMonitorResult.AccessDenied;
                this.Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else if (e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                this.Result = PsdrUnregisterMonitorResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else if (e.HResult == PsdrServiceErrors.TaskDoesNotExist)
            {
                this.Result = PsdrUnregisterMonitorResult.AlreadyUnregistered;
                this.Message = e.Message;
            }
            else if (e.HResult == PsdrServiceErrors.HpHsaSuccess)
            {
                this.Result = PsdrUnregisterMonitorResult.Success;
                this.Message = "Success";
            }
            else
            {
                Result = PsdrUnregisterMonitorResult.InternalError;
                Message = CommonUtil.GetInternalErrorString(e);
            }
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// Last inner exception wins, as in the registration response, and an empty aggregate
        /// leaves the response unchanged.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is System.AggregateException)
            {
                foreach (Exception ie in (ex as System.AggregateException).Flatten().InnerExceptions)
                {
                    _UpdatePsdrUnregisterMonitorResponse(ie);
                }
            }
            else
            {
                _UpdatePsdrUnregisterMonitorResponse(ex);
            }
        }
        internal void UpdateResponse(PsdrUnregisterMonitorResult result, string message = "")
        {
            this.Result = result;
            this.Message = message;
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// Any UacResponse other than Declined is reported as DesktopExtensionNotRunning.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                this.Result = PsdrUnregisterMonitorResult.UserDeclinedUAC;
                this.Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                this.Result = PsdrUnregisterMonitorResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacResponse = {uacResponse}, Result = {this.Result}, Message = [{this.Message}]");
        }
    }
    /// <summary>
    /// Response for reading a task's properties. Result and Message are set by the UpdateResponse
    /// overloads, while TaskProperties is only written by callers.
    /// </summary>
    public class PsdrGetTaskPropertiesResponse
    {
        public PsdrGetTaskPropertiesResult Result { get; set; }
        public string Message { get; set; }
        public PSDrTaskProperties TaskProperties { get; set; }

        public PsdrGetTaskPropertiesResponse()
        {
            Result = PsdrGetTaskPropertiesResult.InternalError;
            Message = "";
            // Starts as an empty instance rather than null, so readers can touch TaskProperties
            // even on failure paths.
            TaskProperties = new PSDrTaskProperties();
        }
        /// <summary>
        /// This mapping has no branch for the service success code. An exception carrying that code
        /// falls through to InternalError here, unlike the register and unregister responses.
        /// </summary>
        private void _UpdatePsdrGetTaskPropertiesResponse(Exception e)
        {
            LoggerUtil.LogException(e);
            if (HRException.E5_ACCESSDENIED == e.HResult)
            {
                this.Result = PsdrGetTaskPropertiesResult.AccessDenied;
                this.Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else if (e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                this.Result = PsdrGetTaskPropertiesResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else if (e.HResult == PsdrServiceErrors.TaskDoesNotExist)
            {
                this.Result = PsdrGetTaskPropertiesResult.TaskDoesNotExist;
                this.Message = e.Message;
            }
            else
            {
                Result = PsdrGetTaskPropertiesResult.InternalError;
                Message = CommonUtil.GetInternalErrorString(e);
            }
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// Flattened inner exceptions are mapped in order and the last one determines Result and
        /// Message.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is System.AggregateException)
            {
                foreach (Exception ie in (ex as System.AggregateException).Flatten().InnerExceptions)
                {
                    _UpdatePsdrGetTaskPropertiesResponse(ie);
                }
            }
            else
            {
                _UpdatePsdrGetTaskPropertiesResponse(ex);
            }
        }
        /// <summary>
        /// Only Result and Message change. TaskProperties keeps whatever the caller stored or the
        /// empty default.
        /// </summary>
        internal void UpdateResponse(PsdrGetTaskPropertiesResult result, string message = "")
        {
            this.Result = result;
            this.Message = message;
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// Declined maps to UserDeclinedUAC, and every other value maps to
        /// DesktopExtensionNotRunning.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                this.Result = PsdrGetTaskPropertiesResult.UserDeclinedUAC;
                this.Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                this.Result = PsdrGetTaskPropertiesResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacResponse = {uacResponse}, Result = {this.Result}, Message = [{this.Message}]");
        }

    }

    /// <summary>
    /// Response for creating or updating a task. TaskName is set only by the explicit-result
    /// overload and is otherwise left null.
    /// </summary>
    public class PsdrCreateOrUpdateTaskResponse
    {
        public string TaskName { get; set; }
        public PsdrCreateOrUpdateTaskResult Result { get; set; }
        public string Message { get; set; }

        public PsdrCreateOrUpdateTaskResponse()
        {
            Result = PsdrCreateOrUpdateTaskResult.InternalError;
            Message = "";
        }
        /// <summary>
        /// Both a missing task and an existing task are mapped, because a create-or-update call can
        /// fail either way. Each of those keeps the exception's own message.
        /// </summary>
        private void _UpdatePsdrCreateOrUpdateTaskResponse(Exception e)
        {
            LoggerUtil.LogException(e);
            if (HRException.E5_ACCESSDENIED == e.HResult)
            {
                this.Result = PsdrCreateOrUpdateTaskResult.AccessDenied;
                this.Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else if (e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                this.Result = PsdrCreateOrUpdateTaskResult.PSDrServiceNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else if (e.HResult == PsdrServiceErrors.TaskDoesNotExist)
            {
                this.Result = PsdrCreateOrUpdateTaskResult.TaskDoesNotExist;
                this.Message = e.Message;
            }
            else if (e.HResult == PsdrServiceErrors.TaskAlreadyExist)
            {
                this.Result = PsdrCreateOrUpdateTaskResult.TaskAlreadyExists;
                this.Message = e.Message;
            }
            else
            {
                Result = PsdrCreateOrUpdateTaskResult.InternalError;
                Message = CommonUtil.GetInternalErrorString(e);
            }
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// The last flattened inner exception decides Result and Message, and TaskName is not
        /// touched on this path.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is System.AggregateException)
            {
                foreach (Exception ie in (ex as System.AggregateException).Flatten().InnerExceptions)
                {
                    _UpdatePsdrCreateOrUpdateTaskResponse(ie);
                }
            }
            else
            {
                _UpdatePsdrCreateOrUpdateTaskResponse(ex);
            }
        }
        /// <summary>
        /// The only overload that records the task name. It also logs the name, which the exception
        /// and UAC paths do not.
        /// </summary>
        internal void UpdateResponse(string taskName, PsdrCreateOrUpdateTaskResult result, string message = "")
        {
            this.TaskName = taskName;
            this.Result = result;
            this.Message = message;
            LoggerUtil.LogInfo($"TaskName = {this.TaskName}, Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// Any value other than Declined is reported as PSDrServiceNotRunning, matching the RPC
        /// branch of the exception mapping.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                this.Result = PsdrCreateOrUpdateTaskResult.UserDeclinedUAC;
                this.Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                this.Result = PsdrCreateOrUpdateTaskResult.PSDrServiceNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacResponse = {uacResponse}, Result = {this.Result}, Message = [{this.Message}]");
        }
    }

    /// <summary>
    /// Response for reading the connected wireless network's passphrase. PassPhrase starts empty
    /// and is replaced by the explicit overload or cleared on failure.
    /// </summary>
    public class PsdrGetWiFiPassphraseResponse
    {
        public PsdrGetWirelessPassphraseResult Result { get; set; }
        public string PassPhrase { get; set; }
        public string Message { get; set; }

        public PsdrGetWiFiPassphraseResponse()
        {
            Result = PsdrGetWirelessPassphraseResult.InternalError;
            PassPhrase = "";
            Message = "";
        }
        private void _UpdateGetWiFiPassphraseResponse(Exception e)
        {
            LoggerUtil.LogException(e);
            // Message is preset from the exception text and its HResult in hexadecimal; for
            // example, an HResult of -1 gives "FFFFFFFF". Only the access-denied and RPC branches
            // below replace this text.
            this.Message = "Exception: " + e.Message + " (" + e.HResult.ToString("X") + ").";
            // This chain has no final else. An unlisted HResult leaves Result at its previous
            // value, which is InternalError for a fresh response, while Message still shows the
            // exception.
            if (PsdrServiceErrors.WlanNotConnected == e.HResult)
            {
                Result = PsdrGetWirelessPassphraseResult.WirelessNetworkNotConnected;
            }
            else if (PsdrServiceErrors.WlanNoInterfaceFound == e.HResult)
            {
                Result = PsdrGetWirelessPassphraseResult.WirelessInterfaceNotFound;
            }
            else if (PsdrServiceErrors.WirelessProfileNoEncryption == e.HResult)
            {
                Result = PsdrGetWirelessPassphraseResult.WirelessNetworkNotEncrypted;
            }
            else if (HRException.E5_ACCESSDENIED == e.HResult)
            {
                this.Result = PsdrGetWirelessPassphraseResult.AccessDenied;
                this.Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else if (e.HResult == HRException.E1722_RPCSERVERUNAVAILABLE)
            {
                this.Result = PsdrGetWirelessPassphraseResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            // Every exception clears the passphrase to null, whereas the UAC overload sets it to
            // an empty string. Readers must handle both values as "no passphrase".
            this.PassPhrase = null;
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        internal void UpdateResponse(Exception ex)
        {
            if (ex is System.AggregateException)
            {
                // Each inner exception rewrites Message and nulls PassPhrase, so the final state
                // reflects only the last one.
                foreach (Exception ie in (ex as System.AggregateException).Flatten().InnerExceptions)
                {
                    _UpdateGetWiFiPassphraseResponse(ie);
                }
            }
            else
            {
                _UpdateGetWiFiPassphraseResponse(ex);
            }
        }
        /// <summary>
        /// The log line records Result and Message but not the passphrase value.
        /// </summary>
        internal void UpdateResponse(PsdrGetWirelessPassphraseResult result, string passphrase, string message = "")
        {
            this.Result = result;
            this.PassPhrase = passphrase;
            this.Message = message;
            LoggerUtil.LogInfo($"Result = {this.Result}, Message =  {this.Message}");
        }
        /// <summary>
        /// PassPhrase is cleared to an empty string before the result is chosen, so a passphrase
        /// from an earlier update never survives a UAC failure.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            this.PassPhrase = "";
            if (uacResponse == UacResponse.Declined)
            {
                this.Result = PsdrGetWirelessPassphraseResult.UserDeclinedUAC;
                this.Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                this.Result = PsdrGetWirelessPassphraseResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacResponse = {uacResponse}, Result = {this.Result}, Message = [{this.Message}]");
        }
    }

    /// <summary>
    /// Response for installing a device metadata package. It also carries TimeElapsed and telemetry
    /// driver data that callers fill in.
    /// </summary>
    public class PsdrInstallDXPResponse
    {
        public PsdrInstallDXPResult Result { get; set; }
        public string Message { get; set; }
        public String TimeElapsed { get; set; }

        internal Ixvevo.PrintScanDoctor.Issues.Shared.TelemetryDriverData TelemetryDriverData { get; set; }

        public PsdrInstallDXPResponse()
        {
            Result = PsdrInstallDXPResult.FailedInternalError;
            Message = "";
            TimeElapsed = "0_0";
            // Created up front, so the telemetry object is non-null even when the install fails
            // before any data is gathered.
            TelemetryDriverData = new Ixvevo.PrintScanDoctor.Issues.Shared.TelemetryDriverData();
        }

        /// <summary>
        /// Runs the exception mapping first for its Message and logging, then overwrites Result
        /// with the caller's value. Reversing the two steps would let the mapped result replace the
        /// caller's.
        /// </summary>
        internal void UpdateResponse(PsdrInstallDXPResult result, Exception ex)
        {
            UpdateResponse(ex);
            Result = result;
        }

        /// <summary>
        /// Flattened inner exceptions are mapped in order, and the last one sets the final Result
        /// and Message.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is System.AggregateException)
            {
                foreach (Exception ie in (ex as System.AggregateException).Flatten().InnerExceptions)
                {
                    _UpdateInstallDXPResponse(ie);
                }
            }
            else
            {
                _UpdateInstallDXPResponse(ex);
            }
        }

        /// <summary>
        /// LogEntry and LogExit bracket the mapping, and the exit line records the chosen Result
        /// and Message.
        /// </summary>
        private void _UpdateInstallDXPResponse(Exception e)
        {
            LoggerUtil.LogEntry();
            LoggerUtil.LogException(e);
            if (HRException.E1722_RPCSERVERUNAVAILABLE == e.HResult)
            {
                this.Result = PsdrInstallDXPResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            else if (HRException.E5_ACCESSDENIED == e.HResult)
            {
                this.Result = PsdrInstallDXPResult.AccessDenied;
                this.Message = "Access denied. Only HP signed apps are allowed to access PSDr NT Service and Extension.";
            }
            else if (PsdrServiceErrors.InvalidMetadataPackageStructure == e.HResult)
            {
                this.Result = PsdrInstallDXPResult.InvalidDeviceMetadataPackageStructure;
                this.Message =  "Provided source metadata package structure is invalid.";
            }
            else
            {
                this.Result = PsdrInstallDXPResult.FailedInternalError;
                this.Message = CommonUtil.GetInternalErrorString(e);
            }
            LoggerUtil.LogExit($"Result={Result}, Message={Message}");
        }

        /// <summary>
        /// Unlike most explicit overloads here, the message has no default and must be given.
        /// </summary>
        internal void UpdateResponse(PsdrInstallDXPResult result, string message)
        {
            this.Result = result;
            this.Message = message;
            LoggerUtil.LogInfo($"Result={Result}, Message={Message}");
        }

        /// <summary>
        /// Declined maps to UserDeclinedUAC, and all other values map to
        /// DesktopExtensionNotRunning.
        /// </summary>
        internal void UpdateResponse(UacResponse uacResponse)
        {
            if (uacResponse == UacResponse.Declined)
            {
                this.Result = PsdrInstallDXPResult.UserDeclinedUAC;
                this.Message = "Desktop extension is not running because user declined the UAC prompt";
            }
            else
            {
                this.Result = PsdrInstallDXPResult.DesktopExtensionNotRunning;
                this.Message = "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds";
            }
            LoggerUtil.LogInfo($"uacResponse = {uacResponse}, Result={Result}, Message={Message}");
        }
    }
    /// <summary>
    /// Response for looking up a print queue name. It has no Message property, so failures are
    /// visible only through Result and the log.
    /// </summary>
    public class PsdrRetrievePrintQueueNameResponse
    {
        public RetrievePrintQueueNameResult Result { get; set; }
        public String PrintQueueName { get; set; }
        public String TimeElapsed { get; set; }

        public PsdrRetrievePrintQueueNameResponse()
        {
            Result = RetrievePrintQueueNameResult.FailedInternalError;
            // Stays null unless a caller assigns it, because none of the UpdateResponse overloads
            // touch PrintQueueName.
            PrintQueueName = null;
            TimeElapsed = "0_0";
        }

        /// <summary>
        /// The last flattened inner exception decides Result, as in the other responses.
        /// </summary>
        internal void UpdateResponse(Exception ex)
        {
            if (ex is System.AggregateException)
            {
                foreach (Exception ie in (ex as System.AggregateException).Flatten().InnerExceptions)
                {
                    _UpdateRetrievePrintQueueNameResponse(ie);
                }
            }
            else
            {
                _UpdateRetrievePrintQueueNameResponse(ex);
            }
        }
        /// <summary>
        /// The message is written only to the log, since there is no property to hold it.
        /// </summary>
        internal void UpdateResponse(RetrievePrintQueueNameResult result, string message)
        {
            this.Result = result;
            LoggerUtil.LogInfo($"Result={Result}, Message={message}");
        }

        /// <summary>
        /// Only Result changes here, and the outcome is not logged after the exception itself. Any
        /// code other than RPC-unavailable or access-denied becomes FailedInternalError.
        /// </summary>
        private void _UpdateRetrievePrintQueueNameResponse(Exception e)
        {
            LoggerUtil.LogException(e);
            if (HRException.E1722_RPCSERVERUNAVAILABLE == e.HResult)
            {
                this.Result = RetrievePrintQueueNameResult.DesktopExtensionNotRunning;
            }

            else if (HRException.E5_ACCESSDENIED == e.HResult)
            {
                this.Result = RetrievePrintQueueNameResult.AccessDenied;
            }
            else
            {
                this.Result = RetrievePrintQueueNameResult.FailedInternalError;
            }
        }
    }

    /// <summary>
    /// Plain record describing a print queue and its driver, port and PnP data. Nothing here
    /// validates or links the fields.
    /// </summary>
    public class SystemPrintQueue
    {  
        public string Name { get; set; }
        public string DxpModelName { get; set; }
        public String DriverName { get; set; }
        public String PortName { get; set; }
        public String PortNamePnPData { get; set; }
        public String ContainerIDPnPData { get; set; }
        public bool IsDefault { get; set; }
        public bool IsShared { get; set; }
        public bool IsRoamQueue { get; set; }
        public string Manufacturer { get; set; }
        public String HardwareIDs { get; set; }
        public String CompatibleIDs { get; set; }
        public string DiagonoseAndFixSuccessInfo { get; set; }
    }
    /// <summary>
    /// Plain record for a device's identity and addresses. IpAddress, Ipv4Address and Ipv6Address
    /// are separate properties, and nothing here keeps them consistent.
    /// </summary>
    public class HPDevice
    {
        public HPDevice()
        {
        }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string IpAddress { get; set; }
        public string Ipv6Address { get; set; }
        public string Ipv4Address { get; set; }
        public string HostName { get; set; }
        public string UUId { get; set; }
        public UInt32 VendorId { get; set; }
        public UInt32 ProductId { get; set; }
        public DeviceConnection Connection{ get; set; }
    }
    /// <summary>
    /// Plain status record pairing a printer status with a severity. The priority is an
    /// unconstrained int, and no range or ordering is enforced here.
    /// </summary>
    public class HPDeviceStatus
    {
        public HPDeviceStatus()
        {

        }

        public PrinterStatus eStatus { get; set; }
        public StatusSeverity eSeverity { get; set; }
        public int priority { get; set; }
    }
}
