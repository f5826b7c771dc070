/*
 * Supplies the discovery code with default timeouts and with factories for sockets, timers, HTTP
 * clients and the local host's addresses, each backed by the concrete facades.
 */
using Ixvevo.WsdDiscovery.Interfaces;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System;

namespace Ixvevo.WsdDiscovery.Facades
{
    public class WsdApiHelper : IWsdApiHelper
    {
        public WsdApiHelper()
        {
            // The defaults rise from short to extra long, and every timeout has a public setter,
            // so callers may change them after construction.
            ShortTimeout = 5000;
            StandardTimeout = 10000;
            LongTimeout = 30000;
            ExtraLongTimeout = 45000;
        }
        
        public int ShortTimeout { get; set; }

        public int StandardTimeout { get; set; }

        public int LongTimeout { get; set; }

        public int ExtraLongTimeout { get; set; }

        public IDatagramSocket CreateDatagramSocket()
        {
            // The socket receives a factory rather than a client, so it can create a fresh
            // UdpClientFacade each time it invokes the lambda.
            return new IXVEVO.WsdDiscovery.Facades.DatagramSocket(() =>
            {
                return new IXVEVO.WsdDiscovery.Facades.UdpClientFacade();
            });
        }

        public IWsdTimer CreateTimer()
        {
            return new WsdTimer();
        }

        public IReadOnlyList<IPAddress> GetHostNames()
        {
            // Resolves the machine's own name through DNS and returns its addresses rather than
            // names, which may include IPv6 as well as IPv4 entries.
            return Dns.GetHostEntry(Environment.MachineName).AddressList;
        }

        public IWindowsHttpClient CreateHttpClient() 
        {
            return new IXVEVO.WsdDiscovery.Facades.WindowsHttpClientFacade(null, null);
        }
    }
}
