/*
 * Runs a named diagnostic function with its parameters through PrintUtil and returns an XML result
 * string. Inputs are validated first. If a check fails, or if the PrintUtil call throws, the
 * reason is wrapped in a FAILED result with code 1 instead of being passed on as an exception.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class RunCommandHelper
    {
        /// <summary>
        /// Static and shared by all callers, so only one function runs through PrintUtil at a time.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Checks run in order and stop at the first failure: OS support, then a non-empty function
        /// name and parameters, then the elevation check. The response holds the message for the
        /// failed check and stays empty on success.
        /// </summary>
        internal static bool ValidateExecuteRunCommandFunctionInputs(string functionName, string parameters, out string response)
        {
            response = "";

            if(!PsdrServiceHelper.CanRunDiagnostics())
            {
                response = "Unable to execute function on this OS version. OS version should be RS5 or above";
                return false;
            }

            if (string.IsNullOrEmpty(functionName) || string.IsNullOrEmpty(parameters))
            {
                response = "Input parameters can not be empty or null.";
                return false;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response = "Failed to launch desktop extension in elevated mode [Error:" + PsdrServiceHelper.GetUACResponse().ToString() + "]";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the failure XML used for both validation and execution errors.
        /// </summary>
        internal static string GenerateFailureResponse(string errorMessage)
        {
            return "<result>" +
                "<return>FAILED</return>" +
                "<code>1</code>" +
                "<message>" + errorMessage + "</message></result>";
        }

        internal static string ExecuteRunCommandFunction(string functionName, string parameters)
        {
            LoggerUtil.LogEntry(' ');

            string response = "";            

            // Validation happens outside the lock, so rejected calls don't wait behind a running
            // function.
            if (!ValidateExecuteRunCommandFunctionInputs(functionName, parameters, out response))
            {
                return GenerateFailureResponse(response);
            }

            lock (lockObj)
            {
            try
                {
                    response = PrintUtil.ExecuteRunCommandFunction(functionName, parameters);
                }
                catch (Exception ex)
                {                    
                    // Turns the exception into a failure result built from CommonUtil's internal
                    // error text, then logs it.
                    response = GenerateFailureResponse(Ixvevo.PrintScanDoctor.Issues.Utils.CommonUtil.GetInternalErrorString(ex, "internalErrorDescription"));
                    LoggerUtil.LogException(ex);
                }
            }

            LoggerUtil.LogExit(' ');
            return response;
        }
    }
}
