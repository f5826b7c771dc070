namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface is the body of an HTTP request or response.
    /// </summary>
    public interface IWindowsHttpContent : IDisposable
    {
        /// <summary>
        /// Gets or sets the media type of the Content-Type header.
        /// </summary>
        string ContentTypeHeader { get; set; }

        /// <summary>
        /// Reads the whole body.
        /// </summary>
        /// <returns>The body bytes.</returns>
        Task<byte[]> ReadAsByteArrayAsync();

        /// <summary>
        /// Gets the wrapped System.Net.Http content.
        /// </summary>
        /// <returns>The wrapped object.</returns>
        object GetBackingField();
    }
}
