namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface is a UDP socket in the shape of the UWP DatagramSocket, with IPAddress for host names.
    /// </summary>
    public interface IDatagramSocket : IDisposable
    {
        /// <summary>
        /// Occurs when a datagram arrives.
        /// </summary>
        event DatagramSocketMessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Binds the socket to a local address and port.
        /// </summary>
        /// <param name="localHostName">The local address.</param>
        /// <param name="localServiceName">The local port as text; "0" lets the system choose.</param>
        Task BindEndpointAsync(IPAddress localHostName, string localServiceName);

        /// <summary>
        /// Joins a multicast group.
        /// </summary>
        /// <param name="host">The group address.</param>
        void JoinMulticastGroup(IPAddress host);

        /// <summary>
        /// Gets a writer whose writes are sent as datagrams to the remote address and port.
        /// </summary>
        /// <param name="remoteHostName">The remote address.</param>
        /// <param name="remoteServiceName">The remote port as text.</param>
        /// <returns>The writer.</returns>
        TextWriter GetOutputStream(IPAddress remoteHostName, string remoteServiceName);
    }
}
