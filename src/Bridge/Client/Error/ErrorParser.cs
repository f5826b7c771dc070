namespace Ixvevo.Bridge.Client.Error
{
    /// <summary>
    /// Turns a service's own fault number into the application error code that reaches a caller as
    /// an exception's HResult.
    /// </summary>
    public static class ErrorParser
    {
        /// <summary>
        /// Customer bit of an HRESULT: application codes never meet the system's codes (5, 1722).
        /// </summary>
        private const int ApplicationErrorBase = 0x20000000;

        public static int ServiceApplicationErrorCode(int serviceFaultCode)
        {
            return ApplicationErrorBase | serviceFaultCode;
        }
    }
}
