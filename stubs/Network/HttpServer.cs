// Stands in for: a printer's embedded web server: HTTP/1.1 on one address and port, plain or over TLS, one request
// per connection; or, for a USB printer, requests answered in order on one connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Stubs.Network
{
    public class HttpRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body { get; set; }
    }

    public class HttpReply
    {
        public int Status { get; set; } = 200;
        public string ContentType { get; set; }
        public byte[] Body { get; set; } = new byte[0];
        /// <summary>
        /// True: the reply says Connection: close even on a connection that stays open.
        /// </summary>
        public bool ConnectionClose { get; set; }
    }

    /// <summary>
    /// Hands each request to the handler and writes its reply; a handler that throws gives status 500.
    /// </summary>
    public class HttpServer
    {
        private readonly TcpListener _listener;
        private readonly Func<HttpRequest, HttpReply> _handler;
        private readonly X509Certificate2 _certificate;
        private readonly bool _keepAlive;

        /// <summary>
        /// With a certificate the server speaks HTTPS; with keepAlive it answers every request of a
        /// connection until the client closes it.
        /// </summary>
        public HttpServer(IPEndPoint endPoint, Func<HttpRequest, HttpReply> handler, X509Certificate2 certificate = null, bool keepAlive = false)
        {
            _listener = new TcpListener(endPoint);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _handler = handler;
            _certificate = certificate;
            _keepAlive = keepAlive;
        }

        public void Start()
        {
            _listener.Start();
            _ = Accept();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = await _listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                try
                {
                    if (_certificate != null)
                    {
                        var tls = new SslStream(stream);
                        stream = tls;
                        tls.AuthenticateAsServer(_certificate);
                    }
                    do
                    {
                        HttpRequest request = Read(stream);
                        HttpReply reply;
                        try
                        {
                            reply = _handler(request);
                        }
                        catch (Exception)
                        {
                            reply = new HttpReply { Status = 500 };
                        }
                        string head = "HTTP/1.1 " + reply.Status + " " + (HttpStatusCode)reply.Status + "\r\n"
                            + (reply.ContentType == null ? "" : "Content-Type: " + reply.ContentType + "\r\n")
                            + "Content-Length: " + reply.Body.Length + (_keepAlive && !reply.ConnectionClose ? "" : "\r\nConnection: close") + "\r\n\r\n";
                        // Head and body go in one write, so a reader that stops at a pause gets the whole reply.
                        var bytes = new List<byte>(Encoding.ASCII.GetBytes(head));
                        bytes.AddRange(reply.Body);
                        stream.Write(bytes.ToArray(), 0, bytes.Count);
                    }
                    while (_keepAlive);
                }
                catch (Exception e) when (e is IOException || e is AuthenticationException)
                {
                    // The client closed the connection or refused the certificate.
                }
                finally
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the request line and headers up to the empty line, then Content-Length bytes of body.
        /// </summary>
        private static HttpRequest Read(Stream stream)
        {
            var head = new StringBuilder();
            while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("Connection closed inside the request head.");
                }
                head.Append((char)b);
            }

            string[] lines = head.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            string[] requestLine = lines[0].Split(' ');
            var request = new HttpRequest { Method = requestLine[0], Path = requestLine[1] };
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                request.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }

            string length;
            request.Body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            int read = 0;
            while (read < request.Body.Length)
            {
                int n = stream.Read(request.Body, read, request.Body.Length - read);
                if (n == 0)
                {
                    throw new IOException("Connection closed inside the request body.");
                }
                read += n;
            }
            return request;
        }
    }
}
