/*
 * Wraps a UDP client behind IDatagramSocket so callers can bind, join multicast groups, send text
 * as datagrams and receive replies as events. The constructor builds one client from the factory,
 * and every writer from GetOutputStream shares it. Each write encodes the text, sends it to that
 * writer's endpoint as one datagram, and starts that writer's receive loop if it is not already
 * running. Datagrams the loop receives are passed up through the socket's own MessageReceived
 * event. Disposing the socket disposes the shared client, which ends running receive loops through
 * the exceptions they catch.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using Ixvevo.WsdDiscovery.Interfaces;

namespace IXVEVO.WsdDiscovery.Facades
{
    public class DatagramSocket : IDatagramSocket
    {
        public DatagramSocket(Func<IUdpClient> udpClientFactory)
        {
            // With a null factory no client is created and _client stays null.
            if (udpClientFactory != null)
            {
                _client = udpClientFactory();
            }
        }

        public event DatagramSocketMessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// The port string is parsed with Convert.ToInt32, so "3702" binds to port 3702. A
        /// non-numeric string throws FormatException, which surfaces when the returned task is
        /// awaited, because the bind runs on a thread-pool thread.
        /// </summary>
        public async Task BindEndpointAsync(IPAddress localHostName, string localServiceName)
        {
            await Task.Run(() => _client.Client.Bind(new IPEndPoint(localHostName, Convert.ToInt32(localServiceName))));
        }

        /// <summary>
        /// Binds to IPAddress.Any, meaning every local IPv4 interface, on the given port, with the
        /// same parsing as BindEndpointAsync.
        /// </summary>
        public async Task BindServiceNameAsync(string localServiceName)
        {
            await Task.Run(() => _client.Client.Bind(new IPEndPoint(IPAddress.Any, Convert.ToInt32(localServiceName))));
        }

        /// <summary>
        /// Each call creates a new writer, and each writer starts its own receive loop on the
        /// shared client at its first write, and again at a write after that loop has ended.
        /// </summary>
        public TextWriter GetOutputStream(IPAddress remoteHostName, string remoteServiceName)
        {
            var writer = new DatagramWriter(_client, remoteHostName, remoteServiceName);
            
            // Re-raises the writer's event with the socket as sender, replacing the client the
            // writer passes. Subscribers to the socket therefore hear replies to every writer it
            // has created.
            writer.MessageReceived += delegate(object sender, IDatagramSocketMessageReceivedEventArgs args)
            {
                if (MessageReceived != null)
                {
                    MessageReceived(this, args);
                }
            };
            
            return writer;
        }

        /// <summary>
        /// Forwards to the client, so the socket receives datagrams sent to the group address.
        /// </summary>
        public void JoinMulticastGroup(IPAddress host)
        {
            _client.JoinMulticastGroup(host);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls no-ops. Disposing the client makes pending
        /// ReceiveAsync calls fail, which stops the writers' loops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _client.Dispose();
                }

                _disposed = true;
            }
        }
        #endregion

        #region Private Variables

        private readonly IUdpClient _client;
        private bool _disposed = false;

        #endregion
    }

    #region Private Classes

    /// <summary>
    /// Carries one received datagram: the sender's address, its port as a decimal string, and the
    /// raw bytes as received.
    /// </summary>
    internal class DatagramSocketMessageReceivedEventArgs : IDatagramSocketMessageReceivedEventArgs
    {
        public DatagramSocketMessageReceivedEventArgs(IPAddress remoteAddress, string remotePort, byte[] data)
        {
            RemoteAddress = remoteAddress;
            RemotePort = remotePort;
            Data = data;
        }

        public IPAddress RemoteAddress { get; private set; }
        public string RemotePort { get; private set; }
        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// A TextWriter bound to one remote endpoint that turns each write into a single datagram and
    /// listens for replies on the shared client.
    /// </summary>
    internal class DatagramWriter : TextWriter
    {
        public DatagramWriter(IUdpClient client, IPAddress remoteHostName, string remoteServiceName)
        {
            _client = client;
            // The port string is parsed here, so a non-numeric value throws FormatException when
            // the writer is created rather than at send time.
            _endpt = new IPEndPoint(remoteHostName, Convert.ToInt32(remoteServiceName));
        }

        public override System.Text.Encoding Encoding
        {
            get
            {
                // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on
                // .NET Core. It controls the exact bytes that are sent.
                return System.Text.Encoding.Default;
            }
        }

        /// <summary>
        /// Encodes only the slice [index, index + count), sends it as one datagram, and then starts
        /// the receive loop. Listening begins only after the first send, so replies to that send
        /// are not missed by a loop that has not started yet.
        /// </summary>
        public override async System.Threading.Tasks.Task WriteAsync(char[] buffer, int index, int count)
        {
            var bytes = Encoding.GetBytes(buffer, index, count);
            await _client.SendAsync(bytes, bytes.Length, _endpt);
            // Listen is async void and is not awaited. It returns at its first await, so the write
            // completes while the loop keeps running in the background.
            Listen();
        }

        /// <summary>
        /// TextWriter routes Write(string) and WriteAsync(string) here; each call is one datagram.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            // Blocks the calling thread until the send finishes.
            WriteAsync(buffer, index, count).GetAwaiter().GetResult();
        }

        public event DatagramSocketMessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Receives datagrams until a SocketException or ObjectDisposedException ends the loop. Any
        /// other exception escapes this async void method.
        /// </summary>
        private async void Listen()
        {
            // Ensures at most one loop per writer. The flag is set before the first await, so
            // back-to-back writes on the same thread do not start a second loop.
            if (_listening)
            {
                return;
            }
            _listening = true;
            try
            {
                while (true)
                {
                    if (_client != null)
                    {
                        // Each call takes the next datagram from the shared client. A datagram
                        // with no endpoint, no address or no buffer, or one that arrives while
                        // nothing is subscribed, has already been consumed and is dropped.
                        var res = await _client.ReceiveAsync();
                        if (res.RemoteEndPoint != null)
                        {
                            if (MessageReceived != null)
                            {
                                if (res.RemoteEndPoint.Address != null)
                                {
                                    if (res.Buffer != null)
                                    {
                                        // The "D" format gives a plain decimal port, so port 3702
                                        // becomes "3702".
                                        var args = new DatagramSocketMessageReceivedEventArgs(res.RemoteEndPoint.Address, res.RemoteEndPoint.Port.ToString("D"), res.Buffer);
                                        MessageReceived(_client, args);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Net.Sockets.SocketException)
            {

            }
            catch(ObjectDisposedException)
            {

            }
            // Cleared once the loop exits, so the next write on this writer starts a new loop.
            _listening = false;
        }

        #region Private variables

        private readonly IUdpClient _client;
        private readonly IPEndPoint _endpt;
        private bool _listening;

        #endregion
    }
    #endregion
}
