namespace Ixvevo.WsdDiscovery.Interfaces
{
    /// <summary>
    /// Handles the Received and Stopped events of an IWsdDiscoveryServer.
    /// </summary>
    /// <param name="sender">The discovery server.</param>
    /// <param name="args">The discovered device; null in Stopped.</param>
    public delegate void DiscoveryReceivedEventHandler(object sender, IWsdDiscoveryReceivedEventArgs args);
}
