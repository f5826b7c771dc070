// Stands in for: a printer's embedded web server: HTTP/1.1 on one address and port, one request per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
    }

    /// <summary>
    /// Hands each request to the handler and writes its reply; a handler that throws gives status 500.
    /// </summary>
    public class HttpServer
    {
        private readonly TcpListener _listener;
        private readonly Func<HttpRequest, HttpReply> _handler;

        public HttpServer(IPEndPoint endPoint, Func<HttpRequest, HttpReply> handler)
        {
            _listener = new TcpListener(endPoint);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _handler = handler;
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
            using (NetworkStream stream = client.GetStream())
            {
                HttpRequest request;
                try
                {
                    request = Read(stream);
                }
                catch (IOException)
                {
                    return;
                }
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
                    + "Content-Length: " + reply.Body.Length + "\r\nConnection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(reply.Body, 0, reply.Body.Length);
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
