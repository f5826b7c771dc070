namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface is the interface for the WSD business logic. It makes calls to the socket and parses out
    /// all the XML.
    /// </summary>
    public interface IWsdDiscoveryServer
    {
        /// <summary>
        /// Called when the with the server has started.
        /// </summary>
        event EventHandler Started;

        /// <summary>
        /// Called when a device is received.
        /// </summary>
        event DiscoveryReceivedEventHandler Received;

        /// <summary>
        /// Called when the server has finished doing discovery.
        /// </summary>
        event DiscoveryReceivedEventHandler Stopped;

        /// <summary>
        /// Initiates the search. This should always be called to physically start the UDP search.
        /// </summary>
        /// <param name="timeout">How long the search should continue for. TimeSpan.Zero is used
        /// for infinity.
        /// </param>
        /// <returns>True if the search was able to start, otherwise it returns false.</returns>
        Task<bool> Start(TimeSpan timeout);

        /// <summary>
        /// This is a custom device discovery function to be able to search to find a device with a specific IP address. This API should be called when the receive
        /// function is not going to be used and there is no need to fully decode the discovery
        /// messsage, looking for only a service that supports the IPrinter API.
        /// </summary>
        /// <param name="address">What to search for.</param>
        /// <param name="timeout">How long to wait for a response.</param>
        /// <returns>IWsdDevice if anything was found, otherwise null.</returns>
        Task<IWsdDiscoveredDevice> SearchByAddress(IPAddress address, TimeSpan timeout);

        /// <summary>
        /// Stops the search. This should always be called to physcially stop the UDP search.
        /// </summary>
        void Stop();
    }
}
