namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System.Net;

    /// <summary>
    /// This interface carries one received datagram.
    /// </summary>
    public interface IDatagramSocketMessageReceivedEventArgs
    {
        /// <summary>
        /// Gets the payload of the datagram.
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// Gets the address the datagram came from.
        /// </summary>
        IPAddress RemoteAddress { get; }
    }
}
