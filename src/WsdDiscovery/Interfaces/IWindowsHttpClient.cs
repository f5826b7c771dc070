namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// This interface is an HTTP client in the shape of the UWP Windows.Web.Http client.
    /// </summary>
    public interface IWindowsHttpClient : IDisposable
    {
        /// <summary>
        /// Gets or sets how long a request may take.
        /// </summary>
        TimeSpan Timeout { get; set; }

        /// <summary>
        /// Creates request content from bytes.
        /// </summary>
        /// <param name="content">The body.</param>
        /// <returns>The content.</returns>
        IWindowsHttpContent CreateContent(byte[] content);

        /// <summary>
        /// Posts the content. A failed request comes back as a response that carries the error.
        /// </summary>
        /// <param name="requestUri">The target.</param>
        /// <param name="content">The body.</param>
        /// <param name="cancellationToken">Cancels the request.</param>
        /// <param name="timeoutOverride">A shorter time-out for this request; zero for none.</param>
        /// <returns>The response.</returns>
        Task<IWindowsHttpResponseMessage> PostAsync(Uri requestUri, IWindowsHttpContent content, CancellationToken cancellationToken, TimeSpan timeoutOverride);
    }
}
