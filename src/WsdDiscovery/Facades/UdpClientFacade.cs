/*
 * Wraps System.Net.Sockets.UdpClient behind IUdpClient so that code using UDP can be given a
 * substitute. Every member forwards directly to the one UdpClient made in the constructor. The
 * constructor sets up address sharing so that more than one socket can bind the same local port.
 * The class is excluded from coverage.
 */
using Ixvevo.WsdDiscovery.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace IXVEVO.WsdDiscovery.Facades
{
    [ExcludeFromCodeCoverage]
    public class UdpClientFacade : IUdpClient, IDisposable
    {
        #region Private Variables

        private readonly UdpClient _backingField;
        private bool _disposed = false;

        #endregion

        #region Ctor

        /// <summary>
        /// UdpClient() creates an unbound IPv4 socket. Address reuse must be turned on before any
        /// Bind call, which is why it is done here and before the socket is handed out.
        /// </summary>
        public UdpClientFacade()
        {
            _backingField = new UdpClient();
            if (_backingField == null)
            {
                throw new MissingMemberException(nameof(_backingField));
            }
            _backingField.ExclusiveAddressUse = false;
            // SO_REUSEADDR lets this socket bind a port that another socket already uses. This
            // matters when several listeners share a multicast port.
            _backingField.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _backingField.Client.ExclusiveAddressUse = false;
        }

        #endregion

        #region Properties

        public Socket Client
        {
            get { return _backingField.Client; }
            // Replaces the underlying socket. Options set in the constructor apply only to the
            // socket that was replaced.
            set { _backingField.Client = value; }
        }

        public int Available
        {
            // Returns the number of bytes already received and waiting to be read.
            get { return _backingField.Available; }
        }

        public Int16 Ttl
        {
            get { return _backingField.Ttl; }
            // The IP time-to-live for outgoing unicast datagrams.
            set { _backingField.Ttl = value; }
        }

        public bool DontFragment
        {
            get { return _backingField.DontFragment; }
            set { _backingField.DontFragment = value; }
        }

        public bool MulticastLoopback
        {
            get { return _backingField.MulticastLoopback; }
            // When true, this host also receives multicast datagrams that it sends itself.
            set { _backingField.MulticastLoopback = value; }
        }

        public bool EnableBroadcast
        {
            get { return _backingField.EnableBroadcast; }
            set { _backingField.EnableBroadcast = value; }
        }

        public bool ExclusiveAddressUse
        {
            get { return _backingField.ExclusiveAddressUse; }
            set { _backingField.ExclusiveAddressUse = value; }
        }
        #endregion

        #region Methods

        public void AllowNatTraversal(bool allowed)
        {
            // Only affects IPv6 sockets: it allows or disallows NAT traversal.
            _backingField.AllowNatTraversal(allowed);
        }

        public void Close()
        {
            // Closes the underlying socket. Pending receives then fail.
            _backingField.Close();
        }

        public void Connect(string hostname, int port)
        {
            // Sets a default remote endpoint and filters incoming datagrams to that host. The
            // overloads that take no endpoint rely on this.
            _backingField.Connect(hostname, port);
        }

        public void Connect(IPAddress addr, int port)
        {
            _backingField.Connect(addr, port);
        }

        public void Connect(IPEndPoint endPoint)
        {
            _backingField.Connect(endPoint);
        }

        public int Send(byte[] dgram, int bytes, IPEndPoint endPoint)
        {
            // Returns the number of bytes sent. A datagram is sent whole or not at all.
            return _backingField.Send(dgram, bytes, endPoint);
        }

        public int Send(byte[] dgram, int bytes, string hostname, int port)
        {
            return _backingField.Send(dgram, bytes, hostname, port);
        }

        /// <summary>
        /// Needs a prior Connect, because no destination is given.
        /// </summary>
        public int Send(byte[] dgram, int bytes)
        {
            return _backingField.Send(dgram, bytes);
        }

        public IAsyncResult BeginSend(byte[] datagram, int bytes, IPEndPoint endPoint, AsyncCallback requestCallback, Object state)
        {
            // Starts an asynchronous send in the older Begin/End pattern. It must be completed
            // with EndSend using the returned IAsyncResult.
            return _backingField.BeginSend(datagram, bytes, endPoint, requestCallback, state);
        }

        public IAsyncResult BeginSend(byte[] datagram, int bytes, string hostname, int port, AsyncCallback requestCallback, Object state)
        {
            return _backingField.BeginSend(datagram, bytes, hostname, port, requestCallback, state);
        }


        public IAsyncResult BeginSend(byte[] datagram, int bytes, AsyncCallback requestCallback, Object state)
        {
            return _backingField.BeginSend(datagram, bytes, requestCallback, state);
        }

        public int EndSend(IAsyncResult asyncResult)
        {
            return _backingField.EndSend(asyncResult);
        }

        public byte[] Receive(ref IPEndPoint remoteEp)
        {
            // Blocks until a datagram arrives. The sender's endpoint is written back through
            // remoteEp.
            return _backingField.Receive(ref remoteEp);
        }

        public IAsyncResult BeginReceive(AsyncCallback requestCallback, object state)
        {
            return _backingField.BeginReceive(requestCallback, state);
        }

        /// <summary>
        /// Completes a BeginReceive and returns the datagram. The sender is written to remoteEp.
        /// </summary>
        public byte[] EndReceive(IAsyncResult asyncResult, ref IPEndPoint remoteEp)
        {
            return _backingField.EndReceive(asyncResult, ref remoteEp);
        }

        public void JoinMulticastGroup(IPAddress multicastAddr)
        {
            _backingField.JoinMulticastGroup(multicastAddr);
        }

        public void JoinMulticastGroup(IPAddress multicastAddr, int timeToLive)
        {
            // timeToLive sets the multicast TTL for datagrams this socket sends to the group.
            _backingField.JoinMulticastGroup(multicastAddr, timeToLive);
        }

        public void JoinMulticastGroup(IPAddress multicastAddr, IPAddress localAddress)
        {
            _backingField.JoinMulticastGroup(multicastAddr, localAddress);
        }

        /// <summary>
        /// Chooses the local interface by index instead of by address. The argument order differs
        /// from the other overloads.
        /// </summary>
        public void JoinMulticastGroup(int ifindex, IPAddress multicastAddr)
        {
            _backingField.JoinMulticastGroup(ifindex, multicastAddr);
        }

        public void DropMulticastGroup(System.Net.IPAddress multicastAddr)
        {
            _backingField.DropMulticastGroup(multicastAddr);
        }
        /// <summary>
        /// Leaves the group on the interface with index ifindex.
        /// </summary>
        public void DropMulticastGroup(System.Net.IPAddress multicastAddr, int ifindex)
        {
            _backingField.DropMulticastGroup(multicastAddr, ifindex);
        }

        public Task<int> SendAsync(byte[] datagram, int bytes)
        {
            return _backingField.SendAsync(datagram, bytes);
        }

        public Task<int> SendAsync(byte[] datagram, int bytes, IPEndPoint endPoint)
        {
            return _backingField.SendAsync(datagram, bytes, endPoint);
        }

        public Task<int> SendAsync(byte[] datagram, int bytes, string hostname, int port)
        {
            return _backingField.SendAsync(datagram, bytes, hostname, port);
        }

        /// <summary>
        /// Completes with both the datagram bytes and the sender's endpoint. This is the call the
        /// DatagramWriter receive loop awaits.
        /// </summary>
        public Task<UdpReceiveResult> ReceiveAsync()
        {
            return _backingField.ReceiveAsync();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the client on the first call only; _disposed turns later calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                   _backingField.Close();
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
