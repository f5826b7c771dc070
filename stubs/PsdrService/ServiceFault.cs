// Stand-in for the elevated service behind the RPC endpoint: a failure the service answers with.
using System;

namespace PsdrService
{
    /// <summary>
    /// A command's failure: the error code (an application code of the service's error table) and
    /// the text that fills the table message's {0} slot.
    /// </summary>
    public class ServiceFault : Exception
    {
        public int Code { get; }

        public ServiceFault(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}
