namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// This is a convenience interface for the WsdHelpers which allows a consumer to have a single object to create all 
    /// WSD objects.
    /// </summary>
    public interface IWsdApiHelper
    {
        /// <summary>
        /// Gets or Sets the short timeout used for mDNS operations.
        /// </summary>
        int ShortTimeout { get; set; }

        /// <summary>
        /// Gets or Sets the normal operational timeout used for HTTP operations.
        /// </summary>
        int StandardTimeout { get; set; }

        /// <summary>
        /// Gets or Sets the longer timeout used for HTTP operations that are big and might take a while to transfer like the
        /// message that lists the WSD services.
        /// </summary>
        int LongTimeout { get; set; }

        /// <summary>
        /// Gets or Sets thee extra long timeout used for the little used exta service messages.
        /// </summary>
        int ExtraLongTimeout { get; set; }

        /// <summary>
        /// When called, this creates a new IDatagramSocket that can be used for WSD communication.
        /// </summary>
        /// <returns>The requested datagram socket.</returns>
        IDatagramSocket CreateDatagramSocket();

        /// <summary>
        /// When called, this creates a new IWsdTimer that can be used for WSD communication.
        /// </summary>
        /// <returns>The requested timer.</returns>
        IWsdTimer CreateTimer();

        /// <summary>
        /// When called, this will return the list of IP addresses the system says it uses on its network adaptors.
        /// </summary>
        /// <returns>A list of IP addresses.</returns>
        IReadOnlyList<IPAddress> GetHostNames();

        /// <summary>
        /// When called, this creates a new IWindowsHttpClient that can be used for WSD communication.
        /// </summary>
        /// <returns>The requested client.</returns>
        IWindowsHttpClient CreateHttpClient();
    }
}
