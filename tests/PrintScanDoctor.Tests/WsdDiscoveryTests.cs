using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IXVEVO.WsdDiscovery.Facades;
using Ixvevo.WsdDiscovery.Facades;
using Ixvevo.WsdDiscovery.Interfaces;
using Stubs.Network;
using Xunit;

namespace PrintScanDoctor.Tests
{
    /// <summary>
    /// There is no Reset here; these tests only read the network file through Printers.
    /// </summary>
    [Collection("stand-ins")]
    public class WsdDiscoveryTests
    {
        /// <summary>
        /// Each discovery call waits 2 s; outer waits use 5 s so they outlast it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(2);
        private readonly StandIns _network;

        public WsdDiscoveryTests(StandIns network)
        {
            _network = network;
        }

        private void AssertIsPrinter(NetworkPrinter printer, IWsdDiscoveredDevice device)
        {
            Assert.NotNull(device);
            Assert.Equal(printer.EndpointId, device.Id);
            Assert.Equal(printer.Manufacturer, device.Manufacturer);
            Assert.Equal(printer.Model, device.ModelName);
            Assert.Equal(printer.SerialNumber, device.SerialNumber);
            Assert.Equal(printer.Address, device.Address);
        }

        [Fact]
        public async Task Start_ReceivesEveryPrinterThenStops()
        {
            var server = new WsdDiscoveryServer(new WsdApiHelper());
            var found = new ConcurrentDictionary<string, IWsdDiscoveredDevice>();
            // RunContinuationsAsynchronously keeps the awaiting test from running inline on the
            // thread that raises Stopped.
            var stopped = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool sent = false;
            // Received may fire off the test thread. Keying by id makes a repeated answer
            // overwrite instead of being counted twice.
            server.Received += (sender, args) => found[args.Device.Id] = args.Device;
            // Start itself raises Stopped once the probes are sent; the one that counts comes at the time-out.
            server.Stopped += (sender, args) => { if (sent) stopped.TrySetResult(found.Count); };

            Assert.True(await server.Start(Timeout));
            sent = true;

            // Only printers with an IPv4 address answer; the count is taken when the time-out
            // Stopped fires.
            Assert.Equal(_network.Printers.Count(p => p.Address != null), await stopped.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            foreach (NetworkPrinter printer in _network.Printers.Where(p => p.Address != null))
            {
                AssertIsPrinter(printer, found[printer.EndpointId]);
            }
        }

        [Fact]
        public async Task Start_WithZeroTimeout_RunsUntilStop()
        {
            var server = new WsdDiscoveryServer(new WsdApiHelper());
            var found = new ConcurrentDictionary<string, bool>();
            server.Received += (sender, args) => found[args.Device.Id] = true;

            Assert.True(await server.Start(TimeSpan.Zero));
            // With a zero time-out no Stopped ends the run, so this polls up to 300 × 10 ms ≈ 3 s
            // and leaves early once every printer is found.
            for (int i = 0; i < 300 && found.Count < _network.Printers.Count(p => p.Address != null); i++)
            {
                await Task.Delay(10);
            }
            server.Stop();

            Assert.Equal(_network.Printers.Count(p => p.Address != null), found.Count);
        }

        [Fact]
        public async Task SearchByAddress_FindsThePrinterAtItsAddress()
        {
            var server = new WsdDiscoveryServer(new WsdApiHelper());
            // Printers[1] must have both an IPv4 and an IPv6 address.
            NetworkPrinter printer = _network.Printers[1];

            AssertIsPrinter(printer, await server.SearchByAddress(IPAddress.Parse(printer.Address), Timeout));
            AssertIsPrinter(printer, await server.SearchByAddress(IPAddress.Parse(printer.Ipv6), Timeout));
            // An address with no printer gives null after the time-out rather than throwing.
            Assert.Null(await server.SearchByAddress(IPAddress.Parse("127.0.0.9"), Timeout));
        }

        [Fact]
        public async Task SearchById_FindsThePrinterByEndpointId()
        {
            NetworkPrinter printer = _network.Printers[0];

            AssertIsPrinter(printer, await new WsdDiscoveryServer(new WsdApiHelper()).SearchById(printer.EndpointId, Timeout));
            // A freshly generated endpoint id matches no printer and gives null.
            Assert.Null(await new WsdDiscoveryServer(new WsdApiHelper()).SearchById("urn:uuid:" + Guid.NewGuid(), Timeout));
        }

        [Fact]
        public async Task GetMetadata_ReadsTheDeviceMetadata()
        {
            NetworkPrinter printer = _network.Printers[0];
            var device = new WsdTransferDevice(new WsdApiHelper());

            Assert.True(await device.GetMetadata(printer.EndpointId, WsdResponder.XAddr(printer)));

            Assert.Equal(printer.FriendlyName, device.FriendlyName);
            Assert.Equal(printer.Model, device.ModelName);
            Assert.Equal(printer.Manufacturer, device.Manufacturer);
            Assert.Equal(printer.SerialNumber, device.SerialNumber);
            Assert.Equal(printer.ProductNumber, device.ProductNumber);
            Assert.Equal(printer.FirmwareVersion, device.FirmwareVersion);
            Assert.Single(device.Endpoints);
        }

        [Fact]
        public async Task DatagramSocket_WriterSendsAString()
        {
            // Port 0 lets the OS pick a free loopback port.
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            using var socket = new DatagramSocket(() => new UdpClientFacade());
            var writer = socket.GetOutputStream(IPAddress.Loopback, ((IPEndPoint)receiver.Client.LocalEndPoint).Port.ToString());

            writer.Write("probe");
            await writer.WriteAsync("resolve");

            // WaitAsync bounds each receive by Timeout. The two strings must arrive as separate
            // datagrams, in send order.
            Assert.Equal("probe", Encoding.UTF8.GetString((await receiver.ReceiveAsync().WaitAsync(Timeout)).Buffer));
            Assert.Equal("resolve", Encoding.UTF8.GetString((await receiver.ReceiveAsync().WaitAsync(Timeout)).Buffer));
        }

        [Fact]
        public async Task WsdTimer_StartedAgainInTick_TicksAgain()
        {
            var timer = new WsdTimer { Interval = TimeSpan.FromMilliseconds(50) };
            var ticks = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            int count = 0;
            timer.Tick += (sender, args) =>
            {
                // The first tick restarts the timer from inside Tick, and only a second tick
                // completes the task. If the restart had no effect, WaitAsync would throw a
                // TimeoutException after 2 s.
                if (++count == 1) timer.Start(); else ticks.TrySetResult(true);
            };

            timer.Start();

            Assert.True(await ticks.Task.WaitAsync(Timeout));
        }
    }
}
