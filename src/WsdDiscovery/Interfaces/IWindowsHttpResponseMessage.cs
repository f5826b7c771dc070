namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;

    /// <summary>
    /// This interface is an HTTP response message.
    /// </summary>
    public interface IWindowsHttpResponseMessage : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the status code is 2xx.
        /// </summary>
        bool IsSuccessStatusCode { get; }

        /// <summary>
        /// Gets the HTTP status code.
        /// </summary>
        int StatusCode { get; }

        /// <summary>
        /// Gets the response body.
        /// </summary>
        IWindowsHttpContent Content { get; }

        /// <summary>
        /// Throws if the request failed or the status code is not 2xx.
        /// </summary>
        /// <returns>The response.</returns>
        IWindowsHttpResponseMessage EnsureSuccessStatusCode();
    }
}
