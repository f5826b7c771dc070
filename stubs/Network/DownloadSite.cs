// Stands in for: the driver download site (the host names drivers.example and downloads.example, which the run points
// at the site's loopback address): HTTPS GET, port 443, of the files listed in the network file's "downloadSite"
// section, with the certificate in the PEM file (certificate and key) named by PSDR_SITE_CERT, whose CA the run trusts
// through SSL_CERT_FILE (scripts/site.sh makes both). Without PSDR_SITE_CERT or the section, no site is served.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Stubs.Network
{
    /// <summary>
    /// Serves the section's "files" by path, read again from the network file for every request. A file is text (a
    /// string, or an array of lines joined by CR LF) in which "{publishedVersion}" stands for the section's
    /// publishedVersion, so that one field picks the package version the package info names; or an object, served as
    /// a zip archive of its entries (entry name to text). Any other path gets 404.
    /// </summary>
    public class DownloadSite
    {
        private readonly string _path;
        private TcpListener _listener;
        private X509Certificate2 _certificate;

        public DownloadSite(string networkFilePath)
        {
            _path = networkFilePath;
        }

        public void Start()
        {
            string certificatePath = Environment.GetEnvironmentVariable("PSDR_SITE_CERT");
            string address;
            using (JsonDocument network = JsonDocument.Parse(File.ReadAllText(_path)))
            {
                JsonElement site;
                if (string.IsNullOrEmpty(certificatePath) || !network.RootElement.TryGetProperty("downloadSite", out site))
                {
                    return;
                }
                address = site.GetProperty("address").GetString();
            }
            _certificate = X509Certificate2.CreateFromPemFile(certificatePath);
            _listener = new TcpListener(IPAddress.Parse(address), 443);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            _ = Accept(_listener);
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        private async Task Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
            {
            }
        }

        /// <summary>
        /// One request per connection: the request head is read up to its empty line (a GET has no body).
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (var tls = new SslStream(client.GetStream()))
            {
                try
                {
                    tls.AuthenticateAsServer(_certificate);
                    var reader = new StreamReader(tls, Encoding.ASCII);
                    string[] requestLine = reader.ReadLine().Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    byte[] body = requestLine[0] == "GET" ? Read(Uri.UnescapeDataString(requestLine[1].Split('?')[0])) : null;
                    int status = body == null ? 404 : 200;
                    body = body ?? new byte[0];
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + (HttpStatusCode)status + "\r\nContent-Length: "
                        + body.Length + "\r\nConnection: close\r\n\r\n");
                    tls.Write(head.Concat(body).ToArray());
                }
                catch (Exception)
                {
                    // A closed connection, a refused certificate or an unreadable network file ends the connection unanswered.
                }
            }
        }

        /// <summary>
        /// The body of the file at that path, or null when the site has none.
        /// </summary>
        private byte[] Read(string path)
        {
            using (JsonDocument network = JsonDocument.Parse(File.ReadAllText(_path)))
            {
                JsonElement site = network.RootElement.GetProperty("downloadSite");
                JsonElement version;
                string publishedVersion = site.TryGetProperty("publishedVersion", out version) ? version.GetString() : string.Empty;
                JsonElement file;
                if (!site.GetProperty("files").TryGetProperty(path, out file))
                {
                    return null;
                }
                if (file.ValueKind != JsonValueKind.Object)
                {
                    return Encoding.UTF8.GetBytes(Text(file, publishedVersion));
                }
                using (var zip = new MemoryStream())
                {
                    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    {
                        foreach (JsonProperty entry in file.EnumerateObject())
                        {
                            using (var writer = new StreamWriter(archive.CreateEntry(entry.Name).Open()))
                            {
                                writer.Write(Text(entry.Value, publishedVersion));
                            }
                        }
                    }
                    return zip.ToArray();
                }
            }
        }

        private static string Text(JsonElement text, string publishedVersion)
        {
            string value = text.ValueKind == JsonValueKind.Array ? string.Join("\r\n", text.EnumerateArray().Select(line => line.GetString())) : text.GetString();
            return value.Replace("{publishedVersion}", publishedVersion);
        }
    }
}
