namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface abstracts the System.Net.Sockets.UdpClient members the datagram socket uses.
    /// </summary>
    public interface IUdpClient : IDisposable
    {
        /// <summary>
        /// Gets the underlying socket.
        /// </summary>
        Socket Client { get; }

        /// <summary>
        /// Joins a multicast group.
        /// </summary>
        /// <param name="multicastAddr">The group address.</param>
        void JoinMulticastGroup(IPAddress multicastAddr);

        /// <summary>
        /// Sends a datagram to the endpoint.
        /// </summary>
        /// <returns>The number of bytes sent.</returns>
        Task<int> SendAsync(byte[] datagram, int bytes, IPEndPoint endPoint);

        /// <summary>
        /// Waits for the next datagram.
        /// </summary>
        /// <returns>The datagram and its sender.</returns>
        Task<UdpReceiveResult> ReceiveAsync();
    }
}
