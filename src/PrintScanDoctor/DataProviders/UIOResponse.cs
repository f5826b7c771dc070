namespace HPUIODataProvider
{
    /// <summary>
    /// Outcome of an IOServiceHelper call: a status, the same status as text in ResponseCode, and a
    /// message that names the LEDM page read or the reason it could not be read.
    /// </summary>
    public class UIOResponse
    {
        public enum ResponseStatus
        {
            SUCCESS,
            FAILURE
        }

        /// <summary>
        /// FAILURE until a call fills the response.
        /// </summary>
        public ResponseStatus Status { get; internal set; } = ResponseStatus.FAILURE;

        public string ResponseCode { get; internal set; }

        public string Message { get; internal set; }

        internal UIOResponse Update(ResponseStatus status, string message)
        {
            Status = status;
            ResponseCode = status.ToString();
            Message = message;
            return this;
        }
    }
}
