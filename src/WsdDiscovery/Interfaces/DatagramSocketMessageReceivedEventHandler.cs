namespace Ixvevo.WsdDiscovery.Interfaces
{
    /// <summary>
    /// Handles a datagram received by an IDatagramSocket.
    /// </summary>
    /// <param name="sender">The socket (or the client it wraps).</param>
    /// <param name="args">The datagram and its sender.</param>
    public delegate void DatagramSocketMessageReceivedEventHandler(object sender, IDatagramSocketMessageReceivedEventArgs args);
}
