/*
 * Turns each registry service fault value into an application error code through
 * ErrorParser.ServiceApplicationErrorCode, then pairs every code with a message template in
 * ErrorMessages. The codes are computed once, when the type is first used, and the table is built
 * from them. Several templates carry a {0} placeholder that expects one argument, such as a key
 * path.
 */
using Ixvevo.Bridge.Client.Error;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums
{
    public sealed class WindowsRegistryServiceErrors
    {
        public WindowsRegistryServiceErrors() { }

        /// <summary>
        /// Static initializers run in textual order, so these codes must stay above ErrorMessages.
        /// If they were moved below it, every code would still be 0 when the table is built, the
        /// second entry would add key 0 again, and type initialization would fail.
        /// </summary>
        public static int FunctionNotFoundError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.FunctionNotFoundError);
        public static int InternalError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.InternalError);
        public static int KeyPathNullError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.KeyPathNullError);
        public static int KeyPathNotFoundError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.KeyPathNotFoundError);
        public static int InvalidRootKeyError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.InvalidRootKeyError);
        public static int RegValueNameNullError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.RegValueNameNullError);
        public static int InvalidRequestedValueDataType = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.InvalidRequestedValueDataType);
        public static int WriteDataValueNullError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.WriteDataValueNullError);
        public static int KeyPathNotAllowedError = ErrorParser.ServiceApplicationErrorCode((int)WindowsRegistryServiceFaults.KeyPathNotAllowedError);
        /// <summary>
        /// Keys are copied when the table is built, so reassigning a non-readonly code field later
        /// leaves this table unchanged. Two faults mapping to one code would make this initializer
        /// throw a duplicate-key ArgumentException.
        /// </summary>
        public static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            {FunctionNotFoundError, "function is not supported"},
            {InternalError, "internal service error" },
            {KeyPathNullError, "unable to do operation with null key path"},
            {KeyPathNotFoundError, "unable to do operation key path {0} doesn't exist"},
            {InvalidRootKeyError, "unable to do operate path {0} with invalid root key path"},
            {RegValueNameNullError, "unable to do operation with null value name"},
            {InvalidRequestedValueDataType, "unable to do operation {0} is an invalid Registry Data Type"},
            {WriteDataValueNullError, "unable to do operation with null write data"},
            {KeyPathNotAllowedError, "unable to do operation {0} not allowed"}
        };
    }
}
