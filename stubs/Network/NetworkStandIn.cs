// Stands in for: the printers on the network and on USB (started by Program or in-process by tests): their
// WS-Discovery side, and their LEDM pages over HTTPS on port 443 of their loopback address (network printers, each
// with a self-signed certificate made at start) or as raw HTTP on 127.0.0.1:<usbPort> (USB printers).
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Stubs.Network
{
    /// <summary>
    /// Serves every printer of the given network file until Stop.
    /// </summary>
    public class NetworkStandIn
    {
        private readonly string _path;
        private readonly WsdResponder _wsd;
        private readonly List<HttpServer> _servers = new List<HttpServer>();
        private readonly DownloadSite _site;

        public NetworkStandIn(string networkFilePath)
        {
            _path = networkFilePath;
            _wsd = new WsdResponder(networkFilePath);
            _site = new DownloadSite(networkFilePath);
        }

        public void Start()
        {
            _site.Start();
            _wsd.Start();
            foreach (NetworkPrinter printer in NetworkFile.Load(_path).Printers)
            {
                string address = printer.Address;
                int usbPort = printer.UsbPort;
                HttpServer server;
                if (!string.IsNullOrEmpty(address))
                {
                    server = new HttpServer(new IPEndPoint(IPAddress.Parse(address), 443),
                        new LedmPages(_path, p => p.Address == address).Respond, Certificate(printer));
                }
                else if (usbPort > 0)
                {
                    server = new HttpServer(new IPEndPoint(IPAddress.Loopback, usbPort),
                        new LedmPages(_path, p => string.IsNullOrEmpty(p.Address) && p.UsbPort == usbPort).Respond, null, true);
                }
                else
                {
                    continue;
                }
                server.Start();
                _servers.Add(server);
            }
        }

        public void Stop()
        {
            _site.Stop();
            _wsd.Stop();
            foreach (HttpServer server in _servers)
            {
                server.Stop();
            }
            _servers.Clear();
        }

        /// <summary>
        /// A self-signed certificate naming the printer's host name and, as IP SANs, its addresses.
        /// </summary>
        private static X509Certificate2 Certificate(NetworkPrinter printer)
        {
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=" + (printer.HostName ?? printer.Address), key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Parse(printer.Address));
                IPAddress ipv6;
                if (IPAddress.TryParse(printer.Ipv6, out ipv6))
                {
                    names.AddIpAddress(ipv6);
                }
                request.CertificateExtensions.Add(names.Build());
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
        }
    }
}
