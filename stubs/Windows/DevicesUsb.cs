// Stands in for the Windows platform API (WinRT projection): Windows.Devices.Usb. A USB printer of
// the stand-in PC file is reached over TCP at 127.0.0.1:<usbPort>, where its stand-in serves raw HTTP:
// the bulk-out pipe writes to the connection, the bulk-in pipe reads from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Windows.Foundation;
using Windows.StandIn;
using Windows.Storage.Streams;

namespace Windows.Devices.Usb
{
    public sealed class UsbDevice : IDisposable
    {
        private readonly UsbConnection connection;

        private UsbDevice(UsbConnection connection)
        {
            this.connection = connection;
            DefaultInterface = new UsbInterface(connection);
        }

        public UsbInterface DefaultInterface { get; }

        /// <summary>
        /// Opens the USB printer with this interface id; null when there is none or it does not answer.
        /// </summary>
        public static IAsyncOperation<UsbDevice> FromIdAsync(string deviceId)
        {
            return AsyncOperation.Run(() =>
            {
                DeviceObject printer = StandInPc.Objects(StandInPc.Load(), "usbPrinters")
                    .FirstOrDefault(candidate => string.Equals(candidate.Id, deviceId, StringComparison.OrdinalIgnoreCase));
                if (printer == null || printer.UsbPort == 0)
                {
                    return null;
                }
                try
                {
                    return new UsbDevice(new UsbConnection(printer.UsbPort));
                }
                catch (SocketException)
                {
                    return null;
                }
            });
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public sealed class UsbInterface
    {
        internal UsbInterface(UsbConnection connection)
        {
            BulkInPipes = new[] { new UsbBulkInPipe(connection) };
            BulkOutPipes = new[] { new UsbBulkOutPipe(connection) };
        }

        public IReadOnlyList<UsbBulkInPipe> BulkInPipes { get; }

        public IReadOnlyList<UsbBulkOutPipe> BulkOutPipes { get; }
    }

    public sealed class UsbBulkInPipe
    {
        internal UsbBulkInPipe(UsbConnection connection)
        {
            InputStream = connection;
        }

        public IInputStream InputStream { get; }
    }

    public sealed class UsbBulkOutPipe
    {
        internal UsbBulkOutPipe(UsbConnection connection)
        {
            OutputStream = connection;
        }

        public IOutputStream OutputStream { get; }
    }

    /// <summary>
    /// The TCP connection behind both pipes. A bulk read gives what the printer has sent, or 0 once
    /// it has sent nothing more for a moment (the end of a transfer) or closed the connection; a write
    /// after the printer closed the connection opens a new one.
    /// </summary>
    internal sealed class UsbConnection : StreamAdapter, IDisposable
    {
        private const int IdleMicroseconds = 500000;

        private readonly int port;
        private TcpClient client;
        private bool closedByPrinter;

        internal UsbConnection(int port) : base(null)
        {
            this.port = port;
            Connect();
        }

        internal override Stream AsStream()
        {
            return client.GetStream();
        }

        internal override int Read(byte[] buffer)
        {
            if (closedByPrinter || !client.Client.Poll(IdleMicroseconds, SelectMode.SelectRead))
            {
                return 0;
            }
            int read = client.Client.Receive(buffer);
            closedByPrinter = read == 0;
            return read;
        }

        internal override void Write(byte[] bytes)
        {
            if (closedByPrinter)
            {
                client.Dispose();
                Connect();
            }
            base.Write(bytes);
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private void Connect()
        {
            client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            closedByPrinter = false;
        }
    }
}
