namespace Ixvevo.WsdDiscovery.Interfaces
{
    /// <summary>
    /// This interface is the event arguments used by the IWsdDiscoveryServer.
    /// </summary>
    public interface IWsdDiscoveryReceivedEventArgs
    {
        /// <summary>
        /// Gets or sets the device that was discovered.
        /// </summary>
        IWsdDiscoveredDevice Device { get; set; }
    }
}
