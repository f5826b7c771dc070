using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Client.Utils
{
    /// <summary>
    /// Builds the exceptions of the Bridge client: the HResult is the error code, the message comes
    /// from the service's error-message table where the code is in it, and each one is logged.
    /// </summary>
    public class UtilHelper
    {
        private readonly EventSource logger;
        private readonly Dictionary<int, string> errorMessages;

        public UtilHelper(EventSource logger, Dictionary<int, string> errorMessages)
        {
            this.logger = logger;
            this.errorMessages = errorMessages;
        }

        /// <summary>
        /// A table message with a {0} slot takes the given message (the path, name or type the
        /// service named) in that slot.
        /// </summary>
        public Exception GenerateException(string methodName, string message, Exception innerException, int errorCode, EventLevel level)
        {
            string text = message;
            if (errorMessages != null && errorMessages.TryGetValue(errorCode, out string tableMessage))
            {
                text = string.Format(tableMessage, message);
            }
            logger.Write("BridgeError", new EventSourceOptions { Level = level }, new { MethodName = methodName, ErrorCode = errorCode, Message = text });
            Exception exception = new Exception($"{methodName}: {text}", innerException);
            exception.HResult = errorCode;
            return exception;
        }
    }
}
