using Ixvevo.Bridge.Client.Error;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums
{
    /// <summary>
    /// Maps each NT-service fault to an application error code and gives each code a message.
    /// </summary>
    public sealed class WindowsNTServiceErrors
    {
        public WindowsNTServiceErrors() { }

        public static int FunctionNotFoundError = ErrorParser.ServiceApplicationErrorCode((int)WindowsNTServiceFaults.FunctionNotFoundError);
        public static int InternalError = ErrorParser.ServiceApplicationErrorCode((int)WindowsNTServiceFaults.InternalError);
        public static int ServiceNotFoundError = ErrorParser.ServiceApplicationErrorCode((int)WindowsNTServiceFaults.ServiceNotFoundError);
        /// <summary>
        /// Built from the static codes above, so those fields must be set up before this one.
        /// </summary>
        public static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            {FunctionNotFoundError, "function is not supported"},
            {InternalError, "internal service error: {0}"},
            {ServiceNotFoundError, "service {0} doesn't exist"}
        };
    }
}
