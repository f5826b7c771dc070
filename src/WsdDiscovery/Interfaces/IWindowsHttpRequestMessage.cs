namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;

    /// <summary>
    /// This interface is an HTTP request message.
    /// </summary>
    public interface IWindowsHttpRequestMessage : IDisposable
    {
        /// <summary>
        /// Gets the wrapped System.Net.Http request.
        /// </summary>
        /// <returns>The wrapped object.</returns>
        object GetBackingField();
    }
}
