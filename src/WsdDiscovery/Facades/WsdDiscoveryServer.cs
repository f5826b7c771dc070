/*
 * Finds network devices over WS-Discovery in two ways: by multicast probes or resolves sent from
 * one UDP socket per local IPv4 address, or by one SOAP probe posted over HTTP to a single
 * address. Each successful multicast send adds a socket to one shared list and a one-shot timer to
 * another. Replies arrive in Server_MessageReceived, which parses them into devices and raises
 * Received only when the manufacturer is one of two accepted names. A timer tick closes the
 * sockets through Stop and drops one timer entry, raising Stopped once that list is empty.
 * SearchById subscribes a temporary Received handler and polls for a matching Id until its
 * deadline.
 */
using IXVEVO.Libs.WsdDiscovery.Serialization;
using Ixvevo.WsdDiscovery.Interfaces;
using IXVEVO.WsdDiscovery.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.IO; using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.WsdDiscovery.Facades
{
    public class WsdDiscoveryServer : WsdSoapBase, IWsdDiscoveryServer
    {
        /// <summary>
        /// Default probe Types value; its wsdp prefix is one of the prefixes registered in the
        /// constructor, so the serialized probe declares the matching namespace.
        /// </summary>
        public const string WSD_DISCOVERY_DEFAULT_SEARCH_TYPE = "wsdp:Device";

        /// <summary>
        /// Holds one socket per multicast send; Stop disposes and clears all of them, including
        /// sockets left from earlier calls.
        /// </summary>
        private readonly List<IDatagramSocket> _socketList;
        /// <summary>
        /// Timers of successful sends, in creation order; a tick removes the entry at index 0
        /// rather than the timer that fired, so the list works as a count of pending timers.
        /// </summary>
        private readonly List<IWsdTimer> _timerList = new List<IWsdTimer>();
        /// <summary>
        /// Set by Stop and cleared by SearchByAddress; a Stop made while the HTTP post is in flight
        /// makes SearchByAddress ignore the response.
        /// </summary>
        private bool _stopDiscovery;

        public WsdDiscoveryServer(IWsdApiHelper apiHelper) : base(apiHelper)
        {
            WsdSearchType = WSD_DISCOVERY_DEFAULT_SEARCH_TYPE;
            // Prefix-to-namespace pairs that WsdSoapBase passes to XmlSerializer, so every
            // outgoing envelope uses these prefixes.
            Serns.Add("soap", "http://www.w3.org/2003/05/soap-envelope");
            Serns.Add("wsa", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
            Serns.Add("wsd", "http://schemas.xmlsoap.org/ws/2005/04/discovery");
            Serns.Add("hpd", "http://www.hp.com/schemas/imaging/con/discovery/2006/09/19");
            Serns.Add("sca", "http://schemas.microsoft.com/windows/2006/08/wdp/scan");
            Serns.Add("wsdp", "http://schemas.xmlsoap.org/ws/2006/02/devprof");

            _socketList = new List<IDatagramSocket>();
        }

        public string WsdSearchType { get; set; }

        public event EventHandler Started;
        public event DiscoveryReceivedEventHandler Received;
        public event DiscoveryReceivedEventHandler Stopped;
        /// <summary>
        /// Sends one probe from each local IPv4 address in turn, awaiting each bind and send before
        /// the next; a host with no IPv4 address sends nothing and returns true.
        /// </summary>
        public async Task<bool> Start(TimeSpan timeout)
        {
            LoggerUtil.LogInfo("WsdDiscoveryServer::Start");
            bool bRet = true;
            var hostNames = ApiHelper.GetHostNames();
            foreach (IPAddress hostName in hostNames)
            {
                // StableWSDiscovery only supports IPv4
                if (hostName.AddressFamily == AddressFamily.InterNetwork)
                {
                    var env = CreateProbe();
                    env.body.ProbeType.Types = WsdSearchType;

                    // Start is evaluated before bRet so a failure on one address does not skip the
                    // remaining ones; e.g. results true, false, true leave bRet false.
                    bRet = await Start(hostName, env, timeout) && bRet;
                }
            }

            // This Stopped is raised as soon as all sends are done, apart from the Stopped raised
            // later when the last timer ticks.
            if (Stopped != null)
            {
                Stopped.Invoke(this, new WsdDiscoveryReceivedEventArgs { Device = null });
            }
            return bRet;
        }
        /// <summary>
        /// Detaches the reply handler before disposing each socket so no further replies are
        /// parsed; it loops over a copy because the list is cleared afterwards. Timers keep
        /// running.
        /// </summary>
        public void Stop()
        {
            LoggerUtil.LogInfo("WsdDiscoveryServer::Stop");
            _stopDiscovery = true;
            foreach (var socket in _socketList.ToList().Where(socket => socket != null))
            {
                socket.MessageReceived -= Server_MessageReceived;
                socket.Dispose();
            }
            if (_socketList != null) _socketList.Clear();
        }

        /// <summary>
        /// Posts a probe straight to one address over HTTP and returns the first probe match that
        /// initializes into a device, or null on a failed post, unparsable reply, empty match list
        /// or any exception.
        /// </summary>
        public async Task<IWsdDiscoveredDevice> SearchByAddress(IPAddress address, TimeSpan timeout)
        {
            LoggerUtil.LogInfo("WsdDiscoveryServer::SearchByAddress");
            _stopDiscovery = false;
            // IPv6 literals need brackets in a URL host; e.g. ::1 becomes [::1], while an IPv4
            // address is used as is.
            Url = "http://" + (address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + address + "]" : address.ToString()) + "/StableWSDiscoveryEndpoint/schemas-xmlsoap-org_ws_2005_04_discovery";
            var env = CreateProbe();
            try
            {
                // SoapPost returns null instead of throwing on failure, so the null check below
                // covers those cases; the using disposes the response on every exit path.
                using (var resp = await SoapPost(env, timeout))
                {
                    if (resp != null && resp.IsSuccessStatusCode && !_stopDiscovery)
                    {
                        Envelope respEnvelope = null;
                        try
                        {
                            respEnvelope = await DeserializeResponseEnvelope(resp);
                        }
                        catch (Exception ex)
                        {
                            LoggerUtil.LogInfo("SearchByAddress" + ex.Message);
                        }

                        if (respEnvelope != null)
                        {
                            if (respEnvelope.body.ProbeMatchesType != null)
                            {
                                var probeMatches = respEnvelope.body.ProbeMatchesType.ProbeMatch;
                                if (probeMatches != null && probeMatches.Length > 0)
                                {
                                    WsdDiscoveredDevice foundDevice = new WsdDiscoveredDevice();
                                    // Only the first match is tried; if it fails to initialize,
                                    // null is returned without looking at the others.
                                    if (await foundDevice.Initialize(probeMatches[0], ApiHelper))
                                    {
                                        LoggerUtil.LogInfo("Printer found by IP : {0}" + foundDevice.Address);
                                        return foundDevice;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogInfo("SearchByAddress" + ex.Message);
            }

            LoggerUtil.LogInfo("WsdDiscoveryServer::SearchByAddress Failed");
            return null;
        }

        /// <summary>
        /// Sends a Resolve for struuid from each local IPv4 address, then waits up to timeout for a
        /// Received device whose Id equals struuid by ordinal string comparison.
        /// </summary>
        public async Task<IWsdDiscoveredDevice> SearchById(string struuid, TimeSpan timeout)
        {
            LoggerUtil.LogInfo("WsdDiscoveryServer::SearchById");
            IWsdDiscoveredDevice device = null;
            // Runs on whatever thread raises Received and writes the captured local that the
            // polling loop below reads.
            DiscoveryReceivedEventHandler callback = (sender, args) =>
            {
                var lambdaDevice = args.Device;

                if (lambdaDevice != null && lambdaDevice.Id == struuid)
                {
                    device = lambdaDevice;
                }
            };
            Received += callback;

            try
            {
                var hostNames = ApiHelper.GetHostNames();
                foreach (IPAddress hostName in hostNames)
                {
                    // StableWSDiscovery only supports IPv4
                    if (hostName.AddressFamily == AddressFamily.InterNetwork)
                    {
                        var env = CreateResolve(struuid);
                        await Start(hostName, env, timeout);
                    }
                }
            }
            catch
            {
                // A bind, join or send that throws ends the search; the handler goes with it.
                Received -= callback;
                throw;
            }

            Started?.Invoke(this, EventArgs.Empty);

            // The deadline is taken after all sends, so the whole call can last longer than
            // timeout; with TimeSpan.Zero the loop never runs and null is returned unless a reply
            // already matched.
            var ticksEnd = DateTime.Now.Add(timeout).Ticks;

            while (device == null && DateTime.Now.Ticks < ticksEnd)
            {
                // Polls every 10 ms instead of blocking, so replies handled on other threads can
                // set device in the meantime.
                await Task.Delay(10);
            }
            // Removing the handler stops later replies from writing into this call's local.
            Received -= callback;
            return device;
        }

        /// <summary>
        /// Lets other code report a device to the same Received subscribers that multicast replies
        /// reach.
        /// </summary>
        public void NotifyFound(IWsdDiscoveredDevice device)
        {
            if (Received != null)
            {
                Received.Invoke(this, new WsdDiscoveryReceivedEventArgs {Device = device});
            }
        }

        /// <summary>
        /// Binds a new socket to the host address with a system-chosen port, joins the discovery
        /// group and sends the envelope. On success a one-shot timer of the given timeout is
        /// started, unless the timeout is TimeSpan.Zero (infinity): then no timer runs; if the
        /// send fails, all sockets are closed.
        /// </summary>
        private async Task<bool> Start(IPAddress hostIp, Envelope envelope, TimeSpan timeout)
        {
            LoggerUtil.LogInfo("WsdDiscoveryServer::Start(IPAddress hostIp, Envelope env)");
            var bRet = false;
            // The socket is listed and its handler attached before binding, so a later Stop still
            // disposes it if the bind or join throws.
            var socket = ApiHelper.CreateDatagramSocket();
            _socketList.Add(socket);
            socket.MessageReceived += Server_MessageReceived;
            await socket.BindEndpointAsync(hostIp, "0");
            socket.JoinMulticastGroup(IPAddress.Parse(WsdDiscoveryHostName));
            if (await SoapMulticast(envelope, socket))
            {
                var timer = ApiHelper.CreateTimer();
                timer.Interval = timeout;
                // The timer's Tag keeps this delegate so the tick can unsubscribe itself using
                // only the sender.
                EventHandler<object> timerCallback = (sender, args) =>
                {
                    var srcTimer = (IWsdTimer)sender;
                    srcTimer.Stop();
                    srcTimer.Tick -= srcTimer.Tag as EventHandler<object>;
                    srcTimer.Tag = null;

                    // Closes every listed socket, not only the one this send used.
                    Stop();

                    // The count check keeps RemoveAt(0) from throwing when the list is already
                    // empty.
                    if (_timerList.Count > 0)
                    {
                        _timerList.RemoveAt(0);
                        if (_timerList.Count == 0 && Stopped != null)
                        {
                            Stopped.Invoke(this, new WsdDiscoveryReceivedEventArgs { Device = null });
                        }
                    }

                };
                timer.Tick += timerCallback;
                timer.Tag = timerCallback;
                // A Zero timer is never started but is still added to _timerList, so it counts as
                // pending.
                if (timeout != TimeSpan.Zero)
                {
                    timer.Start();
                }
                _timerList.Add(timer);

                // Raised once per successful send; SearchById raises Started again after all of
                // its sends.
                Started?.Invoke(this, null);

                bRet = true;
            }
            else
            {
                Stop();
            }

            return bRet;
        }


        /// <summary>
        /// async void because it is an event handler; the catch logs every failure, so no exception
        /// leaves the handler.
        /// </summary>
        private async void Server_MessageReceived(object sender, IDatagramSocketMessageReceivedEventArgs args)
        {
            try
            {

                using (var strm = new MemoryStream(args.Data))
                {
                    IPAddress remoteIp = args.RemoteAddress;

                    LoggerUtil.LogInfo($"Got a SOAP response from {remoteIp}");
                    WsdDiscoveredDevice device = new WsdDiscoveredDevice();
                    // A device that fails to initialize also reaches the else branch, so that log
                    // line shows whatever Manufacturer holds after the failed Initialize.
                    if (await device.Initialize(strm, ApiHelper) &&
                        (device.Manufacturer == "HP" || device.Manufacturer == "Hewlett-Packard"))
                    {
                        LoggerUtil.LogInfo("Found - " + device.Name);
                        if (Received != null)
                        {

                            Received.Invoke(this, new WsdDiscoveryReceivedEventArgs { Device = device });

                        }
                    }
                    else
                    {
                        LoggerUtil.LogInfo("Manufacturer " + device.Manufacturer + " not supported.");
                    }
                }

            }
            catch (Exception exception)
            {

                LoggerUtil.LogInfo("WsdDiscoveryServer::server_MessageReceived exception : " + exception.Message);
            }
        }


        /// <summary>
        /// Each probe gets a fresh message id; SearchByAddress sends it with Types left unset,
        /// while the multicast Start sets Types to WsdSearchType first.
        /// </summary>
        private static Envelope CreateProbe()
        {
            LoggerUtil.LogInfo("WsdDiscoveryServer::CreateProbe");

            return new Envelope
            {
                header = new Header
                {
                    To = "urn:schemas-xmlsoap-org:ws:2005:04:discovery",
                    Action = "http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe",
                    MessageID = "urn:uuid:" + System.Guid.NewGuid().ToString()
                },
                body = new Body
                {
                    ProbeType = new ProbeType()
                }
            };
        }

        /// <summary>
        /// The id goes in unchanged as the endpoint reference address, which is how SearchById
        /// names the device it wants resolved.
        /// </summary>
        private static Envelope CreateResolve(string struuid)
        {
            LoggerUtil.LogInfo("WsdDiscoveryServer::CreateResolve");
            return new Envelope
            {
                header = new Header
                {
                    To = "urn:schemas-xmlsoap-org:ws:2005:04:discovery",
                    Action = "http://schemas.xmlsoap.org/ws/2005/04/discovery/Resolve",
                    MessageID = "urn:uuid:" + System.Guid.NewGuid().ToString()
                },
                body = new Body
                {
                    ResolveType = new ResolveType
                    {
                        EndpointReference = new EndpointReferenceType
                        {
                            Address = new AttributedURI
                            {
                                Value = struuid
                            }
                        }
                    }
                }
            };
        }

    }
}
